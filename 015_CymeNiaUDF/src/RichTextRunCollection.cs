using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CymeNia.UDF
{
    /// <summary>
    /// The runs of a paragraph. A run put in the collection takes the paragraph as its
    /// <see cref="RichTextRun.Parent"/>, and loses it when it is taken out, so a run can find its
    /// neighbours.
    /// </summary>
    public class RichTextRunCollection : Collection<RichTextRun>
    {
        private readonly RichTextParagraph m_owner;

        public RichTextRunCollection(RichTextParagraph owner)
        {
            m_owner = owner;
        }

        public void AddRange(IEnumerable<RichTextRun> runs)
        {
            foreach (RichTextRun run in runs)
                Add(run);
        }

        /// <summary>
        /// Puts <paramref name="newRun"/> right after <paramref name="existingRun"/>.
        /// </summary>
        public void InsertAfter(RichTextRun existingRun, RichTextRun newRun)
        {
            Insert(IndexOfExisting(existingRun) + 1, newRun);
        }

        /// <summary>
        /// Puts <paramref name="newRun"/> right before <paramref name="existingRun"/>.
        /// </summary>
        public void InsertBefore(RichTextRun existingRun, RichTextRun newRun)
        {
            Insert(IndexOfExisting(existingRun), newRun);
        }

        protected override void InsertItem(int index, RichTextRun item)
        {
            base.InsertItem(index, item);
            item.Parent = m_owner;
        }

        protected override void SetItem(int index, RichTextRun item)
        {
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = m_owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (RichTextRun run in this)
                run.Parent = null;
            base.ClearItems();
        }

        private int IndexOfExisting(RichTextRun existingRun)
        {
            int index = IndexOf(existingRun);
            if (index < 0)
                throw new System.ArgumentException("The run is not in this paragraph.", nameof(existingRun));
            return index;
        }
    }
}
