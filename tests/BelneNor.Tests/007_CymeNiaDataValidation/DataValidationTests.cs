/*
 * Exercises the data-validation rules against single entities and against rules stored with a
 * design. Each rule test builds a properties object naming its entity and lets Check turn it into
 * a validator through the factory. It then compares the pass flag plus the comma-joined error
 * names with the expected pair, so an empty string means no errors were reported. Other tests
 * cover a rule aimed at a different entity, lookup of design-held rules from an entity, and
 * whether every error kind has a message.
 */
using System.Drawing;
using System.Globalization;
using CymeNia.DataValidation;
using CymeNia.UDF;
using CymeNia.UDF.DataValidation;
using Xunit;

namespace BelneNor.Tests.DataValidation;

public class DataValidationTests
{
    /// <summary>
    /// Creates the entity with a null region; the rule tests only need its text value.
    /// </summary>
    private static RichTextEntity Text(string value)
    {
        RichTextEntity text = MakeCoreEntities.CreateRichText(null, new PointF(), value);
        return text;
    }

    /// <summary>
    /// Returns the validator's result together with its errors joined by commas. A single failing
    /// rule yields one name such as MaximumCharError, and a passing one yields an empty string.
    /// </summary>
    private static (bool, string) Check(IDataValidationProperties rule, EntityBase entity)
    {
        IDataValidation validation = DataValidationValidateFactory.GetDataValidation(rule, entity);
        bool valid = validation.IsValid(out IList<ValidationErrorType> errors);
        return (valid, string.Join(",", errors));
    }

    [Theory]
    [InlineData("ABCDE", true)]
    [InlineData("ABCDEF", false)]
    public void MaximumNumberOfCharacters(string value, bool valid)
    {
        RichTextEntity text = Text(value);
        var expected = valid ? "" : nameof(ValidationErrorType.MaximumCharError);
        Assert.Equal((valid, expected), Check(new MaximumNumberOfCharactersValidationProperties(text, 5), text));
    }

    [Theory]
    [InlineData("AB", true)]
    [InlineData("A", false)]
    public void MinimumNumberOfCharacters(string value, bool valid)
    {
        var barcode = new BarcodeEntity { Value = value };
        var expected = valid ? "" : nameof(ValidationErrorType.MinimumCharError);
        Assert.Equal((valid, expected), Check(new MinimumNumberOfCharactersValidationProperties(barcode, 2), barcode));
    }

    [Theory]
    [InlineData(ValidInputCharactersEnum.Numeric, "0123", true, null)]
    [InlineData(ValidInputCharactersEnum.Numeric, "12A", false, ValidationErrorType.NumericError)]
    [InlineData(ValidInputCharactersEnum.Alphabetic, "Abc", true, null)]
    [InlineData(ValidInputCharactersEnum.Alphabetic, "Ab1", false, ValidationErrorType.AlphabeticError)]
    [InlineData(ValidInputCharactersEnum.AlphaNumeric, "A1b2", true, null)]
    [InlineData(ValidInputCharactersEnum.AlphaNumeric, "A-1", false, ValidationErrorType.AlphaNumericError)]
    [InlineData(ValidInputCharactersEnum.Any, "A -1!", true, null)]
    public void ValidInputCharacters(ValidInputCharactersEnum kind, string value, bool valid, ValidationErrorType? error)
    {
        RichTextEntity text = Text(value);
        var expected = error?.ToString() ?? "";
        Assert.Equal((valid, expected), Check(new ValidInputCharactersValidationProperties(text, kind), text));
    }

    /// <summary>
    /// In these masks # takes a digit, @ takes a letter, and other mask characters such as - must
    /// appear as they are. An extra trailing character reports a length error rather than a
    /// mismatch. With *!, " ." fails although "." passed in "x.", so * rejects the space. The \#
    /// stands for a literal #.
    /// </summary>
    [Theory]
    [InlineData("##-@@", "12-AB", true, null)]
    [InlineData("##-@@", "1A-AB", false, ValidationErrorType.DoesNotMatchMaskError)]
    [InlineData("##-@@", "12/AB", false, ValidationErrorType.DoesNotMatchMaskError)]
    [InlineData("##-@@", "12-AB7", false, ValidationErrorType.DoesNotMeetMaskLengthError)]
    [InlineData("*!", "x.", true, null)]
    [InlineData("*!", " .", false, ValidationErrorType.DoesNotMatchMaskError)]
    [InlineData(@"#\#", "1#", true, null)]
    [InlineData(@"#\#", "1A", false, ValidationErrorType.DoesNotMatchMaskError)]
    public void ValueMask(string mask, string value, bool valid, ValidationErrorType? error)
    {
        RichTextEntity text = Text(value);
        var expected = error?.ToString() ?? "";
        Assert.Equal((valid, expected), Check(new ValueMaskValidationProperties(text, mask), text));
    }

    [Fact]
    public void ARuleForAnotherEntityNeverPasses()
    {
        // The rule is built for one entity but checked against another. The expected (false, "")
        // shows the check fails without naming any error, even though "abc" is within the limit of
        // 5.
        var rule = new MaximumNumberOfCharactersValidationProperties(Text("x"), 5);

        Assert.Equal((false, ""), Check(rule, Text("abc")));
    }

    [Fact]
    public void RulesStoredWithTheDesignReachTheirEntity()
    {
        var design = new Design();
        Region region = MakeCoreEntities.CreateNewRegion();
        region.OwnerDesign = design;
        design.Regions.Add(region);
        RichTextEntity text = MakeCoreEntities.CreateRichText(region, new PointF(), "TOO LONG");
        region.AddLabelEntity(text, 0);
        RichTextEntity other = MakeCoreEntities.CreateRichText(region, new PointF(), "free");
        region.AddLabelEntity(other, 0);
        var data = new ValidationModuleData();
        // The text "TOO LONG" is eight characters against a limit of 3, so the first rule must
        // fail. The second entity has no rules, so its lookup comes back empty.
        data.Validations.Add(new MaximumNumberOfCharactersValidationProperties(text, 3));
        data.Validations.Add(new ValueMaskValidationProperties(text, "@@@@@@@@"));
        design.AppData.Add(DataValidationGuids.ModuleId, data);

        IDataValidation[] rules = text.GetValidationsForEntity().ToArray();

        // The validators come back in the order their rules were added to the module data, each as
        // the validator type matching its properties type.
        Assert.Equal(new[] { typeof(MaximumNumberOfCharactersValidation), typeof(ValueMaskValidation) }, rules.Select(r => r.GetType()));
        Assert.False(rules[0].IsValid(out _));
        Assert.Empty(other.GetValidationsForEntity());
    }

    [Fact]
    public void EveryErrorHasAMessage()
    {
        foreach (ValidationErrorType error in Enum.GetValues<ValidationErrorType>())
        {
            Assert.False(string.IsNullOrWhiteSpace(LocalizedStringErrorHelper.GetErrorMessageFromError(error, CultureInfo.InvariantCulture)), error.ToString());
        }
    }
}
