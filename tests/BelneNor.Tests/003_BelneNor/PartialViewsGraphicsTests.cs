using System.Globalization;
using System.Text;
using GraphicManager;
using Xunit;

namespace BelneNor.Tests.App;

/// <summary>
/// The graphics metadata the symbol picker (NewSvgView) and its search (SvgSearchViewModel) read.
/// </summary>
public class PartialViewsGraphicsTests
{
    const string Metadata = """
        <GraphicFileBase>
          <GraphicTypes>
            <GraphicType GraphicTypeName="Monochrome">
              <Categories>
                <Category CategoryId="11111111-1111-1111-1111-111111111111" CategoryName="Arrows">
                  <SubCategories>
                    <SubCategory SubCategoryId="aaaaaaaa-aaaa-aaaa-aaaa-aaaaaaaaaaaa" SubCategoryName="Straight">
                      <Files>
                        <File FileName="arrow_up.svg"><SearchWords><Word>north</Word></SearchWords></File>
                        <File FileName="arrow_down.svg" />
                      </Files>
                    </SubCategory>
                  </SubCategories>
                </Category>
                <Category CategoryId="22222222-2222-2222-2222-222222222222" CategoryName="Hazards" />
              </Categories>
            </GraphicType>
            <GraphicType GraphicTypeName="Color">
              <Categories>
                <Category CategoryId="33333333-3333-3333-3333-333333333333" CategoryName="Signs">
                  <SubCategories>
                    <SubCategory SubCategoryId="bbbbbbbb-bbbb-bbbb-bbbb-bbbbbbbbbbbb" SubCategoryName="Exit">
                      <Files><File FileName="exit_arrow.svg" /></Files>
                    </SubCategory>
                  </SubCategories>
                </Category>
              </Categories>
            </GraphicType>
          </GraphicTypes>
          <CategoriesLocalizations>
            <CategoryNameLocalization CategoryId="11111111-1111-1111-1111-111111111111" CultureCode="de" CategoryName="Pfeile" />
          </CategoriesLocalizations>
        </GraphicFileBase>
        """;

    static ManageGraphics Load(string culture)
    {
        var graphics = new ManageGraphics(CultureInfo.CreateSpecificCulture(culture));
        graphics.LoadMetadata(new MemoryStream(Encoding.UTF8.GetBytes(Metadata)));
        return graphics;
    }

    [Fact]
    public void Categories_AreNamedInTheCulture_WhereTheMetadataHasTheName()
    {
        var categories = Load("de-DE").GetCategories("Monochrome");

        Assert.Equal(["Pfeile", "Hazards"], categories.Values);
        Assert.Equal(["Signs"], Load("de-DE").GetCategories("Color").Values);
    }

    [Fact]
    public void ACategorysSubCategories_HoldItsFiles()
    {
        var graphics = Load("en-US");
        var arrows = Guid.Parse("11111111-1111-1111-1111-111111111111");

        var subCategory = Assert.Single(graphics.GetSubCategories("Monochrome", arrows));

        Assert.Equal("Straight", subCategory.Value);
        Assert.Equal(["arrow_up.svg", "arrow_down.svg"], graphics.GetFiles("Monochrome", arrows, subCategory.Key));
        Assert.Empty(graphics.GetSubCategories("Color", arrows));
    }

    [Theory]
    [InlineData("ARROW", false, new[] { "arrow_up.svg", "arrow_down.svg", "exit_arrow.svg" })]
    [InlineData("arrow", true, new[] { "arrow_up.svg", "arrow_down.svg" })]
    [InlineData("North", true, new[] { "arrow_up.svg" })]
    [InlineData(" ", false, new string[0])]
    public void Search_FindsFilesByNameOrWord_LeavingColourOutWhenAsked(string text, bool excludeColor, string[] found)
    {
        var search = new BelneNor.ViewModels.SvgSearchViewModel(Load("en-US"), showColorGraphics: !excludeColor);
        using var completed = new ManualResetEventSlim();
        search.SearchCompleted += (_, _) => completed.Set();

        search.SearchTextChangedCommand.Execute(new Microsoft.Maui.Controls.TextChangedEventArgs("", text));

        Assert.True(completed.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal(found, search.SvgResults);
    }
}
