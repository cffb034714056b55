namespace CymeNia.Logging;

/// <summary>
/// The one log of the program. Until the app configures its own logger, messages go to the console.
/// </summary>
public static class ProxyLogger
{
    private static ILogger _instance = new ConsoleLogger();

    /// <summary>
    /// The logger that all parts write to.
    /// </summary>
    public static ILogger Instance => _instance;

    /// <summary>
    /// Sends every later message to <paramref name="logger"/>.
    /// </summary>
    public static void Configure(ILogger logger)
    {
        _instance = logger ?? throw new ArgumentNullException(nameof(logger));
    }
}
