using System;
using System.IO;
using ArchitectureLayer.Architecture;
using DD.FM.Architecture;
using DD.SysDev.Architecture;
using DriveLink;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using Ps2ParametersManager;
using ATV71Dtm.Drive.DeviceServices.Common.src.CompatibilityDialogBoxes;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using ATV71Dtm.Drive.DeviceServices.Common.Tools.ParametersManager;

namespace ATV71Dtm.Drive.DeviceServices.Common.Connect
{
    /// <summary>
    /// Connection of the program to a drive: builds the kernel, the system device, the drive device
    /// and the communication tools, runs the firmware compatibility check on connection, and
    /// answers the ATV command state and the "Disconnect" device service.
    /// </summary>
    public class DriveConnection
    {
        #region Definitions

        /// <summary>
        /// Format with an ATVCommandState parameter name. For example "State_Running".
        /// </summary>
        public const string _CommandStatePath = "MDL#Environment|CFG#ATVCommandState|PRM#{0}|ATB#command.state";

        private const string DISCONNECT_SERVICE_ID = "Disconnect";
        private const string COMMAND_WORD_PARAM_NAME = "CMD";
        // Stop order written to the command word: no run order.
        private const UInt16 STOP_ORDER = 0;

        #endregion

        #region CTOR

        public DriveConnection(SimulatedDrive drive)
        {
            Kernel = new Kernel();
            SystemDevice = new SystemDeviceBrick(Kernel);
            SystemDevice.extraDataParametersManager = new ParametersManagerBrick("Environment", GetModel("Environment.xml"));
            SystemDevice.functionManager = new FunctionsManagerBrick(SystemDevice);
            SystemDevice.RegisterDeviceService(DISCONNECT_SERVICE_ID, Disconnect);
            DriveDevice = new DeviceBrick(Kernel, SystemDevice);
            DriveDevice.parametersManager = new Ps2ParametersManagerPort(ConstantValues._DriveParametersParametersManagerId, GetModel("DeviceParameters.xml"));
            Kernel.ElementsProvider.Register(SystemDevice.functionManager);
            Kernel.ElementsProvider.Register(synchronizedModeManager);
            serviceTools = new ServiceTools(drive, new ServiceToolsExternalContextDefault(Kernel));
            GetCommandStateAttribute("Command_Stop").ValueChanged += commandStopAtt_ValueChanged;
            GetCommandStateAttribute("Command_Disconnect").ValueChanged += commandDisconnectAtt_ValueChanged;
        }

        #endregion

        #region Properties

        public IKernel Kernel { get; }

        public SystemDeviceBrick SystemDevice { get; }

        public DeviceBrick DriveDevice { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Connects to the drive for the session and runs the compatibility check. Returns the
        /// inconsistent mode found, or null when the drive does not answer.
        /// </summary>
        public string Connect()
        {
            if (!serviceTools.Connect())
            {
                return null;
            }
            isSessionConnected = true;
            SystemDevice.IsInSynchroMode = true;
            synchronizedModeManager.IsManaging = true;
            GetCommandStateAttribute("State_IsConnected").ChangeFrom(this, true);

            CompatibilityMonitoring compatibilityMonitoring = new CompatibilityMonitoring(DriveDevice, serviceTools);
            compatibilityMonitoring.LaunchCompatibilityCheck();
            compatibilityMonitoring.ShowQuestionBox();
            return compatibilityMonitoring.InconsistentMode;
        }

        public IAttribute GetCommandStateAttribute(string parameterName)
        {
            return SystemDevice.extraDataParametersManager.GetAttribute(string.Format(_CommandStatePath, parameterName));
        }

        #endregion

        #region ATV command state

        /// <summary>
        /// Writes the stop order to the drive's command word, then the drive no longer runs.
        /// </summary>
        void commandStopAtt_ValueChanged(object sender, IAttribute attribute)
        {
            if (attribute.AsBoolean())
            {
                IParameter commandWord = (IParameter)DriveDevice.parametersManager.GetElement(string.Format(CompatibilityMonitoring._RAMParamPath, COMMAND_WORD_PARAM_NAME));
                if (serviceTools.Connect())
                {
                    try
                    {
                        if (serviceTools.LockDevice(LockStates.WriteParameters))
                        {
                            serviceTools.WriteFunction(commandWord, STOP_ORDER);
                        }
                    }
                    finally
                    {
                        if (serviceTools.DeviceIsLocked)
                        {
                            serviceTools.UnlockDevice();
                        }
                        serviceTools.Disconnect();
                    }
                }
                GetCommandStateAttribute("State_Running").ChangeFrom(this, false);
            }
        }

        void commandDisconnectAtt_ValueChanged(object sender, IAttribute attribute)
        {
            if (attribute.AsBoolean())
            {
                GetCommandStateAttribute("State_IsConnected").ChangeFrom(this, false);
            }
        }

        #endregion

        /// <summary>
        /// The "Disconnect" device service: stops the synchronized mode and releases the session's
        /// connection. A second run, or one that overlaps the first, does nothing more.
        /// </summary>
        private object[] Disconnect(object[] args)
        {
            lock (synchronizedModeManager)
            {
                if (isSessionConnected)
                {
                    isSessionConnected = false;
                    synchronizedModeManager.IsStopSynchronizedModeRequested = true;
                    serviceTools.Disconnect();
                    SystemDevice.IsInSynchroMode = false;
                    synchronizedModeManager.IsManaging = false;
                    synchronizedModeManager.IsStopSynchronizedModeRequested = false;
                }
            }
            return null;
        }

        private static Stream GetModel(string name)
        {
            return typeof(DriveConnection).Assembly.GetManifestResourceStream(name);
        }

        #region Data
        private readonly SynchronizedModeManager synchronizedModeManager = new SynchronizedModeManager();
        private readonly ServiceTools serviceTools;
        private bool isSessionConnected = false;
        #endregion
    }
}
