/*
 * Holds a printer's host name or IP address and TCP port, using port 9102 when none is given; only
 * the constructor sets either value. Equality compares the host strings exactly, including case,
 * and the ports.
 */
namespace PE.MonitoringEngine
{
    /// <summary>
    /// Represents the settings required to open TCP socket connections to a printer.
    /// </summary>
    public class TcpConnectionContext : ConnectionContext
    {
        public string HostNameOrIpAddress { get; private set; }

        public int Port { get; private set; }

        public TcpConnectionContext(string hostNameOrIpAddress, int port = 9102)
        {
            this.HostNameOrIpAddress = hostNameOrIpAddress;
            this.Port = port;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TcpConnectionContext))
            {
                return false;
            }

            TcpConnectionContext tcpConn = (TcpConnectionContext)obj;
            if (this.HostNameOrIpAddress == tcpConn.HostNameOrIpAddress &&
                this.Port == tcpConn.Port)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            int result = 17;
            // Hashing needs a non-null host. Example: the same host with ports 9100 and 9102 gives
            // hashes two apart, because an int's hash is its own value and is added last.
            result = result * 23 + this.HostNameOrIpAddress.GetHashCode();
            result = result * 23 + this.Port.GetHashCode();

            return result;
        }
    }
}
