/*
 * Tracks font formatting for a selection of label entities. LoadFromEntities gathers the rich text
 * entities and the ISupportFont entities, merges their fonts into a baseline held in m_original,
 * snapshots every rich text document, and copies the baseline into this object's own properties
 * for editing. IsChanged compares the edited values with that baseline, and ApplyChangesToEntities
 * writes them back only when they differ. ResetOriginal makes the current values and documents the
 * new baseline, while UpdateOriginalDocuments refreshes only the document snapshots that
 * CloneOriginalRichTextDocument hands out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CymeNia.UDF;

namespace PE.LabelProperties.PropertyHolders
{
	public class FontPropertyHolder : FontProperties, IPropertyHolder
	{
		private IEnumerable<RichTextEntity> m_richTextEntities;
		private IEnumerable<ISupportFont> m_fontEntities;

		private FontProperties m_original;
		public FontProperties Original
		{
			get { return m_original; }
		}

		private readonly Dictionary<RichTextEntity, RichTextDocument> m_originalRichTextDocuments;

		public ReadOnlyCollection<RichTextEntity> TextEntities
		{
			get { return new ReadOnlyCollection<RichTextEntity>(m_richTextEntities.ToList()); }
		}

		public ReadOnlyCollection<ISupportFont> FontEntities
		{
			get { return new ReadOnlyCollection<ISupportFont>(m_fontEntities.ToList()); }
		}

		public FontPropertyHolder()
		{
			m_richTextEntities = new List<RichTextEntity>();
			m_fontEntities = new List<ISupportFont>();
			m_original = new FontProperties();
			m_originalRichTextDocuments = new Dictionary<RichTextEntity, RichTextDocument>();
		}

		public FontPropertyHolder(FontPropertyHolder properties)
		{
			// The entity sequences and the snapshot dictionary are the same instances as in the
			// source holder; only the baseline goes through Clone.
			m_richTextEntities = properties.m_richTextEntities;
			m_fontEntities = properties.m_fontEntities;
			m_original = properties.m_original.Clone();
			m_originalRichTextDocuments = properties.m_originalRichTextDocuments;
			properties.CopyTo(this);
		}

		public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
		{
			var allEntities = GetAllEntities(labelEntities); 
			// OfType returns deferred queries, so these two fields re-filter allEntities each time
			// they are enumerated.
			m_richTextEntities = allEntities.OfType<RichTextEntity>();
			m_fontEntities = allEntities.OfType<ISupportFont>();
		
			var fonts = GetAllFonts().ToArray();
			m_original = CreateFromList(fonts);
			m_originalRichTextDocuments.Clear();
			foreach (var textEntity in m_richTextEntities)
			{
				m_originalRichTextDocuments.Add(textEntity, textEntity.Value.Clone());
			}

			// Copying the baseline into this object makes the editable values start out equal to
			// the loaded ones.
			m_original.CopyTo(this);
		}

		private IEnumerable<UdfFont> GetAllFonts()
		{
			var genericFonts = GetGenericFonts();
			var richTextFonts = GetRichTextFonts();
			// Union drops fonts that compare equal under UdfFont's default equality, so a font
			// shared by several entities appears once.
			var allFonts = genericFonts.Union(richTextFonts);
			return allFonts;
		}

		private IEnumerable<UdfFont> GetGenericFonts()
		{
			return m_fontEntities.Select(e => e.GetFont());
		}

		private IEnumerable<UdfFont> GetRichTextFonts()
		{
			var result = new List<UdfFont>();
			foreach(var entity in m_richTextEntities)
			{
				result.AddRange(GetFontsFromRichTextDocument(entity));
			}

			return result;
		}

		public bool IsChanged()
		{
			// Only these ten formatting values count as a change; ID and Tag, which ResetOriginal
			// also copies, are not compared.
			return !(m_original.AllCaps == AllCaps 
				&&  m_original.Bold == Bold 
				&& m_original.Color == Color 
				&& m_original.FontFamily == FontFamily 
				&& m_original.FontSize == FontSize 
				&& m_original.Italic == Italic 
				&& m_original.Strikeout == Strikeout 
				&& m_original.Subscript == Subscript 
				&& m_original.Superscript == Superscript 
				&& m_original.Underline == Underline);
		}

		public void ApplyChangesToEntities()
		{
			// Skipping the apply when nothing differs leaves the entities, including their rich
			// text content, untouched.
			if (!IsChanged())
				return;

			ApplyPropertiesToEntities();
		}

		public void ApplyPropertiesToEntities()
		{
			foreach (var entity in m_richTextEntities)
			{
				Apply(entity);
			}

			foreach (BarcodeEntity entity in m_fontEntities)
			{
				// Each font entity is updated through its ISupportFont side and then raises a
				// "Font" property notification.
				Apply((ISupportFont)entity);
				entity.NotifyProperty("Font");
			}
		}

		public void ResetOriginal()
		{
			m_original.AllCaps = AllCaps;
			m_original.Bold = Bold;
			m_original.FontFamily = FontFamily;
			m_original.FontSize = FontSize;
			m_original.ID = ID;
			m_original.Italic = Italic;
			m_original.Strikeout = Strikeout;
			m_original.Tag = Tag;
			m_original.Underline = Underline;
			m_original.Color = Color;
			m_original.Subscript = Subscript;
			m_original.Superscript = Superscript;
			// Besides copying the current values into the baseline, the document snapshots are
			// retaken; the indexer adds entities not yet present and replaces the rest.
			foreach (var textEntity in m_richTextEntities)
			{
				m_originalRichTextDocuments[textEntity] = textEntity.Value.Clone();
			}
		}

		public void UpdateOriginalDocuments()
		{
			// Only the document snapshots are refreshed; the baseline font values stay as they
			// were.
			foreach (var textEntity in m_richTextEntities)
			{
				m_originalRichTextDocuments[textEntity] = textEntity.Value.Clone();
			}
		}

		public IEntityProperties CloneOriginalState()
		{
			return m_original.Clone();
		}

		public IEntityProperties CloneNewState()
		{
			return Clone();
		}

		public RichTextDocument CloneOriginalRichTextDocument(RichTextEntity richText)
		{
			// A clone is returned so the caller cannot alter the stored snapshot; an entity that
			// was never loaded gives null.
			return m_originalRichTextDocuments.ContainsKey(richText)
				? m_originalRichTextDocuments[richText].Clone()
				: null;
		}

		protected override void OnRichTextSelectionChanged(object sender, EventArgs e)
		{
			base.OnRichTextSelectionChanged(sender, e);

			// The previous Loading value is saved and restored in finally, so a nested call leaves
			// the outer flag as it found it; a failing reload is logged and not rethrown.
			var wasLoading = this.SelectionProperties.Loading;
			try
			{
				try
				{
					this.SelectionProperties.Loading = true;
					LoadFromEntities(m_richTextEntities.OfType<EntityBase>());
				}
				catch (Exception ex)
				{
					CymeNia.Logging.ProxyLogger
						.Instance.Error(GetType(), ex,
							"Exception thrown in OnRichTextSelectionChanged");
				}
			}
			finally
			{
				this.SelectionProperties.Loading = wasLoading;
			}
		}
	}
}
