/*
 * Tests DriveConnection against a SimulatedDrive. xUnit builds a new class instance for each test,
 * so every test gets its own drive, connection, dialog text and event list. The helpers read RAM
 * parameter attributes from the drive parameters model, turn their "Address" attribute into
 * register addresses, and read ATV command states. ConnectRunningDrive seeds registers, sets
 * command states, queues the dialog answers as input lines and then connects. The tests then
 * compare registers, model values, command states, dialog text and kernel events with the expected
 * results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ATV71Dtm.Drive.DeviceServices.Common.Connect;
using ATV71Dtm.Drive.DeviceServices.Common.Tools.ParametersManager;
using DriveLink;
using ParametersManager.Valorizations.Attributes;
using Xunit;

namespace Tests
{
    public class DriveConnectionTests
    {
        private const string RamParameterPath = "MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#{1}";
        /// <summary>
        /// Warning flag in the Environment model. The tests expect it true after the full
        /// safe-disconnect procedure and false when the drive keeps braking.
        /// </summary>
        private const string InactiveCommandPath = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#WarningStates|PRM#InactiveCommandInFirmwareInCompatibleMode|ATB#value";

        private readonly SimulatedDrive drive = new SimulatedDrive();
        private readonly DriveConnection connection;
        private readonly StringWriter dialogs = new StringWriter();
        private readonly List<string> events = new List<string>();

        public DriveConnectionTests()
        {
            connection = new DriveConnection(drive);
            // Dialogs go to this writer instead of the console, so a test can search the text for
            // the panel ids shown.
            connection.SystemDevice.functionManager.Output = dialogs;
            // Subscribed before Connect, so every event notified during connection is recorded in
            // order.
            connection.Kernel.ServicesManager.EventNotified += (eventId, eventArgs) => events.Add(eventId);
        }

        private IAttribute RamAttribute(string parameter, string attribute)
        {
            return connection.DriveDevice.parametersManager.GetAttribute(string.Format(RamParameterPath, parameter, attribute));
        }

        private UInt16 Address(string parameter)
        {
            // If the parameter has no "Address" attribute, RamAttribute returns null and this call
            // throws.
            return UInt16.Parse(RamAttribute(parameter, "Address").AsString());
        }

        private bool CommandState(string parameter)
        {
            // ChangeFrom(true) stores the invariant text "True", which bool.Parse reads back.
            return connection.GetCommandStateAttribute(parameter).AsBoolean();
        }

        /// <summary>
        /// Connects to an older drive with ADC and FLU continuous, given the states and the answers.
        /// </summary>
        private string ConnectRunningDrive(string answers, params string[] states)
        {
            // Registers 3051 and 3050 take the same values as the first theory row, which expects
            // "DEVICE_INCONSISTENT".
            drive.Registers[3051] = 2;
            drive.Registers[3050] = 2;
            drive.Registers[Address("ADC")] = 2;
            drive.Registers[Address("FLU")] = 1;
            foreach (string state in states)
            {
                // ValueChanged only fires when the value actually changes. Setting
                // "Command_Disconnect" here runs DriveConnection's handler before the connection,
                // which sets "State_IsConnected" back to false.
                connection.GetCommandStateAttribute(state).ChangeFrom(this, true);
            }
            // DisplayComplexDialogBox reads one line per dialog. With "\n1\n0\n" the first answer
            // is empty and becomes -1, the next two are 1 and 0. Once the input runs out, ReadLine
            // gives null, which also becomes -1.
            connection.SystemDevice.functionManager.Input = new StringReader(answers);
            return connection.Connect();
        }

        [Theory]
        [InlineData(2, 2, "DEVICE_INCONSISTENT")]
        [InlineData(4, 4, "DRIVE_INCONSISTENT")]
        [InlineData(3, 3, "")]
        [InlineData(2, 9, "")]
        [InlineData(4, 5, "", "9")]
        public void CompatibilityCheckComparesTheDriveVersionsWithTheModel(UInt16 vgp, UInt16 vfd, string expectedMode, string localVfd = "3")
        {
            // The model's VFD value is set before connecting. In the last row, the local value "9"
            // changes a mismatch into an empty mode.
            RamAttribute("VFD", "Value").ChangeFromString(this, localVfd);
            drive.Registers[3051] = vgp;
            drive.Registers[3050] = vfd;
            // With empty input, every dialog answer is -1.
            connection.SystemDevice.functionManager.Input = new StringReader("");

            Assert.Equal(expectedMode, connection.Connect());
            // The firmware dialog is expected only when a mode other than "" is returned.
            Assert.Equal(expectedMode != "", dialogs.ToString().Contains("[FirmwareIncompatibilityDialogBox]"));
        }

        [Fact]
        public void RamConfigurationIsInTheDriveParametersManager()
        {
            // Removes the manager id and its "|" separator: a full path "ID|rest" becomes "rest",
            // which is relative to the manager's root.
            string ramPath = ConstantValues._DriveParametersRamFullPath.Substring(ConstantValues._DriveParametersParametersManagerId.Length + 1);

            Assert.NotNull(connection.DriveDevice.ParametersManager.GetElement(ramPath));
        }

        [Fact]
        public void SafeDisconnectStopsTheDriveResetsAdcAndFluAndReleasesTheProtocol()
        {
            Assert.Equal("DEVICE_INCONSISTENT", ConnectRunningDrive("\n1\n0\n", "State_Running"));

            Assert.Equal(1, drive.Registers[Address("ADC")]);
            Assert.Equal("1", RamAttribute("ADC", "Value").AsString());
            Assert.Equal(0, drive.Registers[Address("FLU")]);
            Assert.Equal("0", RamAttribute("FLU", "Value").AsString());
            Assert.Equal(2, drive.Registers[Address("CMI")]);
            Assert.Equal(0, drive.Registers[Address("CMD")]);
            Assert.True(connection.SystemDevice.extraDataParametersManager.GetAttribute(InactiveCommandPath).AsBoolean());
            Assert.False(CommandState("State_Running"));
            Assert.False(CommandState("State_IsConnected"));
            Assert.True(CommandState("State_RunAllowed"));
            Assert.False(connection.SystemDevice.IsInSynchroMode);
            Assert.Equal(new[] { "OnReadyToReleaseProtocol" }, events);
        }

        [Fact]
        public void AnAnswerOtherThanZeroOrOneLeavesTheParameterAsItIs()
        {
            // Neither "2" nor "no" is 0 or 1, and "no" parses to -1, so ADC, FLU and CMI are
            // expected to stay untouched.
            ConnectRunningDrive("\n2\nno\n", "State_Running");

            Assert.Equal(2, drive.Registers[Address("ADC")]);
            Assert.Equal(1, drive.Registers[Address("FLU")]);
            Assert.Equal("1", RamAttribute("ADC", "Value").AsString());
            Assert.False(drive.Registers.ContainsKey(Address("CMI")));
        }

        [Fact]
        public void UnderLocalForcingOnlyTheFinalStepsRun()
        {
            // With local forcing active, the drive is expected to stay untouched, yet the protocol
            // release event is still raised.
            ConnectRunningDrive("\n1\n0\n", "State_Running", "State_LocalForcingActive");

            Assert.Equal(2, drive.Registers[Address("ADC")]);
            Assert.False(drive.Registers.ContainsKey(Address("CMD")));
            Assert.True(CommandState("State_Running"));
            Assert.True(CommandState("State_IsConnected"));
            Assert.DoesNotContain("ConfirmDialogBoxADC", dialogs.ToString());
            Assert.True(CommandState("State_RunAllowed"));
            Assert.False(connection.SystemDevice.IsInSynchroMode);
            Assert.Equal(new[] { "OnReadyToReleaseProtocol" }, events);
        }

        [Fact]
        public void TheProcedureWaitsWhileTheDriveDecelerates()
        {
            List<string> hmisValues = new List<string>();
            UInt16 hmisAddress = Address("HMIS");
            // Records the model value together with the register value at that moment. Then, on
            // another task 500 ms later, the register is set to 2, so the "RDY@2" entry proves the
            // procedure polled HMIS again.
            RamAttribute("HMIS", "Value").ValueChanged += (sender, attribute) =>
            {
                hmisValues.Add(attribute.AsString() + "@" + drive.Registers[hmisAddress]);
                Task.Delay(500).ContinueWith(task => drive.Registers[hmisAddress] = 2);
            };
            drive.Registers[hmisAddress] = 6;

            ConnectRunningDrive("\n1\n0\n", "State_Running");

            Assert.Equal(new[] { "DEC@6", "RDY@2" }, hmisValues);
        }

        [Fact]
        public void ADriveThatKeepsBrakingEndsTheWaitWithoutTheDisconnectRequest()
        {
            // HMIS stays at 6 for the whole test because nothing changes it.
            drive.Registers[Address("HMIS")] = 6;

            ConnectRunningDrive("\n1\n0\n", "State_Running");

            Assert.Equal("DEC", RamAttribute("HMIS", "Value").AsString());
            Assert.False(connection.SystemDevice.extraDataParametersManager.GetAttribute(InactiveCommandPath).AsBoolean());
            Assert.Equal(new[] { "OnReadyToReleaseProtocol" }, events);
        }

        [Fact]
        public void TheWaitForTheDisconnectionEndsAfterItsLastCheck()
        {
            ConnectRunningDrive("\n1\n0\n", "State_Running", "Command_Disconnect");

            Assert.True(CommandState("State_IsConnected"));
            Assert.Equal(new[] { "OnReadyToReleaseProtocol" }, events);
        }
    }
}
