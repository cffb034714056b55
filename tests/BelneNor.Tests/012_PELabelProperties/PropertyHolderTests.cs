using System.Drawing;
using BelneNor.Tests.Udf;
using CymeNia.Common;
using CymeNia.UDF;
using PE.LabelProperties.PropertyHolders;
using Xunit;

namespace BelneNor.Tests.LabelProperties;

[Collection(nameof(DI))]
public class PropertyHolderTests
{
    public PropertyHolderTests()
    {
        UdfTestServices.Register();
    }

    [Fact]
    public void EntityHolder_ReadsWhatTheEntitiesShare_AndWritesChangesThrough()
    {
        var a = new RectangleEntity { Width = 1, Height = 1, ForeColor = Color.Red, Position = new PointF(0, 0) };
        var b = new RectangleEntity { Width = 2, Height = 1, ForeColor = Color.Red, Position = new PointF(1, 1) };
        var holder = new EntityPropertyHolder();

        holder.LoadFromEntities(new EntityBase[] { a, b });

        Assert.Equal(Color.Red, holder.ForeColor);
        Assert.Equal(1.0, holder.Height);
        Assert.Null(holder.Width);
        Assert.Null(holder.Position);
        Assert.False(holder.IsChanged());

        holder.ForeColor = Color.Blue;
        holder.Height = 0.5;
        holder.CanCut = true;
        Assert.True(holder.IsChanged());
        holder.ApplyChangesToEntities();

        foreach (RectangleEntity entity in new[] { a, b })
        {
            Assert.Equal(Color.Blue, entity.ForeColor);
            Assert.Equal(0.5, entity.Height);
            Assert.True(entity.CanCut);
        }
        // What the entities did not share stays as each had it.
        Assert.Equal(new[] { 1.0, 2.0 }, new[] { a.Width, b.Width });
        Assert.Equal(new PointF(1, 1), b.Position);
    }

    [Fact]
    public void EntityHolder_UnchangedHolderWritesNothing()
    {
        var a = new RectangleEntity { ForeColor = Color.Red };
        var holder = new EntityPropertyHolder();
        holder.LoadFromEntities(new EntityBase[] { a });

        a.ForeColor = Color.Green;
        holder.ApplyChangesToEntities();

        Assert.Equal(Color.Green, a.ForeColor);
    }

    [Theory]
    [InlineData(SizingType.AllowSizing, 1.5)]
    [InlineData(SizingType.AllowStretching, 1.0)]
    public void EntityHolder_ImageKeepsItsAspectUnlessItStretches(SizingType sizing, double expectedHeight)
    {
        var image = new ImageEntity { SizeType = sizing };
        image.Width = 2;
        image.Height = 1;
        var holder = new EntityPropertyHolder();
        holder.LoadFromEntities(new EntityBase[] { image });

        holder.Width = 3;
        holder.ApplyChangesToEntities();

        Assert.Equal(3.0, image.Width);
        Assert.Equal(expectedHeight, image.Height, 6);
        Assert.Equal(expectedHeight, holder.Height.Value, 6);
    }

    [Fact]
    public void RectangleHolder_MixedFillReadsAsUnknown_AndAFillIsWrittenToAll()
    {
        var filled = new RectangleEntity { IsFilled = true };
        var empty = new RectangleEntity { IsFilled = false };
        var group = new GroupEntity();
        group.AddEntity(empty);
        var holder = new RectanglePropertyHolder();

        holder.LoadFromEntities(new EntityBase[] { filled, group });
        Assert.Null(holder.Filled);

        holder.Filled = true;
        holder.ApplyChangesToEntities();

        Assert.True(empty.IsFilled);
        Assert.True(filled.IsFilled);
    }
}
