/*
 * Rich-text shape for template prompts. Prompt text, the pick-list flag and the pick-list entries
 * are stored on the label entity, which must be a RichTextEntity because every accessor casts it
 * directly. Construction makes empty text drawable and enables multiple lines, and for entities
 * that are not static it styles the hint text.
 */
using System.Collections.Generic;
using System.Drawing;
using CymeNia.UDF;

namespace PE.LabelEditor.Mobile.Shapes
{
    public class TemplateTextShape : RichTextShape, ITemplatePromptShape
    {
        public RichTextEntity RichTextEntity
        {
            get { return (RichTextEntity)LabelEntity; }
        }

        public string PromptText
        {
            get
            {
                return RichTextEntity.GetTemplatePrompt();
            }
            set
            {
                RichTextEntity.SetTemplatePrompt(value);
            }
        }

        public bool HasPickList
        {
            get
            {
                return RichTextEntity.GetHasPickList();
            }
            set
            {
                RichTextEntity.SetHasPickList(value);
            }
        }

        public IDictionary<string, IEnumerable<string>> PickList
        {
            get
            {
                return RichTextEntity.GetPickList();
            }
            set
            {
                RichTextEntity.SetPickList(value);
            }
        }

        public static bool UseRichTextEntityColorForHintText { get; set; }

        public TemplateTextShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            DrawEmptyText = true;

            //template text boxes support >1 line. this is specifically set here
            //because not all users are running the template code
            UdfRichText.DisableMultiLine = false;

            if (!labelEntity.IsStatic())
                UpdateForTemplateRun();
        }

        public void UpdateForTemplateRun()
        {
            // Runs only when the hint text has at least one paragraph. It makes the first run
            // italic and copies the value's alignment to the hint text and to its first paragraph;
            // that paragraph must contain a run.
            if (RichTextEntity.HintText?.Paragraphs?.Count>0)
            {
                RichTextEntity.HintText.Paragraphs[0].Runs[0].Font.Italic = true;
                RichTextEntity.HintText.TextAlignment = RichTextEntity.HintText.Paragraphs[0].TextAlignment=RichTextEntity.Value.TextAlignment;
            }
        }
    }
}
