/*
 * Checks that DI.Init replaces the whole container, so singletons registered on the earlier one
 * stop resolving.
 */
using CymeNia.Common;
using SimpleInjector;
using Xunit;

namespace BelneNor.Tests.Lib;

[Collection(nameof(DI))]
public class DITests
{
    private interface IService
    {
    }

    private class Service : IService
    {
    }

    [Fact]
    public void Init_NewContainerReplacesEarlierRegistrations()
    {
        DI.Init(new Container());
        DI.Container.RegisterSingleton<IService, Service>();
        var first = DI.Container.GetInstance<IService>();
        Assert.Same(first, DI.Container.GetInstance<IService>());

        DI.Init(new Container());

        // The new container has no IService registration, so Simple Injector throws instead of
        // returning the old singleton.
        Assert.Throws<ActivationException>(() => DI.Container.GetInstance<IService>());
    }
}
