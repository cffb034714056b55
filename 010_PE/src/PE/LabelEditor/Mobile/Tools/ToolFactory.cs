/*
 * Maps a shape type ID string to a new tool instance that creates that kind of shape. Matching is
 * by exact string comparison, so an ID must arrive in this uppercase, hyphenated form. Any other
 * string throws an ArgumentException naming it. Each call returns a fresh tool.
 */
using System;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.ExtensionMethods;

namespace PE.LabelEditor.Mobile.Tools
{
    public static class ToolFactory
    {
        public static ITool GetTool(string shapeTypeId)
        {
            switch (shapeTypeId)
            {
                case "9CA4BBBE-7CF5-441B-984D-BF378F122262":
                    return new BarcodeTool();
                case "2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6":
                    return new RectangleTool();
                // This triangle ID is the same one TriangleTool stamps on the entities it creates.
                case "62A6B413-AABA-4BEB-AEDB-157C2D4FC92C":
                    return new TriangleTool();
                case "CFBE4EB0-037B-11DE-8C30-0800200C9A66":
                    return new FreeFormRichTextTool();
                case "7876E665-BDC8-402B-956E-E7C2B93F08B7":
                    return new SealTool();
                // The square, circle and polygon IDs here also select corner-only handles in
                // PolyPolyLineShape.
                case "C01BD149-5545-42E4-B1BA-F1D6A3F9286B":
                    return new SquareTool();
                case "1B5D2F3F-2967-4F5E-89E9-BCC2DEC25FCC":
                    return new ArrowTool();
                case "278185D4-8DD1-4630-A917-D7E67B726543":
                    return new DiamondTool();
                case "B189B123-0199-4ECA-9824-A3EB05D939B4":
                    return new EllipseTool();
                case "91A6BE04-8A46-4D05-8F0B-D96724889881":
                    return new StarTool();
                case "42E4C69D-05E6-4FA1-9935-E4B3BDCD35F6":
                    return new CircleTool();
                case "8AEEC083-B35F-4C2C-8045-579CAD1D234E":
                    return new PolygonTool();
                case "319EB7FC-6DF1-4B24-867E-E1A7C7209921":
                    return new RoundedRectangleTool();
                case "494F4483-C461-42DB-8E0E-29FAEB8DF3E9":
                    return new LineTool();
                case "006A4243-C44E-47D3-86E4-690ADD99A87E":
                    return new ImageTool();
                // A null ID also lands here, since a switch on a null string matches no case; the
                // message then shows an empty ID.
                default:
                    throw new ArgumentException($"Unknown shape type ID {shapeTypeId}.");
            }
        }
    }
}
