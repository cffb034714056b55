/*
 * Maps a label entity type id to the editor shape that displays it. Ids are compared as text,
 * ignoring case, against a fixed list in order, and the first match builds the shape from the
 * entity and label number; most branches also set its ConfigTypeId. Several ids can share one
 * shape class. An entity that matches no id but is a GroupEntity gets an image shape, and anything
 * else yields null.
 */
using System;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Mobile.Shapes.ShapeGroup;

namespace PE.LabelEditor.Mobile.Shapes
{
    /// <summary>
    /// Stateless; each call builds a new shape.
    /// </summary>
    public static class ShapeFactory
    {
        /// <summary>
        /// Type ids are kept as text; each one is compared with the incoming id and, in most
        /// branches, parsed again into the ConfigTypeId set on the new shape.
        /// </summary>
        private const string RectangleEntityConfigTypeId = "2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6";
        /// <summary>
        /// The two line ids build the same LineShape, but each keeps its own ConfigTypeId.
        /// </summary>
        private const string LineEntityConfigTypeId = "013E87E5-604E-4E45-A7A4-F12DCC08DCA3";
        private const string AltLineEntityConfigTypeId = "494F4483-C461-42DB-8E0E-29FAEB8DF3E9";
        /// <summary>
        /// Every id in this polyline block builds a PolyPolyLineShape, and each of those shapes
        /// gets this bezier curve id as its ConfigTypeId whichever id matched.
        /// </summary>
        private const string PolyPolyLine_BezierCurveConfigTypeId = "3ED3AD31-8011-4D20-B127-51BC56A0BED3";
        private const string PolyPolyLine_DiagonalArrowConfigTypeId = "62A6B413-AABA-4BEB-AEDB-157C2D4FC92C";
        private const string PolyPolyLine_RepeatingArrowsLineConfigTypeId = "91A6BE04-8A46-4D05-8F0B-D96724889881";
        private const string PolyPolyLine_RepeatingArrowsLineFlippedConfigTypeId = "7876E665-BDC8-402B-956E-E7C2B93F08B7";
        private const string PolyPolyLine_RepeatingArrowHeadedCurveConfigTypeId = "DED16C30-0089-450D-A63A-9FFCB1DDE14E";
        private const string PolyPolyLine_RepeatingArrowHeadedCurveFlippedConfigTypeId = "DB2F95AB-B60D-4708-A8B3-2D4D35C5429D";
        private const string PolyPolyLine_SpiralLineConfigTypeId = "1B5D2F3F-2967-4F5E-89E9-BCC2DEC25FCC";
        private const string PolyPolyLine_VerticalLineConfigTypeId = "E1C551BA-305D-4561-8DED-171ECCD97F23";
        private const string PolyPolyLine_HorizontalLineConfigTypeId = "278185D4-8DD1-4630-A917-D7E67B726543";
        private const string PolyPolyLine_BlueBarLeftConfigTypeId = "319EB7FC-6DF1-4B24-867E-E1A7C7209921";
        private const string PolyPolyLine_BlueBarCentreConfigTypeId = "C01BD149-5545-42E4-B1BA-F1D6A3F9286B";
        private const string PolyPolyLine_BlueBarRightConfigTypeId = "8AEEC083-B35F-4C2C-8045-579CAD1D234E";
        private const string PolyPolyLine_RedSquareBracketConfigTypeId = "42E4C69D-05E6-4FA1-9935-E4B3BDCD35F6";
        private const string PolyPolyLine_RedSquareBracketFlippedConfigTypeId = "B189B123-0199-4ECA-9824-A3EB05D939B4";
        private const string PolyPolyLine_RightAngleArrowConfigTypeId = "77B2DA73-1FC1-4B19-BF01-D6AA30F42A6D";
        /// <summary>
        /// Both this id and the editable text id build a TextartShape stamped with this id.
        /// </summary>
        private const string TextArtConfigTypeId = "B12C7FD5-363B-4FFB-88FC-DA3EBA36F919";
        private const string EditableTextConfigTypeId = "220D10C6-7113-4949-AE8E-EEB6ABA03A37";
        private const string RichTextConfigTypeId = "CFBE4EB0-037B-11DE-8C30-0800200C9A66";
        private const string CaptionTemplateEntityConfigTypeId = "F69D13A3-48FB-4ABB-97D5-64414CC15B2B";
        private const string PictureShapeConfigTypeId = "006A4243-C44E-47D3-86E4-690ADD99A87E";
        /// <summary>
        /// Matches build a TemplateImageShape, on which this factory sets no ConfigTypeId.
        /// </summary>
        private const string PictureShapeTemplateConfigTypeId = "A01C2EE7-92DC-4E37-B440-D677516414B1";
        private const string BarcodeConfigTypeId = "9CA4BBBE-7CF5-441B-984D-BF378F122262";
        /// <summary>
        /// Matches build a SelectionShape with no entity and no ConfigTypeId.
        /// </summary>
        private const string SelectionConfigTypeId = "F0973C26-279E-4BC4-9CC6-254507DC102B";
        /// <summary>
        /// Never compared with the incoming id; it is only set on shapes built for group entities.
        /// </summary>
        private const string GroupPictureConfigTypeId = "71240D61-B38D-4DC4-92BB-25AA34E9F5ED";

        /// <summary>
        /// Guid.Parse throws on text that is not a GUID, so bad input fails before any comparison;
        /// valid text goes on to the Guid overload.
        /// </summary>
        public static IShape GetShape(string labelEntityTypeId, EntityBase labelEntity, int labelNumber)
        {
            return GetShape(Guid.Parse(labelEntityTypeId), labelEntity, labelNumber);
        }

        /// <summary>
        /// Guid.ToString yields lower-case hex, so only the OrdinalIgnoreCase comparison lets it
        /// match the upper-case constants. The checks run top to bottom, return on the first hit
        /// and each compare a freshly formatted string. The entity itself is not inspected until
        /// every id has failed.
        /// </summary>
        public static IShape GetShape(Guid labelEntityTypeId, EntityBase labelEntity, int labelNumber)
        {
            // rectangle
            if (string.Compare(labelEntityTypeId.ToString(), RectangleEntityConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0)
                return new RectangleShape(labelEntity, labelNumber){ConfigTypeId = new Guid(RectangleEntityConfigTypeId)};
            // line
            if (string.Compare(labelEntityTypeId.ToString(), LineEntityConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0)
                return new LineShape(labelEntity, labelNumber){ConfigTypeId = new Guid(LineEntityConfigTypeId)}; 
            //another type of line/arrow
            if (string.Compare(labelEntityTypeId.ToString(), AltLineEntityConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0)
                return new LineShape(labelEntity, labelNumber){ConfigTypeId = new Guid(AltLineEntityConfigTypeId)};
            //bezier curve
            if(string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_BezierCurveConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_DiagonalArrowConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_RepeatingArrowsLineConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_RepeatingArrowsLineFlippedConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_RepeatingArrowHeadedCurveConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_RepeatingArrowHeadedCurveFlippedConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_SpiralLineConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_VerticalLineConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_HorizontalLineConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_BlueBarLeftConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_BlueBarCentreConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_BlueBarRightConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_RedSquareBracketConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_RedSquareBracketFlippedConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(labelEntityTypeId.ToString(), PolyPolyLine_RightAngleArrowConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0
                )
                return new PE.LabelEditor.Mobile.Shapes.PolyPolyLineShape(labelEntity, labelNumber){ConfigTypeId = new Guid(PolyPolyLine_BezierCurveConfigTypeId)};
            //Imagetext/EditableTextShape/Textblock
            if (string.Compare(labelEntityTypeId.ToString(), TextArtConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(labelEntityTypeId.ToString(), EditableTextConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0)
                return new TextartShape(labelEntity, labelNumber){ConfigTypeId = new Guid(TextArtConfigTypeId)};
            //RichText
            if (string.Compare(labelEntityTypeId.ToString(), RichTextConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0)
                return new RichTextShape(labelEntity, labelNumber){ConfigTypeId = new Guid(RichTextConfigTypeId)};
            //TemplateText
            if (string.Compare(labelEntityTypeId.ToString(), CaptionTemplateEntityConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0)
                return new TemplateTextShape(labelEntity, labelNumber){ConfigTypeId = new Guid(CaptionTemplateEntityConfigTypeId)};
            //Picture
            if (string.Compare(labelEntityTypeId.ToString(), PictureShapeConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0) 
                return new ImageShape(labelEntity, labelNumber){ConfigTypeId = new Guid(PictureShapeConfigTypeId)};
            //PictureTemplate
            if (string.Compare(labelEntityTypeId.ToString(), PictureShapeTemplateConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0)
                return new TemplateImageShape(labelEntity, labelNumber);
            // barcode
            if (string.Compare(labelEntityTypeId.ToString(), BarcodeConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0)
                return new BarcodeShape(labelEntity, labelNumber){ConfigTypeId = new Guid(BarcodeConfigTypeId)};
            // After the selection id, the entity's own type is checked: a GroupEntity becomes an
            // ImageShape stamped with the group picture id.
            if (string.Compare(labelEntityTypeId.ToString(), SelectionConfigTypeId, StringComparison.OrdinalIgnoreCase) == 0)
                return new SelectionShape(null, labelNumber);
            // group
            if (labelEntity is GroupEntity)
                return new ImageShape(labelEntity, labelNumber){ConfigTypeId = new Guid(GroupPictureConfigTypeId)};

            // Reached when no id matched and the entity is not a group, a null entity included, so
            // callers must handle a null shape.
            return null;
        }
    }
}
