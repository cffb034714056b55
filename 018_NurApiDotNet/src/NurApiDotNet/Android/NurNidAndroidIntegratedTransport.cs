/*
 * Reaches the integrated reader over a local TCP socket. The only accepted URI host,
 * integrated_reader, maps to port 6734 on the loopback address, and any other host throws.
 */
using System;

namespace NurApiDotNet.Android
{
    public class NurNidAndroidIntegratedTransport : NurSocketTransport
    {
        public const string TransportType = "int";

        public NurNidAndroidIntegratedTransport() : base()
        {
            Flags = NurTransportFlags.None;
        }

        public override void Connect(Uri uri)
        {
            if (uri.Host.Equals("integrated_reader"))
            {
                base.Connect(new Uri("tcp://127.0.0.1:6734"));
                return;
            }

            throw new ArgumentException("Invalid Uri");
        }
    }
}
