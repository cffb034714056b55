using System;
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF.Databinding.SerializedData
{
    public static class CounterHelper
    {

		/// <summary>
		/// Applies numberOfSteps across the counters in order, with a carry: a bounded counter that
		/// wraps passes its overflow to the next counter.
		/// </summary>
		internal static void Increment(IEnumerable<SerializedCounter> counters, int numberOfSteps)
        {
            var overflow = numberOfSteps;
            foreach (var counter in counters)
            {
                // If the counter has the attribute "IsIndependent" EVEN IF it does not have a lower and upper bound,
                // it should get incremented by the step after the other counters. So lets just reset the overflow here,
                // so that another increment will be performed after this counter
                if (counter.IsIndependent)
                    overflow = numberOfSteps;

                // A remaining count of zero means no further counter changes.
                if (overflow == 0)
                    break;

                Increment(counter, ref overflow);

                // If the counter has the attribute "IsIndependent" EVEN IF it does not have a lower and upper bound and
                // there is still something in overflow, we want to use it for the next increment.
                // Lets just reset the overflow here, so that another increment will be performed after this counter
                if (counter.IsIndependent)
                    overflow = numberOfSteps;
            }
        }

		internal static void Increment(SerializedCounter counter, ref int overflow)
		{
			if (!counter.HasBounds)
			{
				// An unbounded counter absorbs the whole remaining count, so nothing is carried
				// on.
				counter.CurrentValue = StringMath.Increment(counter.CurrentValue, counter.GetSignedStep() * overflow, counter.GetBaseSequence());
				overflow = 0;
			}
			else
			{
				counter.CurrentValue = StringMath.Increment(counter.CurrentValue, counter.GetSignedStep() * overflow, counter.GetMinimum(), counter.GetMaximum(), counter.GetBaseSequence(), ref overflow);
			}

			// Left-pads with zeros to the minimum length; for example "7" with minimum length 3
			// becomes "007". A base without a zero digit (A to Z, where A is 1) is not padded,
			// since a leading symbol there would change the value.
			if (counter.CurrentValue.Length < counter.GetMinimumLength() && counter.GetBaseSequence().StartsWith("0"))
				counter.CurrentValue = new string('0', counter.GetMinimumLength() - counter.CurrentValue.Length) + counter.CurrentValue;
		}
		public static List<KeyValuePair<int, string>> GetCounterCurrentValues(UdfDataScheme udfDataScheme)
		{
			var values = new List<KeyValuePair<int, string>>();

			if (udfDataScheme.DataAdapter is SerializedCounterDataAdapter counterAdapter)
			{
				// The key is the counter's position in Counters, which is what
				// RestoreCounterCurrentValues uses to find it again.
				values = counterAdapter.Counters.Select(c => new KeyValuePair<int, string>(counterAdapter.Counters.IndexOf(c), c.CurrentValue)).ToList();
			}

			return values;
		}

		public static void RestoreCounterCurrentValues(UdfDataScheme udfDataScheme, List<KeyValuePair<int, string>> currentValues, bool isResetTable)
		{
			if (udfDataScheme.DataAdapter is SerializedCounterDataAdapter counterAdapter)
			{
				if (isResetTable)
				{
					// Resets and regenerates the table before the saved values are applied, so the
					// restored values are not overwritten by the rebuild.
					counterAdapter.ResetCounter();
					counterAdapter.GetDataTable(counterAdapter.CounterTable.TableInfo, udfDataScheme);
				}

				foreach (var kvp in currentValues)
				{
					// ElementAt throws if the adapter now has fewer counters than when the values
					// were taken.
					var counter = counterAdapter.Counters.ElementAt(kvp.Key);
					counter.CurrentValue = kvp.Value;
				}
			}
		}

		public static void RestoreCounterCurrentValues(UdfDataScheme udfDataScheme, List<KeyValuePair<int, string>> currentValues)
		{
			RestoreCounterCurrentValues(udfDataScheme, currentValues, true);
		}
	}
}
