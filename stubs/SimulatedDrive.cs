// Stand-in for the variable-speed drive and its communication channel: a map of register
// addresses to values. A read of an address that holds no value, or any transfer while the link
// is closed, fails, as a drive answers an illegal address.
using System;
using System.Collections.Concurrent;

namespace DriveLink
{
    public class SimulatedDrive
    {
        public readonly ConcurrentDictionary<UInt16, UInt16> Registers = new ConcurrentDictionary<UInt16, UInt16>();

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Opens the link; the simulated drive always answers.
        /// </summary>
        public bool Open()
        {
            IsOpen = true;
            return IsOpen;
        }

        public void Close()
        {
            IsOpen = false;
        }

        /// <summary>
        /// Reads count registers from the address, or returns null when the read fails.
        /// </summary>
        public UInt16[] Read(UInt16 address, UInt16 count)
        {
            UInt16[] values = new UInt16[count];
            for (int i = 0; i < count; i++)
            {
                if (!IsOpen || !Registers.TryGetValue((UInt16)(address + i), out values[i]))
                {
                    return null;
                }
            }
            return values;
        }

        public bool Write(UInt16 address, UInt16 value)
        {
            if (IsOpen)
            {
                Registers[address] = value;
            }
            return IsOpen;
        }
    }
}
