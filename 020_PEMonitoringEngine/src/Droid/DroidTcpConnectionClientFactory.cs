/*
 * Creates DroidTcpConnectionClient instances; CanCreateClient accepts only TcpConnectionContext,
 * the type the client's constructor casts to, so checking it first avoids an InvalidCastException.
 */
namespace PE.MonitoringEngine.Droid
{
    /// <summary>
    /// Droid implementation of IConnectionClientFactory
    /// </summary>
    public class DroidTcpConnectionClientFactory : IConnectionClientFactory
    {
        public bool CanCreateClient(ConnectionContext connectionContext)
        {
            return connectionContext is TcpConnectionContext;
        }

        public ConnectionClient CreateConnectionClient(ConnectionContext connectionContext, bool isPiclEnabled)
        {
            return new DroidTcpConnectionClient(connectionContext, isPiclEnabled);
        }
    }
}
