/*
 * Reads and writes template settings kept as named dynamic properties on entities: placeholder and
 * picklist flags, a prompt text and its order, per-locale picklists, a default image path and two
 * image flags. Most getters first check that the key exists with the right property kind, then
 * fall back to false, an empty string, an empty dictionary or null, so an entity that never had a
 * setting behaves as if it were off. A picklist spans several properties: LOCALE lists the
 * locales, and one PICKLIST_ property per locale holds its items, both joined with '|'.
 */
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF
{
	public static class TemplateObjectHelper
	{
        [System.Obsolete]
		public const string LOCALE = "LOCALE";
        [System.Obsolete]
        public const string CENTER_IMAGE_FLAG = "CENTER_IMAGE";
        [System.Obsolete]
		public static bool GetCenterImageFlag(EntityWithDynamicProperties entity)
		{
			bool value = false;
			if (entity.ContainsBooleanPropertyKey(CENTER_IMAGE_FLAG))
			{
				value = entity.GetBoolProperty(CENTER_IMAGE_FLAG);
			}

			return value;
		}

		/// <summary>
		/// True whenever a string TEMPLATE_PROMPT property exists, even if its value is empty.
		/// </summary>
		public static bool IsTemplateText(EntityWithDynamicProperties entity)
		{
			if (entity.ContainsStringPropertyKey("TEMPLATE_PROMPT"))
				return true;
			else
				return false;
		}

		public static bool IsStatic(this EntityBase entity)
		{
			return !entity.CanSelect || entity.IsLocked;
		}

		/// <summary>
		/// True only when the placeholder flag exists and is false. A missing flag or a null entity
		/// gives false, so an entity without the flag is neither a static placeholder nor a
		/// placeholder.
		/// </summary>
		public static bool IsStaticPlaceholder(this EntityWithDynamicProperties entity)
		{
		    if (entity != null && entity.ContainsBooleanPropertyKey(DynamicPropertyConstants.Placeholder))
		    {
		        if (!entity.GetBoolProperty(DynamicPropertyConstants.Placeholder))
		            return true;
		        
		    }
		    
		    return false;
		}

		public static bool IsPlaceholder(EntityWithDynamicProperties entity)
		{
            return (entity == null || !entity.ContainsBooleanPropertyKey(DynamicPropertyConstants.Placeholder)) ? 
                        false : 
                        entity.GetBoolProperty(DynamicPropertyConstants.Placeholder);
        }

        public static void SetIsPlaceholder(this EntityWithDynamicProperties entity, bool value)
		{
			entity.SetProperty(DynamicPropertyConstants.Placeholder, value);
		}

		public static string GetTemplatePrompt(this EntityWithDynamicProperties entity)
		{
			if (entity.ContainsStringPropertyKey("TEMPLATE_PROMPT"))
				return entity.GetStringProperty("TEMPLATE_PROMPT");
			else
				return string.Empty;
		}
        
		/// <summary>
		/// Besides storing the prompt, this replaces a RichTextEntity's hint text with a new
		/// document: one centered paragraph holding one italic run of the prompt, sized to match
		/// the entity's current value font.
		/// </summary>
		public static void SetTemplatePrompt(this EntityWithDynamicProperties entity, string value)
		{
			entity.SetProperty("TEMPLATE_PROMPT", value);
            RichTextEntity rte = entity as RichTextEntity;
            if (rte != null)
            {
                RichTextDocument document = new RichTextDocument();
                RichTextParagraph paragraph = new RichTextParagraph();
                paragraph.TextAlignment = PE.UDF.Enumerations.TextAlignment.Center;
                document.Paragraphs.Add(paragraph);
                RichTextRun styledText = new RichTextRun();
                UdfFont udfFont = new UdfFont();
                udfFont.Italic = true;
                styledText.Font = udfFont;
                // The size is written onto the UdfFont assigned just above and is copied from
                // rte.Value.Font, so rte.Value and its font must not be null.
                styledText.Font.Size = rte.Value.Font.Size;
                styledText.Text = value;
                // Count - 1 is the paragraph added above, which is the only one in the document.
                document.Paragraphs[document.Paragraphs.Count - 1].Runs.Add(styledText);
                rte.HintText = document;
            }
		}

		public static bool GetHasPickList(this EntityWithDynamicProperties entity)
		{
			bool value = false;
			if (entity.ContainsBooleanPropertyKey("HAS_PICKLIST"))
			{
				value = entity.GetBoolProperty("HAS_PICKLIST");
			}

			return value;
		}

		public static void SetHasPickList(this EntityWithDynamicProperties entity, bool value)
		{
			entity.SetProperty("HAS_PICKLIST", value);
		}

        /// <summary>
        /// Returns null both for entities without dynamic properties and for entities lacking an
        /// int TEMPLATE_PROMPT_ORDER property.
        /// </summary>
        public static int? GetTemplatePromptOrder(this EntityBase source)
        {
            int? retVal = null;
            EntityWithDynamicProperties entity = source as EntityWithDynamicProperties;
            
            if (entity == null)
                return retVal;
            
            if (entity.ContainsIntPropertyKey("TEMPLATE_PROMPT_ORDER"))
            {
                return entity.GetIntProperty("TEMPLATE_PROMPT_ORDER");
            }
            
            return retVal;
        }

        /// <summary>
        /// Reads nothing unless HAS_PICKLIST is true. SetPickList never sets that flag, so after it
        /// this still returns an empty dictionary until SetHasPickList(true) is called. With LOCALE
        /// "en" and PICKLIST_en "A||B", the result is en -&gt; [A, B], because RemoveEmptyEntries
        /// drops the empty piece; an item that contains '|' comes back split.
        /// </summary>
        public static IDictionary<string, IEnumerable<string>> GetPickList(this EntityWithDynamicProperties entity)
		{
			var value = new Dictionary<string, IEnumerable<string>>();
			if (GetHasPickList(entity))
			{
				var temp = entity.GetStringProperty(LOCALE);
				var locales = temp.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);

				foreach (var locale in locales)
				{
					var localeProperty = entity.GetStringProperty(string.Format("PICKLIST_{0}", locale));
					var list = localeProperty.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
					value[locale] = list.ToList();
				}
			}

			return value;
		}

		/// <summary>
		/// A non-empty dictionary writes LOCALE and one PICKLIST_ property per key, so {en: [A, B]}
		/// gives LOCALE "en" and PICKLIST_en "A|B". PICKLIST_ properties for locales missing from
		/// the new dictionary are left in place. A null or empty dictionary clears the stored
		/// picklist, but only when HAS_PICKLIST is true, and it then sets the flag to false rather
		/// than removing it.
		/// </summary>
		public static void SetPickList(this EntityWithDynamicProperties entity, IDictionary<string, IEnumerable<string>> value)
		{
			if (value != null && value.Count != 0)
			{
				entity.SetProperty(LOCALE, string.Join('|'.ToString(), value.Keys.ToArray()));
				foreach (var locale in value.Keys)
				{
					entity.SetProperty(string.Format("PICKLIST_{0}", locale), string.Join('|'.ToString(), value[locale].ToArray()));
				}
			}
			else
			{
				if (GetHasPickList(entity))
				{
					if (entity.ContainsStringPropertyKey(LOCALE))
					{
						var localesProperty = entity.GetStringProperty(LOCALE);
						var locales = localesProperty.Split('|');
						foreach (var locale in locales)
						{
							entity.RemoveStringProperty(string.Format("PICKLIST_{0}", locale));
						}
					}

					entity.SetProperty("HAS_PICKLIST", false);
					if (entity.ContainsStringPropertyKey(LOCALE))
						entity.RemoveStringProperty(LOCALE);
				}
			}
		}

		public static string GetDefaultImagePath(this EntityWithDynamicProperties entity)
		{
			string value = "";
			if (entity.ContainsStringPropertyKey("DEFAULT_IMAGE_PATH"))
			{
				value = entity.GetStringProperty("DEFAULT_IMAGE_PATH");
			}

			return value;
		}

		public static void SetDefaultImagePath(this EntityWithDynamicProperties entity, string value)
		{
			entity.SetProperty("DEFAULT_IMAGE_PATH", value);
		}

        public static void SetCenterImageFlag(this EntityWithDynamicProperties entity,bool value)
        {
            entity.SetProperty(CENTER_IMAGE_FLAG, value);
        }

        public static void SetMainRatioImageFlag(this EntityWithDynamicProperties entity, bool value)
        {
            entity.SetProperty("MAINTAIN_ASPECT_RATIO_IMAGE", value);
        }

        /// <summary>
        /// False unless a boolean MAINTAIN_ASPECT_RATIO_IMAGE property exists and is true.
        /// </summary>
        public static bool GetMainRatioImageFlag(this EntityWithDynamicProperties entity)
        {
            bool value = false;
            if (entity.ContainsBooleanPropertyKey("MAINTAIN_ASPECT_RATIO_IMAGE"))
            {
                value = entity.GetBoolProperty("MAINTAIN_ASPECT_RATIO_IMAGE");
            }

            return value;
        }

    }
}
