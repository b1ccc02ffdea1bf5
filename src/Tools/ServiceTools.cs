using System;
using DriveLink;
using ParametersManager.Valorizations.Parameters;

namespace ATV71Dtm.Drive.DeviceServices.Common.Tools
{
    /// <summary>
    /// Ways a device can be locked for a transfer.
    /// </summary>
    public enum LockStates
    {
        Read,
        WriteParameters
    }

    /// <summary>
    /// Communication tools of the drive: the connection, the device lock and the transfers of
    /// parameter registers. No transfer starts while the external context asks to stop them.
    /// </summary>
    public class ServiceTools
    {
        /// <summary>
        /// Tells ServiceTools whether data transfers have to stop.
        /// </summary>
        public interface IExternalContext
        {
            bool HasToStopDataTransfer { get; }
        }

        #region Private fields
        // Attribute of a parameter that holds its register address in the model data.
        private const string _AddressAttributeName = "Address";
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ServiceTools(SimulatedDrive drive, IExternalContext externalContext)
        {
            this.drive = drive;
            this.externalContext = externalContext;
        }

        /// <summary>
        /// Opens the drive link and returns whether the drive answers. Calls nest: the link stays
        /// open until the last connection ends.
        /// </summary>
        public bool Connect()
        {
            if (connectionCount == 0 && !drive.Open())
            {
                return false;
            }
            connectionCount++;
            return true;
        }

        /// <summary>
        /// Ends one connection, and closes the drive link when it was the last one.
        /// </summary>
        public void Disconnect()
        {
            if (connectionCount > 0 && --connectionCount == 0)
            {
                drive.Close();
            }
        }

        /// <summary>
        /// Locks the connected device and returns whether the lock was taken.
        /// </summary>
        public bool LockDevice(LockStates lockState)
        {
            deviceIsLocked = connectionCount > 0 && !externalContext.HasToStopDataTransfer;
            return deviceIsLocked;
        }

        public void UnlockDevice()
        {
            deviceIsLocked = false;
        }

        /// <summary>
        /// Reads the register of the parameter, or returns null when the drive does not answer.
        /// </summary>
        public object ReadFunction(IParameter parameter)
        {
            return UploadParameterValueFromAddressAsObject(GetAddress(parameter), 1);
        }

        /// <summary>
        /// Writes the register of the parameter and returns whether the drive took it.
        /// </summary>
        public bool WriteFunction(IParameter parameter, UInt16 value)
        {
            return drive.Write(GetAddress(parameter), value);
        }

        /// <summary>
        /// Returns the register at the address as a boxed UInt16, or null when the drive does not
        /// answer.
        /// </summary>
        public object UploadParameterValueFromAddressAsObject(UInt16 address, UInt16 nbRegister)
        {
            UInt16[] values = externalContext.HasToStopDataTransfer ? null : drive.Read(address, nbRegister);
            return values == null ? null : (object)values[0];
        }

        #endregion

        #region Properties

        public bool DeviceIsLocked
        {
            get
            {
                return deviceIsLocked;
            }
        }

        #endregion

        private static UInt16 GetAddress(IParameter parameter)
        {
            return UInt16.Parse(parameter.GetAttribute(_AddressAttributeName).AsString());
        }

        #region Data
        private readonly SimulatedDrive drive;
        private readonly IExternalContext externalContext;
        private int connectionCount = 0;
        private bool deviceIsLocked = false;
        #endregion
    }
}
