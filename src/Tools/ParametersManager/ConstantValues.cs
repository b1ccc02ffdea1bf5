using ParametersManager.Valorizations;

namespace ATV71Dtm.Drive.DeviceServices.Common.Tools.ParametersManager
{
    /// <summary>
    /// Paths to the ATV71 drive parameter model, used to locate its RAM configuration.
    /// </summary>
    public class ConstantValues
    {
        /// <summary>
        /// ATV71 parameters manager architecture brick id.
        /// </summary>
        public const string _DriveParametersParametersManagerId = @"ATV71#DEV#Drive#DeviceModule.CD.ParameterModel";
        /// <summary>
        /// ID of the drive parameters model inside de parameters manager.
        /// </summary>
        public const string _DriveParametersModelId = @"DeviceParameters";
        /// <summary>
        /// ID of the drive parameters ram configuration inside de parameters model.
        /// </summary>
        public const string _DriveParametersRamConfigurationId = @"RAM";
        /// <summary>
        /// Full path of the RAM configuration of the ATV71 parameters.
        /// </summary>
        public readonly static string _DriveParametersRamFullPath = ElementPath._CreatePathFromNodes(
            _DriveParametersParametersManagerId
            , ElementPath._CreateNode("MDL", _DriveParametersModelId)
            , ElementPath._CreateNode("CFG", _DriveParametersRamConfigurationId));
    }
}
