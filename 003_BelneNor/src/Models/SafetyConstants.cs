/*
 * Holds fixed string keys for the safety label code. They fall into three groups: names of label
 * elements, keys for values stored on graphic objects, and template file names ending in .BWT.
 */
namespace BelneNor.Models
{
    public static class SafetyConstants
    {
        //Strings Used for viewModel to recall selection
        public const string GraphicHeaderName = "HeaderImage";

        public const string CustomHeaderName = "CustomHeaderText";

        /// <summary>
        /// The value is PictogramArea1, unlike the member name, while the three text names number
        /// the lines LineText1 to LineText3.
        /// </summary>
        public const string SVGName = "PictogramArea1";

        public const string FirstTextName = "LineText1";

        public const string SecondTextName = "LineText2";

        public const string ThirdTextName = "LineText3";

        //Properties used to store data in GraphicsImageObject for Undo/Redo
        public const string SafetySvgFilePathProperty = "SafetySVGFilePathProperty";

        public const string SafetyHeaderFilePathProperty = "SafetyHeaderFilePathProperty";

        public const string SafetyHeaderLanguageKey = "SafetyHeaderLanguageKey";

        public const string SafetyTemplateFileNameKey = "SafetyTemplateFileNameKey";

        public const string SafetyLayoutNameKey = "SafetyLayoutNameKey";

        public const string SafetyHeaderMonochromeKey = "SafetyHeaderMonochromeKey";

        //Strings Used for SafetyTemplates
        public const string M611Template2x4 = "M611SuperTemplate2x4.BWT";

        public const string M611Template2x3 = "M611SuperTemplate2x3.BWT";

        public const string BMP61Template2x4 = "BMP61SuperTemplate2x4.BWT";

        public const string BMP61Template2x3 = "BMP61SuperTemplate2x3.BWT";

        public const string I5300S3700Template2x3Cont = "I5300S3700SuperTemplate2x3Cont.BWT";

        public const string I5300S3700Template3x4Cont = "I5300S3700SuperTemplate3x4Cont.BWT";

        public const string I5300S3700Template4x6Cont = "I5300S3700SuperTemplate4x6Cont.BWT";

        public const string I7500Template3x3Cont = "I7500SuperTemplate3x3Cont.BWT";

        public const string I7500Template4x4Cont = "I7500SuperTemplate4x4Cont.BWT";

        public const string I7500Template4x6Cont = "I7500SuperTemplate4x6Cont.BWT";
    }
}
