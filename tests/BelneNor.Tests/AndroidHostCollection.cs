using Xunit;

namespace BelneNor.Tests;

/// <summary>
/// Tests that touch the Android host's shared state (its devices, network services, main looper) and the
/// program's one DI container run one at a time, apart from the other collections.
/// </summary>
[CollectionDefinition("Android host", DisableParallelization = true)]
public class AndroidHostCollection
{
}
