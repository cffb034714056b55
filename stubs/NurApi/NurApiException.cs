// Stand-in for NurApi's core: an error reported by NurApi or a transport.
namespace NurApiDotNet
{
    public class NurApiException : Exception
    {
        public NurApiException(string message) : base(message)
        {
        }

        public NurApiException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
