using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Delivers the scanned text as its Value, exactly as the sender passed it in.
    /// </summary>
    internal sealed class ResultScannedMessage : ValueChangedMessage<string>
    {
        public ResultScannedMessage(string scannedText)
            : base(scannedText)
        {
        }
    }
}
