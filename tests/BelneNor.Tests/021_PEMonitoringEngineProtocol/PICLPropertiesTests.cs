using PE.MonitoringEngine.Protocol.PICL;
using PiclConstants = PE.MonitoringEngine.Protocol.PICL.Constants;
using Xunit;

namespace BelneNor.Tests.MonitoringEngineProtocol;

public class PICLPropertiesTests
{
    [Fact]
    public void SerializeThenDeserialize_KeepsEveryPropertyAddress()
    {
        var properties = new PICLProperties(new[]
        {
            PiclConstants.PICLProperties.RibbonColor,
            PiclConstants.PICLProperties.AllJobsGroup,
            PiclConstants.PICLProperties.SubstrateArea2Rotation,
        });

        var read = PICLProperties.Deserialize(properties.Serialize());

        Assert.Equal(3, read.PropertyArray.Length);
        for (var i = 0; i < 3; i++)
        {
            var expected = properties.PropertyArray[i];
            var actual = read.PropertyArray[i];
            Assert.Equal(expected.PropertyName, actual.PropertyName);
            Assert.Equal(expected.ComponentIdentifier, actual.ComponentIdentifier);
            Assert.Equal(expected.GroupAndPropertyIdentifier, actual.GroupAndPropertyIdentifier);
            Assert.Equal(expected.IsBidiProperty, actual.IsBidiProperty);
        }
        Assert.Null(read.PropertyArray[1].PropertyId);
    }
}
