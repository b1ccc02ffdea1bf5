using System.Collections.Generic;
using ArchitectureLayer.Architecture;

namespace ATV71Dtm.Drive.DeviceServices.Common.Connect
{
    /// <summary>
    /// State of the synchronized mode with the drive: whether it is managed, and whether a stop of
    /// it is requested.
    /// </summary>
    public class SynchronizedModeManager
    {
        /// <summary>
        /// Returns the manager registered in the kernel, or null when there is none.
        /// </summary>
        public static SynchronizedModeManager _GetSynchronizedModeManager(IKernel kernel)
        {
            IList<SynchronizedModeManager> managers = kernel.ElementsProvider.GetElements<SynchronizedModeManager>();
            return managers.Count > 0 ? managers[0] : null;
        }

        public bool IsManaging { get; set; }

        public bool IsStopSynchronizedModeRequested { get; set; }
    }
}
