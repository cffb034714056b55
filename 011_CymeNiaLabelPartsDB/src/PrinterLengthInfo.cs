using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CymeNia.LabelPartsDB
{
    /// <summary>
    /// Represents settings specific to each printer model that 
    /// determine printer function based on job length.
    /// </summary>
    public class PrinterLengthInfo
    {
        /// <summary>
        /// Gets or sets the minimum length.
        /// </summary>
        public double MinLength { get; set; }


        /// <summary>
        /// Gets or sets the maximum length.
        /// </summary>
        public double MaxLength { get; set; }


        /// <summary>
        /// Gets or sets the maximum width in inches.
        /// </summary>
        public double MaxWidth { get; set; }


        /// <summary>
        /// Gets or sets the maximum cut length in inches.
        /// </summary>
        public double MaxCutLength { get; set; }


        /// <summary>
        /// Gets or sets the x-axis units of distance.
        /// </summary>
        public int xUPI { get; set; }


        /// <summary>
        /// Gets or sets the y-axis units of distance.
        /// </summary>
        public int yUPI { get; set; }


        /// <summary>
        /// Gets or sets the printer name associated with the printing restraint settings.
        /// </summary>
        public string Name { get; set; }
        
        
        /// <summary>
        /// Gets or sets the header value in dots.
        /// </summary>
        /// <remarks>The value specified here must be > = 0.</remarks>
        public int Header { get; set; }


        /// <summary>
        /// Gets or sets the trailer value in dots.
        /// </summary>
        /// <remarks>The value specified here must be > = 0.</remarks>
        public int Trailer { get; set; }


        /// <summary>
        /// Gets or sets the location of first dot in dots.
        /// </summary>
        /// <remarks>The value specified here must be > = 0.</remarks>
        public int LocationOfFirstDotFromDatumEdge { get; set; }

        public enum DatumEdgeLocationEnum
        {
            Left = 0,
            Right,
            Center
        };

        /// <summary>
        /// Gets or sets where the first dot is in relative to the edge of the printable tape area. 
        /// </summary>
        public DatumEdgeLocationEnum DataEdgeLocation { get; set; }


        /// <summary>
        /// Gets or sets the printable width.
        /// </summary>
        public int PrintableWidth { get; set; }


        /// <summary>
        /// Gets or sets the non-continuous offset in X.
        /// </summary>
        public int NonContinuousOffsetX { get; set; }


        /// <summary>
        /// Gets or sets the non-continuous offset in Y.
        /// </summary>
        public int NonContinuousOffsetY { get; set; }



        /// <summary>
        /// Loads data from the specified XML node.
        /// </summary>
        /// <param name="node">XML node as defined in the standard library file.</param>
        public void LoadFromXml(XElement node)
        {
            // Name is read from an attribute, but SaveToXml writes it as a child element, so
            // output from SaveToXml cannot be fed back into this method unchanged.
            Name = node.Attribute("Name").Value;

            // xUPI, yUPI and the three page extents are required; a missing element throws
            // NullReferenceException and a malformed number throws FormatException, both before
            // any optional field is touched.
            xUPI = Int32.Parse(node.Element("xUPI").Value, CultureInfo.InvariantCulture);
            yUPI = Int32.Parse(node.Element("yUPI").Value, CultureInfo.InvariantCulture);

            XElement pageSizeExtentsEle = node.Element("PageSizeExtents");
            {
                // The XML element is MaxMonoLength but it fills MaxLength; renaming either side
                // breaks loading of existing library files.
                MaxLength = Double.Parse(pageSizeExtentsEle.Element("MaxMonoLength").Value, CultureInfo.InvariantCulture);
                MinLength = Double.Parse(pageSizeExtentsEle.Element("MinLength").Value, CultureInfo.InvariantCulture);
                MaxCutLength = Double.Parse(pageSizeExtentsEle.Element("MaxCutLength").Value, CultureInfo.InvariantCulture);

                // Everything in this block is optional: any exception here is swallowed, so fields
                // already assigned keep their new values and the rest keep their previous ones.
                try
                {
                    XElement maxWidthEle = pageSizeExtentsEle.Element("MaxWidth");
                    // When MaxWidth is absent the property keeps whatever value it had before,
                    // which is 0 on a new instance.
                    if (maxWidthEle != null)
                        MaxWidth = Double.Parse(maxWidthEle.Value, CultureInfo.InvariantCulture);

                    //The CertText file doesn't have this entry in the "extents" tag.
                    if (pageSizeExtentsEle.Element("Header") != null)
                    {
                        // Presence of Header is taken to mean the whole group is present; if a
                        // later element is missing, the earlier fields stay set and the later ones
                        // are left unchanged.
                        Header = Int32.Parse(pageSizeExtentsEle.Element("Header").Value, CultureInfo.InvariantCulture);
                        Trailer = Int32.Parse(pageSizeExtentsEle.Element("Trailer").Value, CultureInfo.InvariantCulture);
                        LocationOfFirstDotFromDatumEdge = Int32.Parse(pageSizeExtentsEle.Element("LocationOfFirstDotFromDatumEdge").Value, CultureInfo.InvariantCulture);
                        PrintableWidth = Int32.Parse(pageSizeExtentsEle.Element("PrintableWidth").Value, CultureInfo.InvariantCulture);
                        NonContinuousOffsetX = Int32.Parse(pageSizeExtentsEle.Element("NonContinuousOffsetX").Value, CultureInfo.InvariantCulture);
                        NonContinuousOffsetY = Int32.Parse(pageSizeExtentsEle.Element("NonContinuousOffsetY").Value, CultureInfo.InvariantCulture);

                        var datumEdgeLocation = pageSizeExtentsEle.Element("DatumEdgeLocation").Value;
                        switch (datumEdgeLocation)
                        {
                            case "Left":
                                DataEdgeLocation = DatumEdgeLocationEnum.Left;
                                break;
                            case "Right":
                                DataEdgeLocation = DatumEdgeLocationEnum.Right;
                                break;
                            case "Center":
                                DataEdgeLocation = DatumEdgeLocationEnum.Center;
                                break;
                            // Unknown or differently cased values fall back to Left rather than
                            // failing.
                            default:
                                DataEdgeLocation = DatumEdgeLocationEnum.Left;
                                break;
                        }

                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds a standalone UTF-8 document with a PrinterInfo root and one PrinterLengthInfo
        /// child holding the fields written by SaveToXml.
        /// </summary>
        public string GetBasicDataXmlString()
        {
            XElement printerInfo = new XElement("PrinterInfo");
            printerInfo.SetAttributeValue("FileSchemaVersion", "1.0");

            XDocument doc = new XDocument(new XDeclaration("1.0", "UTF-8", "true"), printerInfo);
            XElement printerLengthInfoElem = new XElement("PrinterLengthInfo");
            printerInfo.Add(printerLengthInfoElem);
            SaveToXml(printerLengthInfoElem);

            string xmlString;
            // StringWriter reports UTF-16, so the saved declaration may not say UTF-8 despite the
            // XDeclaration.
            using (TextWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                doc.Save(writer);
                xmlString = writer.ToString();
            }

            return xmlString;
        }

        /// <summary>
        /// Writes only the dot-based offsets, the UPI values and Name; the length and width
        /// extents, DataEdgeLocation and the PageSizeExtents wrapper are not written, so
        /// LoadFromXml cannot read this output back.
        /// </summary>
        public void SaveToXml(XElement parentNode)
        {
            XElement newElement;

            newElement = new XElement("Header", Header);
            parentNode.Add(newElement);

            newElement = new XElement("Trailer", Trailer);
            parentNode.Add(newElement);

            newElement = new XElement("LocationOfFirstDotFromDatumEdge", LocationOfFirstDotFromDatumEdge);
            parentNode.Add(newElement);

            newElement = new XElement("PrintableWidth", PrintableWidth);
            parentNode.Add(newElement);

            newElement = new XElement("NonContinuousOffsetX", NonContinuousOffsetX);
            parentNode.Add(newElement);

            newElement = new XElement("NonContinuousOffsetY", NonContinuousOffsetY);
            parentNode.Add(newElement);

            newElement = new XElement("xUPI", xUPI);
            parentNode.Add(newElement);
            
            newElement = new XElement("yUPI", yUPI);
            parentNode.Add(newElement);

            // A null Name produces an empty element.
            newElement = new XElement("Name", Name);
            parentNode.Add(newElement);
        }
    }
}
