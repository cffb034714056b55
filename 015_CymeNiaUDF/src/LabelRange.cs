/*
 * Keeps a set of distinct non-negative label numbers in ascending order, stored as keys of a
 * SortedDictionary whose values repeat the keys. Every add method goes through
 * InternalAddLabelRange, which checks bounds and step and skips numbers already present. Labels,
 * StartLabelNbr and EndLabelNbr then read the sorted keys, and Clone copies them into a new
 * dictionary.
 */
namespace CymeNia.UDF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class LabelRange : ICloneable
    {
        public IEnumerable<int> Labels
        {
            get
            {
                // Enumeration is lazy over the live dictionary, so adding or clearing labels while
                // a caller is still iterating makes SortedDictionary throw
                // InvalidOperationException.
                foreach (int labelNumber in LabelNumbers.Keys)
                {
                    yield return labelNumber;
                }
            }
        }

        private SortedDictionary<int, int> LabelNumbers { get; set; }

        public int StartLabelNbr
        {
            // On an empty range FirstOrDefault yields a default pair, so this reports 0, the same
            // as a range that starts at label 0; FindFirstLabelNbr and EndLabelNbr behave alike.
            get { return LabelNumbers.FirstOrDefault().Key; }
        }

        public int EndLabelNbr
        {
            get { return LabelNumbers.LastOrDefault().Key; }
        }

        public LabelRange()
        {
            LabelNumbers = new SortedDictionary<int, int>();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public LabelRange Clone()
        {
            LabelRange destination = new LabelRange();
            CopyFields(destination);

            return destination;
        }

        public void Clear()
        {
            LabelNumbers.Clear();
        }

        public void AddLabel(int labelNbr)
        {
            InternalAddLabelRange(labelNbr, labelNbr, 1);
        }

        public void AddLabels(List<int> labelNbrs)
        {
            foreach (int labelNbr in labelNbrs)
                InternalAddLabelRange(labelNbr, labelNbr, 1);
        }

        public void AddLabelRange(int startLabelNbr, int endLabelNbr, int step)
        {
            InternalAddLabelRange(startLabelNbr, endLabelNbr, step);
        }
        
        public bool ContainsLabel(int labelNbr)
        {
            if (LabelNumbers.ContainsKey(labelNbr))
                return true;
            else
                return false;
        }

        public int FindFirstLabelNbr()
        {
            int startLabelNbr = LabelNumbers.FirstOrDefault().Key; //this gives the start label number for the first label
            return startLabelNbr;
        }

        public void OffsetStartLabelTo(int startLabelNumber)
        {
            int oldStartNbr = FindFirstLabelNbr();
            // Every label moves by the same offset, so gaps are kept: {3, 5, 9} moved to start at
            // 10 gets offset 7 and becomes {10, 12, 16}. The results are not range-checked, so a
            // smaller target can give negative numbers.
            int offset = startLabelNumber - oldStartNbr;
            SortedDictionary<int, int> newDict = new SortedDictionary<int, int>();
            foreach (int labelNbr in LabelNumbers.Keys)
            {
                newDict.Add(labelNbr + offset, labelNbr + offset);
            }
            LabelNumbers = newDict;
        }

        public bool IsIntersectWith(IEnumerable<int> labelNumbers)
        {
            return labelNumbers.Any(labelNumber => ContainsLabel(labelNumber));
        }

        /// <summary>
        /// Adds start, start+step and so on up to end inclusive: start 2, end 9, step 3 adds 2, 5
        /// and 8. Negative or reversed bounds throw ArgumentException, as does a step of zero or
        /// less, which could never reach end.
        /// </summary>
        private void InternalAddLabelRange(int startLabelNbr, int endLabelNbr, int step)
        {
            //no valid label range is specified
            if (startLabelNbr < 0 || endLabelNbr < 0
                || endLabelNbr < startLabelNbr)
                throw new ArgumentException();

            //step is not valid
            if (step <= 0)
                throw new ArgumentException();

            //add all valid labels
            for (int labelNbr = startLabelNbr; labelNbr <= endLabelNbr; labelNbr += step)
            {
                //don't allow dupes
                if (!LabelNumbers.ContainsKey(labelNbr))
                {
                    LabelNumbers.Add(labelNbr, labelNbr);
                }
            }
        }

        protected void CopyFields(LabelRange destination)
        {
            // A new dictionary keeps the clone separate, so later adds to either range do not
            // affect the other.
            destination.LabelNumbers = new SortedDictionary<int, int>();

            foreach (int labelNbr in LabelNumbers.Keys) destination.LabelNumbers.Add(labelNbr, labelNbr);
        }
    }
}
