/*
 * Does arithmetic on strings whose digits come from a caller-supplied base sequence: the ordered
 * symbols of a custom numeral system. The methods wrap NumericValue to parse, add, compare, clamp
 * to a range and format values. Helpers check that a base has no repeated symbols and that a value
 * uses only that base's symbols. Step counting between a start and an end, standard alphabets for
 * each BaseSequenceType, and the related exception types complete the set.
 */
using System;
using System.Linq;
using CymeNia.UDF.Enumerations;

namespace CymeNia.UDF.Databinding.SerializedData
{
    public static class StringMath
    {
        /// <summary>
        /// Step count returned when no end is given and no limit is passed.
        /// </summary>
        private const int MaxNumberOfLabels = 10000;

        /// <summary>
        /// Keeps the first occurrence of each character in order. For example, "ABAC" becomes
        /// "ABC", which makes a string usable as a base.
        /// </summary>
        public static string TrimToBaseSequence(string str)
        {
            return new string(str.ToCharArray().Distinct().ToArray());
        }


        /// <summary>
        /// Rejects a digit that is not below the base. A negative digit is allowed only as the head
        /// digit, and zero only when the system has a zero. For example, in base 10, 10 is rejected
        /// and -1 as the head digit is accepted.
        /// </summary>
        public static bool IsNormalized(int digit, int notationBase, bool hasZero, bool headDigit)
        {
            if (digit >= notationBase)
                return false;
            if (!headDigit && digit < 0)
                return false;
            if (!hasZero && digit == 0)
                return false;

            return true;
        }

        public static string Increment(string value, int increment, string baseSequence)
        {
            NumericValue numericValue = new NumericValue(value, baseSequence);
            numericValue.Add(increment);

            return numericValue.GetStringValue();
        }

        /// <summary>
        /// An increment of 0 returns value unparsed and leaves overflow as it was. Otherwise
        /// overflow receives what TrimToRange reports after clamping between minValue and maxValue.
        /// </summary>
        public static string Increment(string value, int increment, string minValue, string maxValue, string baseSequence, ref int overflow)
        {
            if (increment == 0) return value;
            NumericValue numericValue = new NumericValue(value, baseSequence);
            NumericValue minNumericValue = new NumericValue(minValue, baseSequence);
            NumericValue maxNumericValue = new NumericValue(maxValue, baseSequence);
            numericValue.Add(increment);

            overflow = numericValue.TrimToRange(minNumericValue, maxNumericValue);
            return numericValue.GetStringValue();
        }

        /// <summary>
        /// Null or empty fails, and any symbol appearing twice fails. For example, "0120" is
        /// invalid.
        /// </summary>
        public static bool IsValidBase(string baseSequence)
        {
            if (string.IsNullOrEmpty(baseSequence))
                return false;

            for (int i = 0; i < baseSequence.Length; i++)
            {
                for (int j = i + 1; j < baseSequence.Length; j++)
                {
                    if (baseSequence[i] == baseSequence[j]) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The base is checked before value, so a bad base throws even when value is null. An empty
        /// value returns true.
        /// </summary>
        public static bool IsValidValueAgainstBase(string value, string baseSequence)
        {
            if (!IsValidBase(baseSequence))
                throw new InvalidBaseSequenceException(baseSequence);
            if (value == null) throw new ArgumentNullException("value");

            foreach (var symbol in value)
            {
                if (!baseSequence.Contains(symbol.ToString()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns True if first is numerically less or equal than second
        /// </summary>
        public static bool LessOrEqualThan(string firstValue, string secondValue, string baseSequence)
        {
            NumericValue numericValue1 = new NumericValue(firstValue, baseSequence);
            NumericValue numericValue2 = new NumericValue(secondValue, baseSequence);
            return NumericValue.Compare(numericValue1, numericValue2) <= 0;
        }

        /// <summary>
        /// Returns True if first is numerically less than second
        /// </summary>
        public static bool LessThan(string firstValue, string secondValue, string baseSequence)
        {
            NumericValue numericValue1 = new NumericValue(firstValue, baseSequence);
            NumericValue numericValue2 = new NumericValue(secondValue, baseSequence);
            return NumericValue.Compare(numericValue1, numericValue2) < 0;
        }

        /// <summary>
        /// A step of zero or less returns 1. An empty end returns resultLimit, or MaxNumberOfLabels
        /// when there is none. Reversed bounds are swapped, and a resultLimit of 0 returns 0.
        /// </summary>
        public static int CalculateNumberOfStepsFromStartEndStep(string start, string end, int step, string baseSequence, int? resultLimit)
        {

            int numberOfSteps = 0;

            if (step <= 0)
                return 1;

            if (string.IsNullOrEmpty(end))
            {
                numberOfSteps = resultLimit == null ? MaxNumberOfLabels : resultLimit.Value;
                return numberOfSteps;
            }

            NumericValue numericValueStart = new NumericValue(start, baseSequence);
            NumericValue numericValueEnd = new NumericValue(end, baseSequence);
            NumericValue numericValueCurrent = numericValueStart;

            if ((NumericValue.Compare(numericValueEnd, numericValueStart)) < 0)
            {
                numericValueCurrent = numericValueEnd;
                numericValueEnd = numericValueStart;
            }

            // Counts each value from start through end, stopping at resultLimit. For example,
            // start "0", end "9", step 3 in the numeric base counts 0, 3, 6 and 9 for 4 steps,
            // ending at 12.
            while ((NumericValue.Compare(numericValueCurrent, numericValueEnd)) <= 0 && (resultLimit == null || resultLimit > numberOfSteps))
            {
                numericValueCurrent.Add(step);
                numberOfSteps++;
            }

            return numberOfSteps;
        }

        /// <summary>
        /// Custom and Constant have no built-in alphabet and return an empty string. Enum values
        /// not listed here throw.
        /// </summary>
        public static string GetBaseSequenceByType(BaseSequenceType baseSequenceType)
        {
            switch (baseSequenceType)
            {
                case BaseSequenceType.Numeric:
                    return "0123456789";
                case BaseSequenceType.Alphabetic:
                    return "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                case BaseSequenceType.AlphaNumeric:
                    return "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                case BaseSequenceType.Hex:
                    return "0123456789ABCDEF";
                case BaseSequenceType.Octal:
                    return "01234567";
                case BaseSequenceType.Binary:
                    return "01";
                case BaseSequenceType.Custom:
                    return String.Empty;
                case BaseSequenceType.Constant:
                    return String.Empty;
                default:
                    throw new ArgumentException("Unknown BaseSequenceType enum value.", "baseSequenceType");
            }

        }
    }


    /// <summary>
    /// Base for the errors below, except DifferentNotationsException, which derives straight from
    /// Exception and so is not caught by catching this type.
    /// </summary>
    public class StringMathException : Exception
    {
        public StringMathException() { }
        public StringMathException(String message)
            : base(message)
        { }
        public StringMathException(String message, Exception innerException)
            : base(message, innerException)
        { }
    }




    public class DifferentNotationsException : Exception
    {
        public DifferentNotationsException() { }
    }

    /// <summary>
    /// Carries the base sequence that failed validation.
    /// </summary>
    public class InvalidBaseSequenceException : StringMathException
    {
        public InvalidBaseSequenceException(string baseSequence)
        {
            BaseSequence = baseSequence;
        }

        public readonly string BaseSequence;
    }

    /// <summary>
    /// Carries both the rejected value and the base it was checked against.
    /// </summary>
    public class InvalidArgumentException : StringMathException
    {
        public InvalidArgumentException(string value, string baseSequence)
        {
            Value = value;
            BaseSequence = baseSequence;
        }


        public readonly string BaseSequence;
        public readonly string Value;
    }

    public class NegativeResultException : StringMathException
    {
        public NegativeResultException() { }
    }
}
