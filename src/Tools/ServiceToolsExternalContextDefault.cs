/*
 * Answers, for ServiceTools, whether data transfer with the drive has to stop, taking the answer
 * from the kernel's SynchronizedModeManager. The kernel is checked for null in the constructor and
 * kept. The manager is looked up lazily on first use and then cached.
 */
using ArchitectureLayer.Architecture;
using System;
using ATV71Dtm.Drive.DeviceServices.Common.Connect;

namespace ATV71Dtm.Drive.DeviceServices.Common.Tools
{
    public class ServiceToolsExternalContextDefault : ServiceTools.IExternalContext
    {
        #region Private fields
        private const string _FunctionNameServiceToolsExternalContextDefault = "ServiceToolsExternalContextDefault";
        private const string _ParameterNameKernel = "kernel";
        private const string _ErrorMsgParameterCanNotBeNull = "{0}-{1} : parameter \"{2}\" can not be null.";

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="kernel"></param>
        public ServiceToolsExternalContextDefault(IKernel kernel)
        {
            // A null kernel throws ArgumentNullException whose message names this type, the
            // constructor and the "kernel" parameter, such as "<full type
            // name>-ServiceToolsExternalContextDefault : parameter "kernel" can not be null."
            if (kernel == null)
            {
                throw new ArgumentNullException(_ParameterNameKernel, string.Format(_ErrorMsgParameterCanNotBeNull,
                    GetType().FullName, _FunctionNameServiceToolsExternalContextDefault, _ParameterNameKernel));
            }
            this.kernel = kernel;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets SynchronizedModeManager
        /// </summary>
        protected SynchronizedModeManager SynchronizedModeManager
        {
            get
            {
                // When the lookup returns null, nothing is cached, and the lookup is repeated on
                // the next access.
                if (synchronizedModeManager == null)
                {
                    synchronizedModeManager = SynchronizedModeManager._GetSynchronizedModeManager(Kernel);
                }
                return synchronizedModeManager;
            }
        }


        /// <summary>
        /// Gets the kernel architcture element
        /// </summary>
        protected IKernel Kernel
        {
            get
            {
                return kernel;
            }
        }        
        #endregion

        /// <summary>
        /// is true if there is a process that needs to access the drive throuht commuication
        /// </summary>
        public bool HasToStopDataTransfer
        {
            get
            {
                bool hasToStopDataTransfer = false;
                // False when there is no manager or it is not managing; only while it manages does
                // its stop-request flag pass through.
                if ((SynchronizedModeManager != null) && SynchronizedModeManager.IsManaging)
                {
                    hasToStopDataTransfer = SynchronizedModeManager.IsStopSynchronizedModeRequested;
                }


                return hasToStopDataTransfer;
                
            }
        }

        #region Data
        private SynchronizedModeManager synchronizedModeManager = null;

        private readonly IKernel kernel;
        #endregion
    }
}
