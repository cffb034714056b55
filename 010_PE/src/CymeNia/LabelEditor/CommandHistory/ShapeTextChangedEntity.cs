/*
 * Holds one rich-text entity with its text before and after an edit and writes either one back.
 * When the text is data-bound, it also stores the text into the design's record.
 */
using CymeNia.UDF;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class ShapeTextChangedEntity
    {
        private RichTextEntity _labelEntity;

        public ShapeTextChangedEntity(RichTextEntity labelEntity, RichTextDocument previousText, RichTextDocument newText)
        {
            _labelEntity = labelEntity;
            PreviousText = previousText;
            NewText = newText;
        }

        /// <summary>
        /// Returns the stored entity; when none is stored, GetRichTextEntity throws, so this never
        /// yields null.
        /// </summary>
        public RichTextEntity Text
        {
            get
            {
                if (_labelEntity == null)
                    _labelEntity = GetRichTextEntity();

                return _labelEntity;
            }
        }
        private RichTextDocument PreviousText { get; }
        private RichTextDocument NewText { get; }

        public RichTextEntity GetRichTextEntity()
        {
            if (_labelEntity != null)
            {
                return _labelEntity;
            }
            else throw new System.NullReferenceException("Label entity is null.");
        }

        public void SetNewText()
        {
            // Assigns a clone, so later edits to the entity do not alter the stored snapshot.
            Text.Value = NewText.Clone();

            if (Text.IsDataBound && Text.ParentRegion != null)
            {
                Text.ParentRegion.OwnerDesign.SetRecordValue(Text.DataSchemeId, Text.DataColumn, Text.DataRow, Text.Value);
            }
        }

        public void SetPreviousText()
        {
            Text.Value = PreviousText.Clone();

            // Written back only when the entity is bound, belongs to a region and has a row index
            // of zero or more.
            if (Text.IsDataBound && Text.ParentRegion != null && Text.DataRow >= 0)
            {
                Text.ParentRegion.OwnerDesign.SetRecordValue(Text.DataSchemeId, Text.DataColumn, Text.DataRow, Text.Value);
            }
        }
    }
}
