// Stand-in for NurApi's core: the app lacks a permission the transport needs (for example to a USB device).
namespace NurApiDotNet.Exceptions
{
    public class NurApiPermissionException : NurApiException
    {
        public NurApiPermissionException(string message) : base(message)
        {
        }
    }
}
