/*
 * Tests copying an entity onto other labels of a design, deleting those copies, and choosing label
 * numbers for an every-X layout. A shared helper builds a design whose first label holds one
 * rectangle as the copy source.
 */
using System.Drawing;
using CymeNia.BuildUDF;
using CymeNia.UDF;
using Xunit;
using Build = CymeNia.BuildUDF.BuildUDF;

namespace BelneNor.Tests.BuildUdf;

public class ObjectCopiesTests
{
    /// <summary>
    /// Creates label contents numbered 0 to labels - 1 on a 2 by 1 region and puts the rectangle on
    /// label 0.
    /// </summary>
    private static (Design, Region, RectangleEntity) NewDesignWithRectangle(int labels)
    {
        Region region = Build.CreateNewRegion();
        Build.SetupDefaultRegion(2, 1, region);
        Design design = Build.CreateNewDesign(region);
        for (int i = 0; i < labels; i++)
            region.LabelContents.CreateLabelContent(i);
        RectangleEntity rectangle = MakeCoreEntities.CreateRectangle(region, new RectangleF(0, 0, 1, 0.5f));
        region.AddLabelEntity(rectangle, 0);
        return (design, region, rectangle);
    }

    [Fact]
    public void CopiesGoOnceOnEachTargetLabelAndShareTheSourceSet()
    {
        var (design, region, rectangle) = NewDesignWithRectangle(3);

        CreatedAndDeletedEntityModel first = design.CopyObject(rectangle, new List<int> { 1, 2 }, ObjectCopyLayoutType.AllLabels, null);
        // Label 1 already holds a copy from the first call, so copying to it again must create
        // nothing.
        CreatedAndDeletedEntityModel again = design.CopyObject(rectangle, new List<int> { 1 }, ObjectCopyLayoutType.AllLabels, null);

        Assert.Equal(new[] { 1, 2 }, first.CreatedEntities.Select(c => c.LabelNumber));
        Assert.Empty(again.CreatedEntities);
        // Two related entities means the copies on labels 1 and 2.
        Assert.Equal(2, design.GetRelatedEntities(rectangle).Count());
        Assert.Single(region.LabelContents.Find(2).LabelEntities.OfType<RectangleEntity>());
        Assert.True(rectangle.GetObjectCopiedLayoutType(out string layout) && layout == "AllLabels");
    }

    [Fact]
    public void DeletingCopiesLeavesTheSourceAsAPlainEntity()
    {
        var (design, region, rectangle) = NewDesignWithRectangle(3);
        design.CopyObject(rectangle, new List<int> { 1, 2 }, ObjectCopyLayoutType.AllLabels, null);

        // Removes both copies and unmarks the source. The second call at the end finds nothing
        // left to delete.
        CreatedAndDeletedEntityModel deleted = design.DeleteRelatedCopiedEntities(new[] { rectangle });

        Assert.Equal(2, deleted.DeletedEntities.Count);
        Assert.Equal(new EntityBase[] { rectangle }, region.LabelEntities.ToArray());
        Assert.False(rectangle.IsEntityObjectCopied());
        Assert.Empty(design.DeleteRelatedCopiedEntities(new[] { rectangle }).DeletedEntities);
    }

    [Theory]
    [InlineData(5, 2, 10, new[] { 3, 1, 7, 9 })]
    [InlineData(0, 3, 7, new[] { 3, 6 })]
    [InlineData(4, 0, 10, new int[0])]
    public void EveryXLabelsAroundTheStart(int start, int step, int total, int[] expected)
    {
        Assert.Equal(expected, ObjectCopiesHelper.GetAffectedLabelNumbersForEveryX(start, step, total));
    }
}
