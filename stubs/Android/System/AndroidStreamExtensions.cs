// Stand-in for Mono.Android's IsDataAvailable() on the streams that Java input streams come as.
using System.Net.Sockets;

namespace System.IO
{
    public static class AndroidStreamExtensions
    {
        public static bool IsDataAvailable(this Stream stream)
        {
            if (stream is NetworkStream network)
                return network.DataAvailable;
            return stream.CanSeek && stream.Position < stream.Length;
        }
    }
}
