/*
 * Checks that AddRange appends items in order while raising one Reset notification instead of one
 * Add per item.
 */
using System.Collections.Specialized;
using CymeNia.Common;
using Xunit;

namespace BelneNor.Tests.Lib;

public class ObservableCollectionExTests
{
    [Fact]
    public void AddRange_AddsAllItemsWithOneReset()
    {
        var collection = new ObservableCollectionEx<string> { "a" };
        var changes = new List<NotifyCollectionChangedAction>();
        // Subscribing after the initializer keeps the seeding "a" out of the recorded actions.
        collection.CollectionChanged += (_, e) => changes.Add(e.Action);

        collection.AddRange(new[] { "b", "c" });

        Assert.Equal(new[] { "a", "b", "c" }, collection);
        Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, changes);
    }
}
