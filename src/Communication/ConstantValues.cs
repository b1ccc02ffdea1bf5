/*
 * Constant identifier strings, attribute names and zero-valued list index and count values, kept
 * in one class for reuse.
 */
namespace ATV71Dtm.Drive.DeviceServices.Common.Communication
{
    public  class ConstantValues
    {
        public const string _GlobalCommunicationDataId = "GlobalCommunicationData";
        public const int _ListFirstIndex = 0;
        public const int _ListEmptyCount = 0;
        public const string _ValueAttributeName = "Value";
        public const string _IsEditingAttributeName = "editing";
    }
}
