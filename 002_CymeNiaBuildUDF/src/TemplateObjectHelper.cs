/*
 * Reads and writes template settings stored as named dynamic properties on label entities. Getters
 * check that the key exists and otherwise return a default (false, empty string, null or an empty
 * dictionary), while setters write without checking. A pick list is spread over several
 * properties: LOCALE holds the '|'-joined locale names and one PICKLIST_<locale> property per
 * locale holds that locale's '|'-joined values. Setting a prompt on a rich text entity also
 * rebuilds its italic hint text, and the mirror methods push read-only and print state onto rich
 * text entities in the same region that link back to the entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PE.UDF.Enumerations;
using CymeNia.UDF;

namespace CymeNia.BuildUDF;

public static class TemplateObjectHelper
{
    /// <summary>
    /// Still used by the pick list and center image methods below, so these keys stay valid storage
    /// names.
    /// </summary>
    [Obsolete]
    public const string LOCALE = "LOCALE";

    [Obsolete]
    public const string CENTER_IMAGE_FLAG = "CENTER_IMAGE";

    [Obsolete]
    public static bool GetCenterImageFlag(EntityWithDynamicProperties entity)
    {
        var value = false;
        if (entity.ContainsBooleanPropertyKey(CENTER_IMAGE_FLAG))
        {
            value = entity.GetBoolProperty(CENTER_IMAGE_FLAG);
        }
        return value;
    }

    public static bool IsTemplateText(EntityWithDynamicProperties entity)
    {
        // Only the key's presence counts, so a prompt stored as an empty string still marks the
        // entity as template text.
        if (entity.ContainsStringPropertyKey("TEMPLATE_PROMPT"))
            return true;
        else
            return false;
    }

    public static bool IsPlaceholder(EntityWithDynamicProperties entity)
    {
        if (entity.ContainsBooleanPropertyKey(DynamicPropertyConstants.Placeholder))
            return entity.GetBoolProperty(DynamicPropertyConstants.Placeholder);
        else
            return false;
    }
    public static void SetIsPlaceholder(EntityWithDynamicProperties entity, bool value)
    {
        entity.SetProperty(DynamicPropertyConstants.Placeholder, value);
    }

    public static void SetMirroredEntityReadonly(EntityWithDynamicProperties entity, bool isReadOnly)
    {
        // The mirrors are the rich text entities in the parent region whose mirror-link ids
        // contain this entity's ID. When any exist, entity must be a RichTextEntity, because the
        // cast result is dereferenced below. Read-only mirrors show its hint text, or an empty
        // string without one, and editable mirrors copy its current text.
        var otherentity = entity.ParentRegion.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(e => e.GetMirrorLinkedEntityIds().Contains(entity.ID)).ToArray();

        foreach (var item in otherentity)
        {
            item.IsReadOnly = isReadOnly;

            if (isReadOnly)
                item.Value.Text = (entity as RichTextEntity).HintText != null ? (entity as RichTextEntity).HintText.Text : "";
            else
                item.Value.Text = (entity as RichTextEntity).Value.Text;
        }
    }

    public static void SetMirroredEntityCanPrint(EntityWithDynamicProperties entity, bool CanPrint)
    {
        // This uses the same mirror lookup as SetMirroredEntityReadonly, but only the print flag
        // is copied.
        var otherentity = entity.ParentRegion.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(e => e.GetMirrorLinkedEntityIds().Contains(entity.ID)).ToArray();

        foreach (var item in otherentity)
        {
            item.CanPrint = CanPrint;
        }
    }

    public static string GetTemplatePrompt(EntityWithDynamicProperties entity)
    {
        if (entity.ContainsStringPropertyKey("TEMPLATE_PROMPT"))
            return entity.GetStringProperty("TEMPLATE_PROMPT");
        else
            return string.Empty;
    }

    public static void SetTemplatePrompt(EntityWithDynamicProperties entity, string value)
    {
        entity.SetProperty("TEMPLATE_PROMPT", value);

        var richEntity = entity as RichTextEntity;

        if (richEntity is not null)
        {
            // The hint is rebuilt on every call, so it always matches the stored prompt.
            SetUpHintText(richEntity, value);
        }
    }

    public static void SetUpHintText(RichTextEntity entity, string value)
    {
        if (entity is null)
            return;

        var hintFont = new UdfFont
        {
            Italic = true
        };

        // The hint takes the size of the first run of the first paragraph when that whole chain
        // exists, and otherwise the document font size. The fallback dereferences
        // entity.Value.Font, so Value must be non-null there.
        if (entity.Value?.Paragraphs?.FirstOrDefault()?.Runs?.FirstOrDefault()?.Font?.Size is not null)
        {
            hintFont.Size = entity.Value.Paragraphs.FirstOrDefault().Runs.FirstOrDefault().Font.Size;
        }
        else
        {
            hintFont.Size = entity.Value.Font.Size;
        }

        // The document, its single left-aligned paragraph and its single run all share the one
        // italic font object.
        var hintText = new RichTextDocument
        {
            Font = hintFont,
        };

        var hintParagraph = new RichTextParagraph(TextAlignment.Left)
        {
            Font = hintFont,
        };

        var hintRun = new RichTextRun()
        {
            Font = hintFont,
            Text = value,
        };

        hintParagraph.Runs.Add(hintRun);
        hintParagraph.Font = hintRun.Font;

        hintText.Paragraphs.Add(hintParagraph);

        entity.HintText = hintText;
    }

    public static void SetTemplatePromptOrder(this EntityBase entity, int value)
    {
        var dynamicEntity = entity as EntityWithDynamicProperties;

        // Entities without dynamic properties are ignored silently.
        if (dynamicEntity is null) return;

        dynamicEntity.SetProperty("TEMPLATE_PROMPT_ORDER", value);
    }

    public static int? GetTemplatePromptOrder(this EntityBase source)
    {
        int? value = null;

        var entity = source as EntityWithDynamicProperties;

        // Null means either no dynamic properties or no order stored, which keeps "unset" distinct
        // from an order of 0.
        if (entity is null) return value;

        if (entity.ContainsIntPropertyKey("TEMPLATE_PROMPT_ORDER"))
        {
            return entity.GetIntProperty("TEMPLATE_PROMPT_ORDER");
        }

        return value;
    }

    public static void SetIsTemplatePrimaryPrompt(this EntityBase entity, bool? value)
    {
        // A null value leaves any stored flag unchanged, so this method cannot clear the flag.
        if (value is null) return;

        var dynamicEntity = entity as EntityWithDynamicProperties;

        if (dynamicEntity is null) return;

        dynamicEntity.SetProperty("IS_TEMPLATE_PRIMARY_PROMPT", value.Value);
    }

    public static bool? GetIsTemplatePrimaryPrompt(this EntityBase source)
    {
        bool? value = null;

        var entity = source as EntityWithDynamicProperties;

        if (entity is null) return value;

        if (entity.ContainsBooleanPropertyKey("IS_TEMPLATE_PRIMARY_PROMPT"))
        {
            return entity.GetBoolProperty("IS_TEMPLATE_PRIMARY_PROMPT");
        }

        return value;
    }

    public static bool GetHasPickList(EntityWithDynamicProperties entity)
    {
        var value = false;
        if (entity.ContainsBooleanPropertyKey("HAS_PICKLIST"))
        {
            value = entity.GetBoolProperty("HAS_PICKLIST");
        }
        return value;
    }

    public static void SetHasPickList(EntityWithDynamicProperties entity, bool value)
    {
        entity.SetProperty("HAS_PICKLIST", value);
    }

    public static IDictionary<string, IEnumerable<string>> GetPickList(EntityWithDynamicProperties entity)
    {
        var value = new Dictionary<string, IEnumerable<string>>();
        // Locales are read only when HAS_PICKLIST is true. Example: LOCALE "en|fr", PICKLIST_en
        // "A|B" and PICKLIST_fr "C" give {en: [A, B], fr: [C]}. Empty segments such as "A||B" are
        // dropped.
        if (GetHasPickList(entity))
        {
            var validLocales = entity.GetStringProperty(LOCALE);
            var locales = validLocales.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var locale in locales)
            {
                var valuesString = entity.GetStringProperty(string.Format("PICKLIST_{0}", locale));
                var values = valuesString.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                value[locale] = values.ToList();
            }
        }
        return value;
    }

    public static void SetPickList(EntityWithDynamicProperties entity, IDictionary<string, IEnumerable<string>> value)
    {
        // Storing a non-empty list does not set HAS_PICKLIST, so GetPickList returns nothing until
        // SetHasPickList(entity, true) is called. A locale or value containing '|' would be split
        // into separate entries when read back.
        if (value is not null && value.Count > 0)
        {
            entity.SetProperty(LOCALE, string.Join('|', value.Keys.ToArray()));
            foreach (var key in value.Keys)
            {
                entity.SetProperty(string.Format("PICKLIST_{0}", key), string.Join('|', value[key].ToArray()));
            }
        }
        else
        {
            // Clearing happens only while HAS_PICKLIST is true. The per-locale keys are removed
            // before LOCALE because their names are derived from it.
            if (GetHasPickList(entity))
            {
                if (entity.ContainsStringPropertyKey(LOCALE))
                {
                    var validLocales = entity.GetStringProperty(LOCALE);
                    // Unlike GetPickList, this split keeps empty segments, so an empty LOCALE
                    // yields one removal of "PICKLIST_".
                    var locales = validLocales.Split('|');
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

    public static string GetDefaultImagePath(EntityWithDynamicProperties entity)
    {
        var value = "";
        if (entity.ContainsStringPropertyKey("DEFAULT_IMAGE_PATH"))
        {
            value = entity.GetStringProperty("DEFAULT_IMAGE_PATH");
        }
        return value;
    }

    public static void SetDefaultImagePath(EntityWithDynamicProperties entity, string value)
    {
        entity.SetProperty("DEFAULT_IMAGE_PATH", value);
    }

    public static void SetCenterImageFlag(EntityWithDynamicProperties entity, bool value)
    {
        entity.SetProperty(CENTER_IMAGE_FLAG, value);
    }

    public static void SetMainRatioImageFlag(EntityWithDynamicProperties entity, bool value)
    {
        // Stored under MAINTAIN_ASPECT_RATIO_IMAGE. GetMainRatioImageFlag reads the same key and
        // returns false when it is absent.
        entity.SetProperty("MAINTAIN_ASPECT_RATIO_IMAGE", value);
    }
    public static bool GetMainRatioImageFlag(EntityWithDynamicProperties entity)
    {
        var value = false;
        if (entity.ContainsBooleanPropertyKey("MAINTAIN_ASPECT_RATIO_IMAGE"))
        {
            value = entity.GetBoolProperty("MAINTAIN_ASPECT_RATIO_IMAGE");
        }
        return value;
    }
}
