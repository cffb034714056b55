using SimpleInjector;

namespace CymeNia.Common;

/// <summary>
/// The program's one dependency-injection container. The app hands in a new container at start-up
/// (and again whenever it rebuilds its registrations); every part resolves its services from it.
/// </summary>
public static class DI
{
    /// <summary>
    /// The container that services are registered in and resolved from.
    /// </summary>
    public static Container Container { get; private set; }

    /// <summary>
    /// Replaces the container; registrations made in the earlier one are gone.
    /// </summary>
    public static void Init(Container container)
    {
        Container = container;
    }
}
