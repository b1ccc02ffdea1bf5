/*
 * Checks whether the parameter model versions held locally (the VGP and VFD values in the device
 * model) match those read from the connected drive. When one side is newer on both values, it
 * tells the user and brings the drive down to a disconnected state. LaunchCompatibilityCheck must
 * run first: it sets rootDevice and the inconsistentMode that ShowQuestionBox reads before it
 * calls CompatDisconnect. CompatDisconnect reads and writes boolean command states on the root
 * device, stops a running drive and offers to reset ADC and FLU to their factory values. It then
 * polls the drive with the nested StatusChecker on timer threads while the caller blocks, and it
 * ends every path by launching the Disconnect service and function and raising
 * OnReadyToReleaseProtocol.
 */
using System;
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using Linker;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Objects;
using ParametersManager.Valorizations.Parameters;
using Ps2ParametersManager;
using DD.SysDev.Architecture;
using DD.FM.Architecture;
using System.Threading;
using System.Collections;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using ATV71Dtm.Drive.DeviceServices.Common.Tools.ParametersManager;
 


namespace ATV71Dtm.Drive.DeviceServices.Common.src.CompatibilityDialogBoxes
{
    class CompatibilityMonitoring : ILinkerOwner, IAsynchronousServiceLauncher
    {
        #region Definitions 

        /// <summary>
        /// Values of the ADC parameter as read from the drive; only Continuous (2) makes
        /// CompatDisconnect ask to reset ADC.
        /// </summary>
        private enum EnumADCValues
        {
            No = 0,
            Yes,
            Continuous
        }

        /// <summary>
        /// Values of the FLU parameter; here Continuous is 1, so a FLU read of 1, not 2, triggers
        /// the reset question in CompatDisconnect.
        /// </summary>
        private enum EnumFLUValues
        {
            NotCont = 0,
            Continuous,
            No
        }

        // These names are keys in dict "attributePaths" in synchronized mode dur to genericity issues
        private const string VFD_PARAM_VALUE_ATT_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#VFD|ATB#Value";
        /// <summary>
        /// Both paths are looked up through m_ParametersManager, and their value strings are parsed
        /// as UInt16 for comparison with the drive.
        /// </summary>
        private const string VGP_PARAM_VALUE_ATT_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#VGP|ATB#Value";
         

        /// <summary>
        /// Possible results stored in inconsistentMode: DRIVE when the drive values are higher on
        /// both parameters, DEVICE when the local ones are; any other content means no mismatch was
        /// found.
        /// </summary>
        private const string _DRIVE_INCONSISTENT = "DRIVE_INCONSISTENT";
        private const string _DEVICE_INCONSISTENT = "DEVICE_INCONSISTENT";
        

        /// <summary>
        /// Boolean attributes of the root device's extra-data parameters manager, read by
        /// GetCommandState and written by SetCommandState; StatusChecker.CheckStatus polls
        /// IsConnected the same way.
        /// </summary>
        private const string ATTRIBUTE_COMMAND_FORCED_LOCAL = "MDL#Environment|CFG#ATVCommandState|PRM#State_LocalForcingActive|ATB#command.state"; 
        private const string ATTRIBUTE_COMMAND_IS_CONNECTED = "MDL#Environment|CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state";
        private const string ATTRIBUTE_COMMAND_RUN_STATE = "MDL#Environment|CFG#ATVCommandState|PRM#State_Running|ATB#command.state";
        private const string ATTRIBUTE_MOTOR_RUN_STATE = "MDL#Environment|CFG#States|CFG#DeviceStates|PRM#MotorRunning|ATB#value";
        private const string ATTRIBUTE_COMMAND_STOP_STATE = "MDL#Environment|CFG#ATVCommandState|PRM#Command_Stop|ATB#command.state";
        private const string ATTRIBUTE_COMMAND_DISCONNECT = "MDL#Environment|CFG#ATVCommandState|PRM#Command_Disconnect|ATB#command.state";
        private const string ATTRIBUTE_COMMAND_RUNCOMMAND_ENABLED = "MDL#Environment|CFG#ATVCommandState|PRM#State_RunCommandEnabled|ATB#command.state";
        private const string ATTRIBUTE_COMMAND_STATE_RUNALLOWED = "MDL#Environment|CFG#ATVCommandState|PRM#State_RunAllowed|ATB#command.state";
        private const string ATTRIBUTE_COMMAND_INACTIVE_FIRMWARE_INCOMPATIBLE = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#WarningStates|PRM#InactiveCommandInFirmwareInCompatibleMode|ATB#value";

 

        public const string _ADCParamPath = "MDL#DeviceParameters|CFG#RAM|PRM#ADC";
        /// <summary>
        /// Format string: the {0} is replaced by a parameter ID, so "ADC" gives the same element
        /// path as _ADCParamPath.
        /// </summary>
        public const string _RAMParamPath = "MDL#DeviceParameters|CFG#RAM|PRM#{0}";
        public const string _HMISParamPath = "MDL#DeviceParameters|CFG#RAM|PRM#HMIS";
        public const string _CMIParamPath = "MDL#DeviceParameters|CFG#RAM|PRM#CMI";


        private const string ADC_PARAM_NAME = "ADC";
        private const string FLU_PARAM_NAME = "FLU";
        // Longest wait, in ms, for the drive to leave DC injection and deceleration: as for the
        // connection state, a first check after 1 s, then 40 checks 250 ms apart.
        private const int HMIS_WAIT_TIMEOUT = 11000;


        // This attibute path define where parameters model for build equipment is located ! Beware if hierarchy is modified ...
        public const string _ADCAttributePath = "MDL#DeviceParameters|CFG#RAM|PRM#ADC|ATB#Value";
        private const string MODEL_PATH = "{0}#DEV#Drive#DeviceModule.CD.ParameterModel"; // Parameters.Drive PM

        protected const string SERVICE_ID = "CompatibilityMonitoring";

        

        //Parameters 
        private const string VALUE_ATTRIBUTE = "Value";
        /// <summary>
        /// Attribute read by GetParameterDefaultValue to get the value that WriteParameter sends
        /// when it is asked for the default.
        /// </summary>
        private const string FACTORY_VALUE_ATTRIBUTE = "FactoryValue";

        /// <summary>
        /// Set in the constructor; the parameter elements used here, such as HMIS, CMI and the RAM
        /// parameters, are looked up through its parameters manager.
        /// </summary>
        DeviceBrick currentDevice = null;
        /// <summary>
        /// Null until LaunchCompatibilityCheck finds a parent distinct from currentDevice; the
        /// command-state helpers and the final disconnect steps dereference it.
        /// </summary>
        DeviceBrick rootDevice = null;
        /// <summary>
        /// First taken from the parent in the constructor, then replaced from rootDevice in
        /// LaunchCompatibilityCheck; its IsInSynchroMode gates the online reads and writes.
        /// </summary>
        SystemDeviceBrick systemDevice = null;
        IKernel kernel = null;
        /// <summary>
        /// An as-cast, so null when the device's parameters manager is not a
        /// Ps2ParametersManagerPort; GetParameterAttribute uses it.
        /// </summary>
        readonly Ps2ParametersManagerPort m_ParametersManager;


        ServiceTools serviceTools = null;

        /// <summary>
        /// Empty until LaunchCompatibilityCheck detects a mismatch; ShowQuestionBox acts only on
        /// the two inconsistency constants.
        /// </summary>
        private string inconsistentMode = "";
        // For modify not by synchronizedMode
        private IAttribute isDisconnectDueToFirmwareInconsistencyAtt;

        private IAttribute commandDisconnectAtt;

        /// <summary>
        /// One compared parameter: the drive address to upload from, the local attribute path and
        /// the two values found; a value stays 0 when its read yields nothing.
        /// </summary>
        private class sAddressPath
        {
            public UInt16 address;
            public string path; 
            public UInt16 remoteDriveValue;
            public UInt16 localDeviceValue;
        }


        ParametersManagerBrick provider = null;
        IConfiguration ramConf;
        ServiceTools communicationServiceTools = null;


        #endregion

        #region CTOR

        /// <summary>
        /// The parent is cast directly, so a parent that is not a SystemDeviceBrick throws
        /// InvalidCastException here, while a null parent leaves systemDevice null.
        /// </summary>
        public CompatibilityMonitoring(DeviceBrick currentDevice, ServiceTools serviceTools)
        {
            this.currentDevice = currentDevice;
            this.systemDevice = (SystemDeviceBrick)currentDevice.ParentDevice;
            this.kernel = currentDevice.Kernel;
            this.serviceTools = serviceTools;
            m_ParametersManager = currentDevice.ParametersManager as Ps2ParametersManagerPort;
        }

        #endregion

        #region Properties

        protected ServiceTools CommunicationServiceTools
        {
            get
            {
                return communicationServiceTools;
            }
            set
            {
                communicationServiceTools = value;
            }
        }

        #endregion

        #region IAsynchronousServiceLauncher Members

        /// <summary>
        /// Results of asynchronous services launched with this object, such as the Disconnect in
        /// CompatDisconnect, are ignored.
        /// </summary>
        public void NotifyAsynchronousServiceExecutionFinished(string serviceId, IServiceOwner owner, object[] result)
        {
            // Nothing to do
        }

        #endregion
         
        #region ILinkerOwner Members

        public void NotificationLinkedDataHasChanged(object objectId, object newValue)
        {
            //do nothing                        
        }

        #endregion

        /// <summary>
        /// Exposes the result of LaunchCompatibilityCheck; setting it to one of the two
        /// inconsistency values makes ShowQuestionBox disconnect without a fresh check.
        /// </summary>
        public string InconsistentMode
        {
            get
            {
                return this.inconsistentMode;
            }
            set
            {
                this.inconsistentMode = value;
            }
        }
 

        #region Dialogs

        /// <summary>
        /// Shows the panel through the first FunctionsManagerBrick the kernel provides and unboxes
        /// the first result element as an int; returns 0 when there is no such brick. A first
        /// element that is not a boxed int throws InvalidCastException.
        /// </summary>
        private int DisplayModalDialogBox(String panelId, params object[] userData)
        {
            
            int returnValue = 0;

            IList<FunctionsManagerBrick> fms = kernel.ElementsProvider.GetElements<FunctionsManagerBrick>();
            if (fms.Count > 0)
            {
                FunctionsManagerBrick fm = fms[0];
                object [] result = fm.DisplayComplexDialogBox(panelId, userData);


                returnValue = (int)result[0];
            }
            return returnValue;
        }


        #endregion

        #region Compatibility procedures


        /// <summary>
        /// Both inconsistency modes show the same resource message as the dialog's user data; the
        /// dialog's answer is not used, and CompatDisconnect runs right after it. Any other mode,
        /// including the initial empty string, shows nothing and keeps the connection. The method
        /// returns true in every case.
        /// </summary>
        public bool ShowQuestionBox()
        {
            string strMsg = "";

            switch (inconsistentMode)
            {
                case _DRIVE_INCONSISTENT:
                    strMsg = Properties.Resource.FWC_STMT_CONNECTED_INCONSISTENT;
                    break;
                case _DEVICE_INCONSISTENT:
                    strMsg = Properties.Resource.FWC_STMT_CONNECTED_INCONSISTENT;
                    break;
            
            }

            if (!strMsg.Equals(""))
            {
                DisplayModalDialogBox("FirmwareIncompatibilityDialogBox", strMsg);
                CompatDisconnect();
            }


            return true;
        }

        private IAttribute GetParameterAttribute(string paramPath)
        {
            return m_ParametersManager.GetAttribute(paramPath);
        }

        /// <summary>
        /// Fills inconsistentMode from a comparison of local and drive values. rootDevice is set
        /// only when the parent exists and is not the device itself, and systemDevice is then
        /// re-cast from it, which throws if the parent is not a SystemDeviceBrick.
        /// </summary>
        public void LaunchCompatibilityCheck()
        {
            // Get Pamarameter VFD and VGP from Local device and Remote device

            // Param VFD and VPG (address to the parameters memory

            if (currentDevice.ParentDevice != null && currentDevice.ParentDevice != currentDevice)
                rootDevice = (DeviceBrick)currentDevice.ParentDevice;

            if (rootDevice != null)
            {
                systemDevice = (SystemDeviceBrick)rootDevice;
            }

            // Drive addresses uploaded for VFD and VGP, each read as one register.
            UInt16 paramVFDAddress = 3050;
            UInt16 paramVGPAddress = 3051;


            UInt16 nbRegister = 1;

            // sAddressPath is a class, so the loop below can set fields through
            // attributeEntry.Value even though each KeyValuePair is a struct copy.
            Dictionary<string, sAddressPath> attributePaths = new Dictionary<string, sAddressPath>();
            attributePaths.Add("VGP", new sAddressPath() { address = paramVGPAddress, path = VGP_PARAM_VALUE_ATT_PATH });
            attributePaths.Add("VFD", new sAddressPath() { address = paramVFDAddress, path = VFD_PARAM_VALUE_ATT_PATH });
   

            foreach (KeyValuePair<string, sAddressPath> attributeEntry in attributePaths)
            {
                IAttribute att = GetParameterAttribute(attributeEntry.Value.path);

                // A null or empty local value leaves localDeviceValue at 0; a non-numeric string,
                // or one above 65535, makes UInt16.Parse throw.
                if (att.AsString() != null && att.AsString().Length > 0)
                {
                    attributeEntry.Value.localDeviceValue = UInt16.Parse(att.AsString());
                } 

                // Read in Remote Device
                object result = serviceTools.UploadParameterValueFromAddressAsObject(attributeEntry.Value.address, nbRegister);

                // A null upload leaves remoteDriveValue at 0. The unboxing cast succeeds only for
                // a boxed UInt16; any other boxed type throws InvalidCastException.
                if (result != null)
                {
                    attributeEntry.Value.remoteDriveValue = (UInt16)result;
                }  
            }
            
            // The local model is newer: for example a local VGP of 5 against a remote VGP of 3.
            if (attributePaths["VGP"].localDeviceValue > attributePaths["VGP"].remoteDriveValue &&
                attributePaths["VFD"].localDeviceValue > attributePaths["VFD"].remoteDriveValue)
            {
                // This branch is also reached when the drive reads failed: both remote values stay
                // 0, so any local values above 0, say 5 and 3, land here.
                inconsistentMode = _DEVICE_INCONSISTENT;
                return;
            }

            // Both parameters must differ in the same direction. For example, local VGP 5 and VFD
            // 2 against remote VGP 3 and VFD 4 match neither test, and neither do equal values, so
            // inconsistentMode keeps whatever it held before, since this method never clears it.
            if (attributePaths["VGP"].remoteDriveValue > attributePaths["VGP"].localDeviceValue &&
                attributePaths["VFD"].remoteDriveValue > attributePaths["VFD"].localDeviceValue)
            {
                inconsistentMode = _DRIVE_INCONSISTENT;  // Drive version is more recent
                return;
            }
        }

        void commandDisconnectAtt_ValueChanged(object sender, IAttribute attribute)
        {
        }

        /// <summary>
        /// Use generic watch dog for future use ;)
        /// </summary>
        ///  
        private void CompatDisconnect()
        {
            // Stays true unless the HMIS wait times out; when the drive is not running no wait
            // happens, and the disconnect request below is still sent.
            bool watchDogState = true;

            // Each state is read once, before any change, from rootDevice's extra-data manager, so
            // rootDevice must already have been set by LaunchCompatibilityCheck.
            bool isForced = GetCommandState(ATTRIBUTE_COMMAND_FORCED_LOCAL);
            bool isConnected = GetCommandState(ATTRIBUTE_COMMAND_IS_CONNECTED);
            bool isRunning = GetCommandState(ATTRIBUTE_COMMAND_RUN_STATE);
            bool isMotorRunning = GetCommandState(ATTRIBUTE_MOTOR_RUN_STATE);
            bool isCommandDisconnectDueToFirmwareInconsistency = GetCommandState(ATTRIBUTE_COMMAND_INACTIVE_FIRMWARE_INCOMPATIBLE);

            // With local forcing active, or with no connection, every stop and disconnect step is
            // skipped, and only the final release below runs.
            if (!isForced)
            {
                if (isConnected)
                {
                    if (isRunning)
                    {
                        SetCommandState(ATTRIBUTE_COMMAND_STATE_RUNALLOWED, false); //Prevent state changes 
                        // Stop is requested before ADC and FLU are examined and before the HMIS
                        // wait.
                        SetCommandState(ATTRIBUTE_COMMAND_STOP_STATE, true);  
                        SetCommandState(ATTRIBUTE_COMMAND_RUNCOMMAND_ENABLED, true);
                        
                        // Section for ADC Parameters 
                        UInt32 paramState = ReadParameterOnline(ADC_PARAM_NAME);
                        // A drive read of 2 (Continuous) asks for confirmation. A dialog result
                        // whose first element prints as "1" or "0" leads to writing ADC's factory
                        // value, while a null result or any other answer leaves ADC as it is. A
                        // failed read returns 0 and skips the question.
                        if (paramState == (UInt32)EnumADCValues.Continuous)
                        {
                           
                            IList<string> listParamState = new List<string>();
                            listParamState.Add(Properties.Resource.ADC_PARAM_CONFIG_HEADER); // add header
 
                            listParamState.Add(Properties.Resource.DCINJECTION_DISABLE); 

                            // Called on systemDevice's function manager directly rather than
                            // through DisplayModalDialogBox, so the whole result array is examined
                            // as text.
                            object[] result = systemDevice.functionManager.DisplayComplexDialogBox("ConfirmDialogBoxADC", listParamState);
                            if ((result != null) && (result[0].ToString() == "1" || result[0].ToString() == "0"))
                            {
                                // Writes the FactoryValue to the drive first and, only if that
                                // succeeds, to the local model.
                                WriteParameter(ADC_PARAM_NAME, true);
                            }
                        }

                        // Section for FLU Parameters 
                        UInt32 paramFLUState = ReadParameterOnline(FLU_PARAM_NAME);
                        // Same confirmation flow as for ADC, but FLU's Continuous is 1, so a read
                        // of 1 triggers it; the dialog panel and header are shared with ADC.
                        if (paramFLUState == (UInt32)EnumFLUValues.Continuous)
                        {

                            IList<string> listParamState = new List<string>();
                            listParamState.Add(Properties.Resource.ADC_PARAM_CONFIG_HEADER); // add header
                            listParamState.Add(Properties.Resource.FLU_DISABLE);

                            object[] result = systemDevice.functionManager.DisplayComplexDialogBox("ConfirmDialogBoxADC", listParamState);
                            if ((result != null) && (result[0].ToString() == "1" || result[0].ToString() == "0"))
                            {
                                WriteParameter(FLU_PARAM_NAME, true);
                            }
                        }

                        // This blocks until the drive reports an HMIS value other than 1 (DCB) or
                        // 6 (DEC), or until HMIS_WAIT_TIMEOUT, which clears watchDogState.
                        watchDogState &= WaitTheHMISStateChange();

                        // The attribute is looked up even when the wait timed out; it is changed
                        // only when watchDogState is still true.
                        IAttribute hMIS = this.currentDevice.parametersManager.GetAttribute(_HMISParamPath + "|ATB#Value");
                        // Once the drive has left braking, the local model shows it as ready.
                        if (watchDogState)
                        {
                            hMIS.ChangeFromString(this, "RDY");
                        }
                        
                     }                        
                    
                    // False only after an HMIS timeout, in which case neither the inconsistency
                    // flag nor the Disconnect command is set.
                    if (watchDogState)
                    {

                        SetIsCommandDisconnectDueToFirmwareInconsistencyAttribute(true);
                        // Disconnect end of H7 and D2 stop
                        SetCommandState(ATTRIBUTE_COMMAND_DISCONNECT, true);
                        // Waits until IsConnected reads false, for at most 40 checks.
                        watchDogState = WaitTheStateChange(false, ATTRIBUTE_COMMAND_IS_CONNECTED);
                    }
                                                            

                }
            }

            // Runs on every path, forced or not. It re-allows the run commands cleared when a
            // running drive was stopped, then launches the asynchronous Disconnect service, runs
            // the Disconnect function and notifies OnReadyToReleaseProtocol, in that order.
            // rootDevice and systemDevice.functionManager must be non-null here.
            SetCommandState(ATTRIBUTE_COMMAND_STATE_RUNALLOWED, true);
            this.rootDevice.ExecuteAsynchronousDeviceService("Disconnect", this, null);

            this.systemDevice.functionManager.ExecuteFunctionId("Disconnect", this);
            this.rootDevice.Kernel.ServicesManager.NotifyEvent("OnReadyToReleaseProtocol", null);


        }

         

        /// <summary>
        /// Cached on first lookup; GetElement's result is as-cast, so a missing or non-IParameter
        /// element leaves it null, and the lookup is repeated on the next call.
        /// </summary>
        IParameter cmiParameter;
        private IParameter GetCmiParameter()
        {
            if (cmiParameter == null)
            {
                cmiParameter = currentDevice.ParametersManager.GetElement(_CMIParamPath) as IParameter;
            }

            return cmiParameter;
        }

        /// <summary>
        /// Read a RAM parameter value from the drive
        /// </summary>
        /// <param name="parameterID"></param>
        /// <returns></returns>
        private UInt32 ReadParameterOnline(string parameterID)
        {
            // The result is the drive value as a UInt16 widened to UInt32. It is 0 when the RAM
            // parameter is missing, the system is not in synchro mode, Connect or the read lock
            // fails, or the read returns null.
            UInt16 paramValue = 0;
            IParameter paramAction = (IParameter)this.currentDevice.parametersManager.GetElement(string.Format(_RAMParamPath, parameterID));


            if (paramAction != null)
            {
                object value = null;
                // Short-circuit evaluation means Connect is tried only in synchro mode. Once
                // connected, the finally block unlocks only if the lock was taken and always
                // disconnects, even when the read throws.
                if (systemDevice.IsInSynchroMode && serviceTools.Connect())
                {
                    try
                    {
                        if (serviceTools.LockDevice(LockStates.Read))
                        {
                            value = serviceTools.ReadFunction(paramAction);
                             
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

                if (value != null)
                {
                    // A value that does not parse, or that exceeds 65535, throws here, after the
                    // connection is already closed.
                    paramValue = UInt16.Parse(value.ToString());
                }


            }

            return paramValue;
        }


        IParameter adcParameter;
        private uint ReadADCParameterOnline()
        {
            if (adcParameter == null)
            {
                adcParameter = (IParameter)this.currentDevice.parametersManager.GetElement(_ADCParamPath);
            }

            unchecked
            {
                UInt16 paramValue = 0;
                object value = null;
                try
                {
                    if (serviceTools.LockDevice(LockStates.Read))
                    {
                        value = serviceTools.ReadFunction(adcParameter);
                    }
                }
                finally
                {
                    serviceTools.UnlockDevice();
                }

                if (value != null)
                {
                    paramValue = UInt16.Parse(value.ToString());
                }



                return paramValue;
            }
        }


        /// <summary>
        /// A direct cast, not an as-cast: a missing element gives null, but an element that is not
        /// an IParameter throws InvalidCastException.
        /// </summary>
        private IParameter GetRAMParameter(string parameterID)
        {
            return (IParameter)this.currentDevice.parametersManager.GetElement(string.Format(_RAMParamPath, parameterID));
        }

        /// <summary>
        /// Write on-line and off-line Parameters 
        /// </summary>
        /// <param name="parameterID"></param>
        /// <param name="writeDefaultValue"></param>
        private void WriteParameter(string parameterID, bool writeDefaultValue)
        {
           // The offline write follows only an online success, so the local model never records a
           // value the drive did not accept. With writeDefaultValue false, the value written is 0.
           bool isWritten = false;
           IParameter paramAction = GetRAMParameter(parameterID);

           UInt16 valueToWrite = 0;

            if (paramAction != null)
            {

                if (writeDefaultValue)
                {
                    valueToWrite = GetParameterDefaultValue(paramAction);
                }

                isWritten = WriteParameterOnline(paramAction, valueToWrite);
                
                 
                // update parameter value in offline mode only if write in online mode was successful 
                if (isWritten)
                {
                    WriteParameterOffline(paramAction, valueToWrite);
                }
            }
           
        }




        private void WriteParameterOffline(IParameter parameterToWrite, UInt16 valueToWrite)
        {
            parameterToWrite.GetAttribute(VALUE_ATTRIBUTE).ChangeFrom(this, valueToWrite);
        }
        /// <summary>
        /// FactoryValue is parsed from its text form; a null value throws NullReferenceException,
        /// and a non-numeric one throws FormatException.
        /// </summary>
        private UInt16 GetParameterDefaultValue(IParameter parameter)
        {
            object value = parameter.GetAttribute(FACTORY_VALUE_ATTRIBUTE).AsObject();

            return UInt16.Parse(value.ToString());
        }

        /// <summary>
        /// Write on-line parameter loke ADC ou Sampling Period
        /// </summary>
        private bool WriteParameterOnline(IParameter parameterToWrite, UInt16 valueToWrite)
        {
            // The result reflects only the first write of the parameter value.
            bool isWritten = false;
        
            // Written to the CMI parameter after the value, inside the same write lock.
            UInt16 cmiAction = 2;
            
            // Returns false without touching the drive when serviceTools is null, the system is
            // not in synchro mode or Connect fails; the finally block unlocks only when locked and
            // always disconnects.
            if (serviceTools != null && systemDevice.IsInSynchroMode && serviceTools.Connect())
            {
                try
                {
                    if (serviceTools.LockDevice(LockStates.WriteParameters))
                    {
                        isWritten = serviceTools.WriteFunction(parameterToWrite, valueToWrite);
                        serviceTools.WriteFunction(parameterToWrite, valueToWrite);
                        serviceTools.WriteFunction(GetCmiParameter(), cmiAction);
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

            return isWritten;
        
        }

        private void writeADCParameterOnline()
        {
            UInt16 ADCAction = (UInt16)EnumADCValues.Yes;
            if (adcParameter == null)
            {
                adcParameter = (IParameter)this.currentDevice.parametersManager.GetElement(_ADCParamPath);
            }
            if (serviceTools != null && systemDevice.IsInSynchroMode && serviceTools.Connect())
            {
                try
                {
                    if (serviceTools.LockDevice(LockStates.WriteParameters))
                    {
                        serviceTools.WriteFunction(adcParameter, ADCAction);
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

            writeADCParameterOffline(adcParameter, (UInt16)EnumADCValues.Yes);
        }

        protected void writeADCParameterOffline(IParameter ADCParam, UInt16 defaultValue)
        {
            adcParameter.GetAttribute(VALUE_ATTRIBUTE).ChangeFrom(this, defaultValue);
        }


        /// <summary>
        /// Wait change de status inform HMIS - 
        /// </summary>
        /// <returns></returns>

        private bool WaitTheHMISStateChange()
        {
            // The timer first fires after 1000 ms, then every 250 ms on a thread-pool thread. The
            // caller blocks until CheckHMISStatus signals, or returns false after HMIS_WAIT_TIMEOUT.
            AutoResetEvent autoEvent = new AutoResetEvent(false);

            // Create an object containing the information we want
            // to pass to the TimerTask method if necessary.
            StatusChecker statusChecker = new StatusChecker(
             this.currentDevice, this.systemDevice, this.serviceTools);

            // Create a timer that signals the delegate to invoke
            // CheckStatus after one second, and p eriodically
            // thereafter.
            TimerCallback tcb = statusChecker.CheckHMISStatus;

            Timer stateTimer = new Timer(tcb, autoEvent, 1000, 250);

            // When autoEvent signals, dispose of the timer.
            bool hasChanged = autoEvent.WaitOne(HMIS_WAIT_TIMEOUT);
            // Dispose stops further ticks; a tick already running may still finish and call Set
            // afterwards, when no one is waiting any more. A fresh StatusChecker per call keeps
            // its TryEnter lock private to this wait.
            stateTimer.Dispose();

            return hasChanged;

           
        }

         
        /// <summary>
        /// The checker sets the event when the attribute reads waitingValue or on its 40th tick.
        /// Ticks come at 1000, 1250, 1500 ms and so on, so the 40th falls at 1000 + 39 × 250 =
        /// 10750 ms, which bounds this wait.
        /// </summary>
        private bool WaitTheStateChange(bool waitingValue, string attributePath)
        {
            AutoResetEvent autoEvent = new AutoResetEvent(false);

            // Create an object containing the information we want
            // to pass to the TimerTask method if necessary.
            StatusChecker statusChecker = new StatusChecker(waitingValue, 40, attributePath, this.rootDevice);

            // Create a timer that signals the delegate to invoke
            // CheckStatus after one second, and periodically
            // thereafter.
            TimerCallback tcb = statusChecker.CheckStatus;

            Timer stateTimer = new Timer(tcb, autoEvent, 1000, 250);

            // When autoEvent signals, dispose of the timer.
            autoEvent.WaitOne();
            stateTimer.Dispose();

            return true;


        }

        /// <summary>
        /// Reads a boolean from rootDevice's extra-data manager; an empty or null path returns
        /// false without any lookup.
        /// </summary>
        public bool GetCommandState(string attributePath)
        {
            bool cmdState = false;

            if (!string.IsNullOrEmpty(attributePath))
            {

                // Attribut in Environnement variables Configuration
                IAttribute att = rootDevice.extraDataParametersManager.GetAttribute(attributePath);

                cmdState = att.AsBoolean();
            }
            return cmdState;
        }

        /// <summary>
        /// The attribute is looked up once and cached in the field; the as-cast leaves it null when
        /// the element is not an IAttribute.
        /// </summary>
        private void SetIsCommandDisconnectDueToFirmwareInconsistencyAttribute(bool isDueToFirmwareInconsistency)
        {
            if (isDisconnectDueToFirmwareInconsistencyAtt == null)
            {
                isDisconnectDueToFirmwareInconsistencyAtt = this.rootDevice.ExtraDataParametersManager.GetElement(ATTRIBUTE_COMMAND_INACTIVE_FIRMWARE_INCOMPATIBLE) as IAttribute;
            }
            isDisconnectDueToFirmwareInconsistencyAtt.ChangeFrom(this, isDueToFirmwareInconsistency);
        }

        /// <summary>
        /// Returns what ChangeFrom reports, or false for an empty or null path.
        /// </summary>
        private bool SetCommandState(string attributePath, bool value)
        {
            bool cmdState = false;

            if (!string.IsNullOrEmpty(attributePath))
            {
                // Attribut in Environnement variables Configuration
                IAttribute att = rootDevice.extraDataParametersManager.GetAttribute(attributePath);

                cmdState = att.ChangeFrom(this, value);                

            }
            return cmdState;
        }

         

        #endregion

        
        #region Manage ADC and HMIS
        /// <summary>
        /// Has two jobs, chosen by constructor. The first constructor sets a path, a target value
        /// and a tick limit for CheckStatus; the second sets the device services used by
        /// CheckHMISStatus. Each leaves the other's fields at their defaults, so CheckStatus does
        /// nothing when path is null.
        /// </summary>
        private class StatusChecker
        {
            private enum EnumHMIS   // enum to eval if user is forced to reconnect from other location
            {
                CurrentDCInjection = 1,     // HMIS is in DCInjecion state  (hMode = 1)
                Decceleration = 6,          // HMIS is in EC state          (hMode = 6)
            }

            private bool valueWaiting;
            /// <summary>
            /// Counts CheckStatus ticks; reset to 0 when the event is set.
            /// </summary>
            private int invokeCount;
            private int maxCount;
            private string path;

            private DeviceBrick device;
            private SystemDeviceBrick systemDevice;
            private IParameter ADCParam;
            private IAttribute ADCParamAtt;

            ServiceTools serviceTools;


            public StatusChecker(bool valueWaiting, int count, string attributePath, DeviceBrick device)
            {
                invokeCount = 0;
                maxCount = count;
                path = attributePath;
                this.device = device;
                this.valueWaiting = valueWaiting;
            }

            public StatusChecker(DeviceBrick device, SystemDeviceBrick systemDevice, ServiceTools serviceTools)
            {
                this.device = device;
                this.systemDevice = systemDevice;
                this.serviceTools = serviceTools;
                ADCParam = (IParameter)device.parametersManager.GetElement(_ADCParamPath);
                ADCParamAtt = device.parametersManager.GetAttribute(_ADCAttributePath);
            }

            /// <summary>
            /// Called on a thread-pool thread for each timer tick. For example, when waiting for
            /// false on IsConnected, tick 1 reads true (count 1), tick 2 reads true (count 2) and
            /// tick 3 reads false, so the event is set and the count is reset.
            /// </summary>
            public void CheckStatus(Object stateInfo)
            {
                AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;
                if (!string.IsNullOrEmpty(path))
                {
                    // Attribut in Environnement variables Configuration
                    IAttribute att = device.extraDataParametersManager.GetAttribute(path);

                    bool cmdState = att.AsBoolean();

                    invokeCount++;
                    if (cmdState == valueWaiting || invokeCount >= maxCount)
                    {
                        invokeCount = 0;
                        autoEvent.Set();
                    }
                }

            }

            public int ConvertToInt(byte[] inTwoBytePassword)
            {
                int x = inTwoBytePassword[0];
                int y = inTwoBytePassword[1];

                x <<= 8;

                return x + y;
            }
          
            /// <summary>
            /// Any HMIS value other than 1 or 6 ends the wait, including the 0 that GetHMISValue
            /// returns when the lock or the read fails. A read of 6 updates the local attribute to
            /// "DEC" and keeps waiting; a read of 4 sets the event.
            /// </summary>
            public void CheckHMISStatus(Object stateInfo)
            {
               

                AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;
                
                // A tick that comes while the previous one still reads is skipped, so that only one
                // of them locks and reads through serviceTools at a time.
                if (!Monitor.TryEnter(this))
                {
                    return;
                }
                UInt32 hmisValue;
                try
                {
                    hmisValue = this.GetHMISValue();
                }
                finally
                {
                    Monitor.Exit(this);
                }

                if (hmisValue != (UInt32)EnumHMIS.Decceleration && hmisValue != (UInt32)EnumHMIS.CurrentDCInjection)
                {
                    autoEvent.Set();
                }
                
            }

            /// <summary>
            /// Update HMIS attribute for launch compatibilty monitoring
            /// </summary>
            private UInt32 GetHMISValue()
            {   
                // Reads HMIS from the drive under a read lock, released in finally, and mirrors
                // DCB or DEC into the local HMIS Value attribute from the timer thread; other
                // values leave the attribute unchanged. Returns 0 when the lock fails or the read
                // gives null.
                UInt16 paramValue = 0;
                IParameter hmisParam = (IParameter)this.device.parametersManager.GetElement(_HMISParamPath);
                IAttribute hmisAtt = hmisParam.GetAttribute(VALUE_ATTRIBUTE);
                try
                {
                    if (hmisParam != null && serviceTools.LockDevice(LockStates.Read))     
                    {
                        object value = serviceTools.ReadFunction(hmisParam);

                        if (value != null)
                        {
                            paramValue = UInt16.Parse(value.ToString());
                        }
                    }
                }
                finally
                {
                    serviceTools.UnlockDevice();
                }


                switch (paramValue)
                {
                    case (UInt16)EnumHMIS.CurrentDCInjection:
                        hmisAtt.ChangeFromString(this, "DCB");
                        break;
                    case (UInt16)EnumHMIS.Decceleration:
                        hmisAtt.ChangeFromString(this, "DEC");
                        break;
                }
                
                return paramValue;
            }
            
        }
        #endregion        
    }
}
