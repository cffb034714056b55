/*
 * Serializes the dictionary to JSON with Newtonsoft and reads it back, expecting the same pairs in
 * the same order. It also checks that removing a whole pair removes it only when both the key and
 * the value match, and that this raises a single Remove notification.
 */
using System.Collections.Specialized;
using BelneNor.Helpers;
using Newtonsoft.Json;
using Xunit;

namespace BelneNor.Tests.App;

public class ObservableDictionaryTests
{
    [Fact]
    public void JsonRoundTrip_KeepsEveryPair()
    {
        var map = new ObservableDictionary<string, string> { { "Arial", "Roboto" }, { "Courier", "Droid Sans Mono" } };

        var read = JsonConvert.DeserializeObject<ObservableDictionary<string, string>>(JsonConvert.SerializeObject(map));

        Assert.Equal(map.ToList(), read.ToList());
    }

    [Fact]
    public void RemovePair_RemovesOnlyAMatchingPair()
    {
        var objects = new ObservableDictionary<string, string> { { "a", "1" }, { "b", "2" } };
        var changes = new List<NotifyCollectionChangedAction>();
        objects.CollectionChanged += (_, e) => changes.Add(e.Action);

        // The default pair has a null key and must match nothing. The pair with an existing key
        // but another value must not match either, and neither miss may add a change.
        Assert.False(objects.Remove(default(KeyValuePair<string, string>)));
        Assert.False(objects.Remove(new KeyValuePair<string, string>("a", "2")));
        Assert.True(objects.Remove(objects.First()));

        Assert.Equal(new[] { "b" }, objects.Keys);
        Assert.Equal(new[] { NotifyCollectionChangedAction.Remove }, changes);
    }
}
