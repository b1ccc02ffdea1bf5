using System;
using System.Linq;
using ATV71Dtm.Drive.DeviceServices.Common.Connect;
using DriveLink;

namespace Example
{
    /// <summary>
    /// The host's part: fills the drive's registers from arguments ADDRESS=VALUE, sets true each
    /// ATVCommandState parameter named by a bare argument, prints the kernel's events, connects,
    /// then prints the inconsistent mode, the drive's registers and the ATV command state.
    /// </summary>
    class Program
    {
        private static readonly string[] CommandStates = { "State_LocalForcingActive", "State_IsConnected", "State_Running",
            "Command_Stop", "Command_Disconnect", "State_RunCommandEnabled", "State_RunAllowed" };

        static void Main(string[] args)
        {
            SimulatedDrive drive = new SimulatedDrive();
            DriveConnection connection = new DriveConnection(drive);
            foreach (string arg in args)
            {
                string[] register = arg.Split('=');
                if (register.Length == 2)
                {
                    drive.Registers[UInt16.Parse(register[0])] = UInt16.Parse(register[1]);
                }
                else
                {
                    connection.GetCommandStateAttribute(arg).ChangeFrom(null, true);
                }
            }
            connection.Kernel.ServicesManager.EventNotified += (eventId, eventArgs) => Console.WriteLine("Event: " + eventId);

            Console.WriteLine("InconsistentMode: \"" + connection.Connect() + "\"");
            foreach (var register in drive.Registers.OrderBy(r => r.Key))
            {
                Console.WriteLine("Register " + register.Key + " = " + register.Value);
            }
            foreach (string state in CommandStates)
            {
                Console.WriteLine(state + " = " + connection.GetCommandStateAttribute(state).AsString());
            }
        }
    }
}
