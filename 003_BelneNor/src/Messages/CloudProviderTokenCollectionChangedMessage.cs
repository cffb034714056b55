/*
 * Holds no fields; only its arrival tells listeners the collection changed.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    internal sealed class CloudProviderTokenCollectionChangedMessage
    {
    }
}
