/*
 * Checks StringMath arithmetic on values written as strings of symbols from a base sequence. It
 * covers increments with carry, bounded increments that wrap and count their turns, and step
 * counting between two values. It also covers comparison by value and validation of bases, values
 * and single digits.
 */
using CymeNia.UDF.Databinding.SerializedData;
using CymeNia.UDF.Enumerations;
using Xunit;

namespace BelneNor.Tests.Udf;

public class StringMathTests
{
    /// <summary>
    /// The base sequences are fetched once by type and shared by the tests.
    /// </summary>
    private static readonly string Numeric = StringMath.GetBaseSequenceByType(BaseSequenceType.Numeric);
    private static readonly string Alphabetic = StringMath.GetBaseSequenceByType(BaseSequenceType.Alphabetic);
    private static readonly string Hex = StringMath.GetBaseSequenceByType(BaseSequenceType.Hex);

    /// <summary>
    /// The unbounded increment does not keep leading zeros, so 0099 plus 2 is 101. In the
    /// AlphaNumeric base, Z is the last symbol, so Z plus 1 carries to 10.
    /// </summary>
    [Theory]
    [InlineData("9", 1, BaseSequenceType.Numeric, "10")]
    [InlineData("10", -1, BaseSequenceType.Numeric, "9")]
    [InlineData("0099", 2, BaseSequenceType.Numeric, "101")]
    [InlineData("FF", 1, BaseSequenceType.Hex, "100")]
    [InlineData("111", 1, BaseSequenceType.Binary, "1000")]
    // Letters have no zero: Z is followed by AA, like spreadsheet columns.
    [InlineData("Z", 1, BaseSequenceType.Alphabetic, "AA")]
    [InlineData("AZ", 1, BaseSequenceType.Alphabetic, "BA")]
    [InlineData("AA", -1, BaseSequenceType.Alphabetic, "Z")]
    [InlineData("Z", 1, BaseSequenceType.AlphaNumeric, "10")]
    public void Increment_CarriesInTheBase(string value, int increment, BaseSequenceType type, string expected)
    {
        Assert.Equal(expected, StringMath.Increment(value, increment, StringMath.GetBaseSequenceByType(type)));
    }

    /// <summary>
    /// The bounds 1 to 9 hold nine values. Overflow starts at -5 and is replaced, not added to.
    /// Example: 8 + 12 goes 9, wraps to 1, runs to 9, wraps again to 1 and ends on 2, so overflow
    /// is 2.
    /// </summary>
    [Theory]
    [InlineData("5", 1, "6", 0)]
    [InlineData("9", 1, "1", 1)]
    [InlineData("8", 12, "2", 2)]
    [InlineData("1", -1, "9", 1)]
    public void Increment_WithinBounds_WrapsAndCountsTheTurns(string value, int increment, string expected, int expectedOverflow)
    {
        int overflow = -5;

        string result = StringMath.Increment(value, increment, "1", "9", Numeric, ref overflow);

        Assert.Equal(expected, result);
        Assert.Equal(expectedOverflow, overflow);
    }

    /// <summary>
    /// An increment of 0 returns the value unchecked, even though X? is not in the base, and
    /// overflow keeps its 3.
    /// </summary>
    [Fact]
    public void Increment_WithinBoundsByZero_LeavesValueAndOverflow()
    {
        int overflow = 3;

        Assert.Equal("X?", StringMath.Increment("X?", 0, "1", "9", Numeric, ref overflow));
        Assert.Equal(3, overflow);
    }

    [Fact]
    public void Increment_SymbolOutsideTheBase_Throws()
    {
        // A symbol outside the base, a base with a repeated symbol and a result below zero each
        // throw their own exception type.
        Assert.Throws<InvalidArgumentException>(() => StringMath.Increment("1A", 1, Numeric));
        Assert.Throws<InvalidBaseSequenceException>(() => StringMath.Increment("1", 1, "0110"));
        Assert.Throws<NegativeResultException>(() => StringMath.Increment("1", -2, Numeric));
    }

    /// <summary>
    /// Counts the values from start to end inclusive at the step: 1 to 9 by 4 is 1, 5, 9, and
    /// counting down gives the same three. A limit caps the count, an empty end with no limit gives
    /// 10000, and a step of 0 gives one value.
    /// </summary>
    [Theory]
    [InlineData("1", "9", 4, null, 3)]
    [InlineData("9", "1", 4, null, 3)]
    [InlineData("1", "9", 1, 5, 5)]
    [InlineData("1", "", 1, 7, 7)]
    [InlineData("1", "", 1, null, 10000)]
    [InlineData("1", "9", 0, null, 1)]
    public void CalculateNumberOfSteps_CountsTheValuesFromStartToEnd(string start, string end, int step, int? limit, int expected)
    {
        Assert.Equal(expected, StringMath.CalculateNumberOfStepsFromStartEndStep(start, end, step, Numeric, limit));
    }

    [Fact]
    public void CalculateNumberOfSteps_CountsLettersWithoutZero()
    {
        // With no zero symbol, A to AA is 27 values: the 26 letters plus AA.
        Assert.Equal(26, StringMath.CalculateNumberOfStepsFromStartEndStep("A", "Z", 1, Alphabetic, null));
        Assert.Equal(27, StringMath.CalculateNumberOfStepsFromStartEndStep("A", "AA", 1, Alphabetic, null));
    }

    [Theory]
    [InlineData("Z", "AA", true)]
    [InlineData("B", "AA", true)]
    [InlineData("AA", "Z", false)]
    [InlineData("C", "C", false)]
    public void LessThan_ComparesByValue(string first, string second, bool expected)
    {
        // Order is by value, not text, so Z and even B are less than AA.
        Assert.Equal(expected, StringMath.LessThan(first, second, Alphabetic));
        Assert.True(StringMath.LessOrEqualThan("C", "C", Alphabetic));
    }

    [Theory]
    [InlineData("0123", true)]
    [InlineData("0120", false)]
    [InlineData("", false)]
    [InlineData(null, false)]
    public void IsValidBase_NeedsDistinctSymbols(string baseSequence, bool expected)
    {
        // A base needs at least one symbol and no repeats, so null and empty are invalid.
        Assert.Equal(expected, StringMath.IsValidBase(baseSequence));
    }

    [Fact]
    public void IsValidValueAgainstBase_ChecksEverySymbol()
    {
        Assert.True(StringMath.IsValidValueAgainstBase("1F", Hex));
        Assert.False(StringMath.IsValidValueAgainstBase("1G", Hex));
        // A bad base throws even though the value's symbol is in it.
        Assert.Throws<InvalidBaseSequenceException>(() => StringMath.IsValidValueAgainstBase("1", "00"));
    }

    [Theory]
    [InlineData(5, 10, true, false, true)]
    [InlineData(10, 10, true, false, false)]
    [InlineData(-1, 10, true, false, false)]
    [InlineData(-1, 10, true, true, true)]
    [InlineData(0, 26, false, false, false)]
    public void IsNormalized_DigitMustFitTheBase(int digit, int notationBase, bool hasZero, bool headDigit, bool expected)
    {
        // A digit fits when 0 ≤ digit < base. A head digit may also be -1, and a base without zero
        // rejects 0.
        Assert.Equal(expected, StringMath.IsNormalized(digit, notationBase, hasZero, headDigit));
    }
}
