namespace PE.MonitoringEngine
{
	/// <summary>
	/// An abstract factory, used to create ConnectionClient instances.
	/// </summary>
	public interface IConnectionClientFactory
	{
        /// <summary>
        /// Indicates whether the factory can produce a ConnectionClient from a given ConnectionContext
        /// </summary>
        /// <param name="connectionContext"></param>
        /// <returns>true if a ConnectionClient instance can be created with the given ConnectionContext.</returns>
        bool CanCreateClient(ConnectionContext connectionContext);

		/// <summary>
		/// Creates a ConnectionClient for the given ConnectionContext
		/// </summary>
		/// <param name="connectionContext">ConnectionContext to use when constructing the ConnectionClient</param>
		/// <param name="isPiclEnabled">Indicates whether PICL header should be applied to outgoing packets</param>
		/// <returns>The newly constructed ConnectionClient</returns>
		ConnectionClient CreateConnectionClient(ConnectionContext connectionContext, bool isPiclEnabled);
	}
}
