/*
 * Mirrors the shared rich-text settings of a group of text entities, keeps a snapshot of them as
 * loaded, and writes edits back. LoadFromEntities collects the text entities and computes each
 * setting as the single value they share, or null when they differ. It then copies that state into
 * the snapshot. IsChanged compares the current state with the snapshot, and ApplyChangesToEntities
 * writes through ApplyTo only when they differ. A selection change in the rich text reloads from
 * the held entities while SelectionProperties.Loading is set, which keeps OnFontSizeChanged from
 * clearing AutoFit during the reload.
 */
using PE.LabelProperties.Extension_Methods;
using PE.UDF.Enumerations;
using CymeNia.Common;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PE.LabelProperties.PropertyHolders
{
    public class RichTextPropertyHolder : RichTextProperties, IPropertyHolder
    {
        /// <summary>
        /// Replaced wholesale on each reload; it is an empty array rather than null after the
        /// default constructor.
        /// </summary>
        private RichTextEntity[] m_textEntities;
        /// <summary>
        /// Snapshot of the values as last loaded or reset, and the baseline for IsChanged; it is
        /// readonly, so it is updated in place rather than replaced.
        /// </summary>
        private readonly RichTextProperties m_original;

        public RichTextProperties Original
        {
            get { return m_original; }
        }

        public int EntitiesCount 
        {
            get { return m_textEntities != null ? m_textEntities.Count() : 0;  }
        }

        public bool AppIsChangingFontSize
        {
            get;
            set;
        }

        public ReadOnlyCollection<RichTextEntity> TextEntities
        {
            // Each call builds a new read-only wrapper over the array current at that moment, so a
            // later reload that replaces the array is not seen through an older wrapper.
            get { return new ReadOnlyCollection<RichTextEntity>(m_textEntities); }
        }

        public RichTextPropertyHolder()
        {
            m_textEntities = new RichTextEntity[0];
            m_original = new RichTextProperties();
        }

        public RichTextPropertyHolder(RichTextPropertyHolder properties)
        {
            // The entity array is shared with the source holder, while the snapshot is cloned, so
            // resetting one holder's baseline leaves the other's alone.
            m_textEntities = properties.m_textEntities;
            m_original = properties.m_original.Clone();
            properties.CopyTo(this);
        }

        public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
        {
            ReloadNewValues(labelEntities);
            // The snapshot is taken after the reload so that, right after loading, current state
            // and baseline hold the same values.
            CopyTo(m_original);
        }

        public void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            m_textEntities = GetAllTextEntities(labelEntities);

            // Validation is switched off while the properties below are assigned one by one, and
            // set back to its previous setting at the end.
            var original = doValidationChecking;
            doValidationChecking = false;
            var entities = m_textEntities;

            CanToggleVerticalInput = GetCanToggleVerticalInput(entities);
            // Each GetDistinctValue call yields the value shared by every entity, or null when the
            // entities differ or there are none.
            IsVerticalInputEnabled = entities.GetDistinctValue(entity => entity.IsVerticalInputEnabled);
            HorizontalAlignment = GetHorizontalAlignment(m_textEntities);
            VerticalAlignment = entities.GetDistinctValue<RichTextEntity, VerticalAlignment>(entity => entity.VerticalTextAlignment);
            ExpandCondensePercentage = entities.GetDistinctValue(entity => entity.ExpandCondensePercentage);
            IsWrapText = entities.GetDistinctValue(entity => entity.IsWrapText);
            CanVerticallyAutoSizeWithWrap = entities.GetDistinctValue(entity => entity.CanVerticallyAutoSizeWithWrap);
            MinAutoSizedHeightWithWrap = entities.GetDistinctValue(entity => entity.MinAutoSizedHeightWithWrap);
            MaxAutoSizedHeightWithWrap = entities.GetDistinctValue(entity => entity.MaxAutoSizedHeightWithWrap);
            AutoFit = entities.GetDistinctValue(entity => entity.AutoFit);
            AutoNumbered = entities.GetDistinctValue(entity => entity.AutoNumbered);
            Underline6And9 = entities.GetDistinctValue(entity => entity.Underline6And9);
            LineSpacing = GetLineSpacing(m_textEntities);

            TrimVerticalMargins = entities.GetDistinctValue(entity => entity.TrimVerticalMargins);
            HeightAdjustment = entities.GetDistinctValue(entity => entity.HeightAdjustment);
            Weeding = entities.GetDistinctValue(entity => entity.Weeding);
            IsUnique = entities.GetDistinctValue(entity => entity.IsUnique);
            IsReverseColor = entities.GetDistinctValue(entity => entity.IsReverseColor);
            // Text compares by string content, so identical text in all entities shows that text
            // and any difference shows null.
            Value = entities.GetDistinctObject(entity => entity.Value.Text);

            doValidationChecking = original;
        }

        public bool IsChanged()
        {
            // Uses the Equals inherited from RichTextProperties to compare the current settings
            // against the snapshot.
            return !Equals(m_original);
        }

        public void ApplyChangesToEntities()
        {
            // No entity is written when the current state matches the snapshot.
            if (!IsChanged())
                return;

            ApplyPropertiesToEntities();
        }

        public void ApplyPropertiesToEntities()
        {
            // Writes the current state to every held entity through the inherited ApplyTo, without
            // checking IsChanged.
            foreach (var entity in m_textEntities)
            {
                ApplyTo(entity);
            }
        }

        public void ResetOriginal()
        {
            // Makes the current values the new baseline field by field, without rereading the
            // entities.
            m_original.CanToggleVerticalInput = CanToggleVerticalInput;
            m_original.IsVerticalInputEnabled = IsVerticalInputEnabled;
            m_original.ExpandCondensePercentage = ExpandCondensePercentage;
            m_original.IsWrapText = IsWrapText;
            m_original.CanVerticallyAutoSizeWithWrap = CanVerticallyAutoSizeWithWrap;
            m_original.MinAutoSizedHeightWithWrap = MinAutoSizedHeightWithWrap;
            m_original.MaxAutoSizedHeightWithWrap = MaxAutoSizedHeightWithWrap;
            m_original.AutoFit = AutoFit;
            m_original.LineSpacing = LineSpacing;
            m_original.HorizontalAlignment = HorizontalAlignment;
            m_original.VerticalAlignment = VerticalAlignment;
            m_original.Weeding = Weeding;
            m_original.IsUnique = IsUnique;
            m_original.Underline6And9 = Underline6And9;
            m_original.TrimVerticalMargins = TrimVerticalMargins;
            m_original.HeightAdjustment = HeightAdjustment;
            m_original.IsReverseColor = IsReverseColor;
            m_original.Value = Value;
        }
        /// <summary>
        /// Returns null for both null and NaN; for example, NaN becomes null and 1.5 stays 1.5.
        /// </summary>
        public double? NaNToNull(double? value)
        {
            return value != null && !Double.IsNaN(value.Value)
                    ? value
                    : null;
        }

        public IEntityProperties CloneOriginalState()
        {
            return m_original.Clone();
        }

        public IEntityProperties CloneNewState()
        {
            return Clone();
        }

        private bool GetCanToggleVerticalInput(IEnumerable<RichTextEntity> entities)
        {
            // True when no entity both has vertical input disabled and contains a line break. An
            // empty set yields true, and one entity with input off and two lines of text yields
            // false.
            return !entities.Any(e => !e.IsVerticalInputEnabled && e.Value.Text.Contains(Environment.NewLine));
        }

        private HorizontalAlignment? GetHorizontalAlignment(IEnumerable<RichTextEntity> entities)
        {
            // An entity with no paragraphs contributes its own TextAlignment, and other entities
            // add one entry per paragraph. Two entities whose paragraphs are all centred give one
            // distinct value, while one left-aligned paragraph among them gives null.
            var paraAlignments = new List<TextAlignment>();
            foreach (var entity in entities)
            {
                var paras = entity.Value.Paragraphs;
                if (paras.Count() == 0)
                {
                    paraAlignments.Add(entity.Value.TextAlignment);
                    continue;
                }
                foreach (var para in paras)
                {
                    paraAlignments.Add(para.TextAlignment);
                }
            }
            var distinct = paraAlignments.Select(align => align).Distinct();
            return distinct.Count() != 1
                        ? null
                        : RichTextProperties.ToHorizontalAlignment(distinct.First());
        }

        private double? GetLineSpacing(IEnumerable<RichTextEntity> entities)
        {
            var paraHeights = new List<double>();
            foreach (var entity in entities)
            {
                var paras = entity.Value.Paragraphs;
                if (paras.Count() == 0)
                {
                    // An entity with no paragraphs counts as 0, so mixing it with entities whose
                    // paragraphs scale to a nonzero spacing yields null.
                    paraHeights.Add(0);
                    continue;
                }
                foreach (var para in paras)
                {
                    // Scaled by 72/96, so a LineSpacing of 16 becomes 12; every paragraph of every
                    // entity must give the same scaled value for a non-null result.
                    paraHeights.Add(para.LineSpacing * 72.0 / 96);
                }
            }
            var distinct = paraHeights.Select(height => height).Distinct();
            return distinct.Count() != 1
                        ? (double?)null
                        : distinct.First();
        }


        protected override void OnRichTextSelectionChanged(object sender, EventArgs e)
        {
            base.OnRichTextSelectionChanged(sender, e);

            // Loading is restored to its earlier value rather than cleared, and any exception from
            // the reload is discarded before that restore runs.
            var wasLoading = SelectionProperties.Loading;

            try
            {
                SelectionProperties.Loading = true;
                LoadFromEntities(m_textEntities.OfType<EntityBase>());
            }
            catch (Exception)
            {
            }
            finally
            {
                SelectionProperties.Loading = wasLoading;
            }
        }

        internal void OnFontSizeChanged(object sender, EventArgs e)
        {
            // The *AppIsChangingFontSize* property turns off automatic turning off of AutoFit. We don't want
            // that when the user is just increasing or decreasing the font size. Only when they put a number
            // in manually or something
            if (!SelectionProperties.Loading && !SelectionProperties.RichTextProperties.AppIsChangingFontSize)
                AutoFit = false;
        }
    }
}
