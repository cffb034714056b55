/*
 * Checks that the data validation module's application data keeps its rules through a binary write
 * and read. This includes rule types no reader knows, and a clone must get a new id. RoundTrip
 * writes the data with UdfBinaryWriter, rewinds the stream, creates an empty instance by module id
 * through the registered factory, and reads into it with UdfBinaryReader.
 */
using CymeNia.UDF;
using CymeNia.UDF.DataValidation;
using Xunit;

namespace BelneNor.Tests.UdfDataValidation;

public class ValidationModuleDataTests
{
    private static ApplicationData RoundTrip(ApplicationData data)
    {
        // Registering the factory before CreateInstance lets DataValidationGuids.ModuleId resolve
        // to the validation module's data type.
        ApplicationData.RegisterApplicationDataFactory(new DataValidationApplicationDataFactory());
        using var stream = new MemoryStream();
        data.Serialize(new UdfBinaryWriter(stream), new UdfSerializationContext());
        // Rewinds so the reader starts at the first written byte; without it the read would begin
        // at the end of the stream.
        stream.Position = 0;
        ApplicationData read = ApplicationData.CreateInstance(DataValidationGuids.ModuleId);
        read.Deserialize(new UdfBinaryReader(stream), new UdfSerializationContext());
        return read;
    }

    [Fact]
    public void RulesSurviveTheDesignsApplicationData()
    {
        var text = new RectangleEntity();
        var data = new ValidationModuleData();
        data.Validations.Add(new MaximumNumberOfCharactersValidationProperties(text, 8));
        data.Validations.Add(new MinimumNumberOfCharactersValidationProperties(text, 2));
        data.Validations.Add(new ValidInputCharactersValidationProperties(text, ValidInputCharactersEnum.Numeric));
        data.Validations.Add(new ValueMaskValidationProperties(text, "##-@@"));

        var read = Assert.IsType<ValidationModuleData>(RoundTrip(data));

        // The order, ids, entity ids and type ids must all match, so the index-based casts below
        // reach the same rule types that were written.
        Assert.Equal(data.Validations.Select(v => (v.Id, v.EntityId, v.TypeId)), read.Validations.Select(v => (v.Id, v.EntityId, v.TypeId)));
        Assert.Equal(8, ((MaximumNumberOfCharactersValidationProperties)read.Validations[0]).MaximumNumberOfCharacters);
        Assert.Equal(2, ((MinimumNumberOfCharactersValidationProperties)read.Validations[1]).MinimumNumberOfCharacters);
        Assert.Equal(ValidInputCharactersEnum.Numeric, ((ValidInputCharactersValidationProperties)read.Validations[2]).ValidInputCharacterType);
        Assert.Equal("##-@@", ((ValueMaskValidationProperties)read.Validations[3]).InputMask);
    }

    [Fact]
    public void UnknownRuleTypesKeepTheirBytesAndType()
    {
        // A new random GUID is a type id no reader recognises, so the rule comes back as
        // UnsupportedDataValidation.
        var typeId = Guid.NewGuid();
        var data = new ValidationModuleData();
        var rule = new UnsupportedDataValidation(typeId) { Name = "future" };
        data.Validations.Add(rule);

        var once = (ValidationModuleData)RoundTrip(data);
        // Writing the read result a second time checks that the kept bytes are written out again,
        // not only read in.
        var twice = (ValidationModuleData)RoundTrip(once);

        var kept = Assert.IsType<UnsupportedDataValidation>(twice.Validations.Single());
        Assert.Equal((typeId, rule.Id, "future"), (kept.TypeId, kept.Id, kept.Name));
    }

    [Fact]
    public void ACloneIsANewRuleForTheSameEntity()
    {
        var rule = new ValueMaskValidationProperties(new RectangleEntity(), "#");

        var clone = (ValueMaskValidationProperties)rule.Clone();

        Assert.NotEqual(rule.Id, clone.Id);
        Assert.Equal((rule.EntityId, rule.InputMask), (clone.EntityId, clone.InputMask));
    }
}
