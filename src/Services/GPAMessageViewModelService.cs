using ValleVia.Enums;

namespace ValleVia.Services
{
    /// <summary>
    /// The message that view models and services send each other through the messenger: what
    /// happened, and the object it concerns.
    /// </summary>
    public class GPAMessageViewModelService
    {
        public GPAMessageViewModelService(GPAMVVMEnum.MessageType messageType, object payload)
        {
            MessageType = messageType;
            Payload = payload;
        }

        public GPAMVVMEnum.MessageType MessageType { get; }

        public object Payload { get; }
    }
}
