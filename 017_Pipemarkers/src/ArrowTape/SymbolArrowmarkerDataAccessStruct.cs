using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

namespace Pipemarkers.ArrowTape
{

    /// <summary>
    /// Holds one layout standard's dimensions, classifications and colour norms, and tracks the
    /// classification and colour norm the user has picked.
    /// </summary>
    public class SymbolArrowmarkerColorNormStandard : INotifyPropertyChanged
    {
        public List<StandardSymbolArrowmarkerDimension> StandardDimensions { get; set; }

        public List<double> SymbolAndArrowTapeDimensions { get; set; }

        public List<RollformSymbolArrowmarkerDimension> RollformDimensions { get; set; }

        public List<SymbolArrowmarkerClassification> Classifications { get; set; }

        public List<string> PipeContents { get; set; }

        /// <summary>
        /// Доступные стандарты. 
        /// </summary>
        public List<string> ColorNormNames { get; private set; }

        /// <summary>
        /// Стандарт разметки.
        /// </summary>
        public SymbolArrowmarkerStandard SymbolArrowmarkerLayoutStandard { get; set; }

        /// <summary>
        /// Выбранная классификация.
        /// </summary>
        public SymbolArrowmarkerClassification SelectedClassification { get; set; }

        /// <summary>
        /// Выбранная цветовая норма.
        /// </summary>
        public SymbolArrowmarkerColorNorm SelectedColorNorm { get; set; }

        /// <summary>
        /// Sorted classifications
        /// </summary>
        public List<string> SortedClassifications { get; set; }

        /// <summary>
        /// Classifications must not be null; an empty list leaves SelectedClassification at its
        /// default and ColorNormNames null.
        /// </summary>
        public SymbolArrowmarkerColorNormStandard(SymbolArrowmarkerStandard symbolarrowmarkerLayoutStandard,
            List<StandardSymbolArrowmarkerDimension> standardDimensions,
            List<RollformSymbolArrowmarkerDimension> rollformSymbolArrowTapeDimensions,
            List<SymbolArrowmarkerClassification> classifications)
        {
            SymbolArrowmarkerLayoutStandard = symbolarrowmarkerLayoutStandard;
            StandardDimensions = standardDimensions;
            RollformDimensions = rollformSymbolArrowTapeDimensions;
            Classifications = classifications;
            SortedClassifications = new List<string>();

            // Without standard dimensions SymbolAndArrowTapeDimensions stays null, so callers must
            // check it before use.
            if (StandardDimensions != null)
            {
                // Several dimensions can share a media width, so Distinct keeps each tape width
                // once, in first-seen order.
                SymbolAndArrowTapeDimensions = StandardDimensions.Select(d => d.SymbolArrowmarkerMediaWidth).Distinct().ToList();
            }

            if (Classifications.Count <= 0) return;

            // The first classification is the initial selection, so the order of classifications
            // in the data decides the default.
            SelectedClassification = Classifications.First();
            // A norm name used by several classifications appears once in ColorNormNames.
            ColorNormNames = Classifications.SelectMany(c => c.ColorNorms, (c, n) => n.Name).Distinct().ToList();
        }

        /// <summary>
        /// Picks the norm with the given name from the selected classification, falling back to a
        /// norm with that name and an empty colour scheme.
        /// </summary>
        public void SetSelectedColorNorm(string colorNormStandartName)
        {
            // The norm is a struct, so FirstOrDefault yields a default value with a null Name when
            // nothing matches, rather than null.
            SelectedColorNorm = SelectedClassification.ColorNorms.FirstOrDefault(n => n.Name == colorNormStandartName);
            // A null Name means no norm matched; the replacement keeps the requested name so the
            // selection still shows it.
            if (SelectedColorNorm.Name == null)
                SelectedColorNorm = new SymbolArrowmarkerColorNorm(colorNormStandartName, new SymbolArrowmarkerColorScheme());
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Sizes for roll-form tape: marker width, media width and text height, in the units of the XML
    /// data.
    /// </summary>
    public struct RollformSymbolArrowmarkerDimension
    {
        public double SymbolArrowmarkerWidth { get; set; }

        public double SymbolArrowmarkerMediaWidth { get; set; }

        public double TextHeight { get; set; }

        public RollformSymbolArrowmarkerDimension(double symbolarrowmarkerWidth, double symbolarrowmarkerMediaWidth, double textHeight)
        {
            SymbolArrowmarkerWidth = symbolarrowmarkerWidth;
            SymbolArrowmarkerMediaWidth = symbolarrowmarkerMediaWidth;
            TextHeight = textHeight;
        }
    }

    /// <summary>
    /// Ribbon and tape colours, each with a display name; ToString shows them as "ribbon/tape",
    /// e.g. "White/Blue".
    /// </summary>
    public struct SymbolArrowmarkerColorScheme
    {
        public Color RibbonColor { get; set; }

        public string RibbonColorName { get; set; }

        public Color TapeColor { get; set; }

        public string TapeColorName { get; set; }

        public SymbolArrowmarkerColorScheme(Color ribbonColor, string ribbonColorName, Color tapeColor, string tapeColorName)
        {
            RibbonColor = ribbonColor;
            RibbonColorName = ribbonColorName;
            TapeColor = tapeColor;
            TapeColorName = tapeColorName;
        }

        public override string ToString() => string.Format("{0}/{1}", RibbonColorName, TapeColorName);
    }

    /// <summary>
    /// A named colour norm; as a struct its default has a null Name, which SetSelectedColorNorm
    /// treats as "not found".
    /// </summary>
    public struct SymbolArrowmarkerColorNorm
    {
        public string Name { get; set; }

        public SymbolArrowmarkerColorScheme ColorScheme { get; set; }

        public SymbolArrowmarkerColorNorm(string name, SymbolArrowmarkerColorScheme colorScheme)
        {
            Name = name;
            ColorScheme = colorScheme;
        }

        public override string ToString() => Name;
    }

    /// <summary>
    /// Groups pipe contents under one category with the colour norms that apply to them.
    /// </summary>
    public struct SymbolArrowmarkerClassification
    {
        public string ContentsCategory { get; set; }

        public List<string> PipeContents { get; set; }

        public List<SymbolArrowmarkerColorNorm> ColorNorms { get; set; }

        public SymbolArrowmarkerColorScheme DefaultColorScheme { get; set; }

        /// <summary>
        /// DefaultColorScheme is not set here and keeps its default value.
        /// </summary>
        public SymbolArrowmarkerClassification(string contentsCategory, List<string> pipeContents, List<SymbolArrowmarkerColorNorm> colorNorms)
        {
            ContentsCategory = contentsCategory;
            PipeContents = pipeContents;
            ColorNorms = colorNorms;
        }

        public override string ToString() => ContentsCategory;
    }

    /// <summary>
    /// Name parts of design objects, read through XmlSerializer; the XML must use this root name
    /// and namespace.
    /// </summary>
    [XmlRoot(ElementName = "SymbolArrowmarkerEntitiesNames", Namespace = DefaultXmlNamespace)]
    public class SymbolArrowmarkerEntitiesNames
    {
        /// <summary>
        /// The namespace is only an identifier that must match the namespace in the embedded XML,
        /// not an address that is fetched.
        /// </summary>
        public const string DefaultXmlNamespace = "http://www.bradycorp.com/SymbolArrowmarkerEntitiesNames";

        /// <summary>
        /// Общий префикс имён объектов в дизайне символьной предупредительной разметки.
        /// </summary>
        [XmlAttribute]
        public string CommonNamePrefix { get; set; }

        /// <summary>
        ///  Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая стрелку направленную вправо,на правой стороне ленты.
        /// </summary>
        [XmlAttribute]
        public string SingleRightRightSideArrow { get; set; }

        /// <summary>
        ///  Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая стрелку направленную вправо,на левой стороне ленты.
        /// </summary>
        [XmlAttribute]
        public string SingleRightLeftSideArrow { get; set; }

        /// <summary>
        ///  Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая стрелку направленную влево,на правой стороне ленты.
        /// </summary>
        [XmlAttribute]
        public string SingleLeftRightSideArrow { get; set; }

        /// <summary>
        ///  Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая стрелку направленную влево,на левой стороне ленты.
        /// </summary>
        [XmlAttribute]
        public string SingleLeftLeftSideArrow { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая стрелку, направленную вправо, в правом углу.
        /// </summary>
        [XmlAttribute]
        public string PairedTopRightArrow { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая стрелку направленную влево, в правом углу.
        /// </summary>
        [XmlAttribute]
        public string PairedBottomRightArrow { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая стрелку направленную вправо, в левом углу.
        /// </summary>
        [XmlAttribute]
        public string PairedTopLeftArrow { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая стрелку направленную влево, в левом углу.
        /// </summary>
        [XmlAttribute]
        public string PairedBottomLeftArrow { get; set; }

        /// <summary>
        /// Часть имени текстового объекта в дизайне символьной предупредительной разметки, отображающая первую строчку легенды.
        /// </summary>
        [XmlAttribute]
        public string FirstLegendLine { get; set; }

        /// <summary>
        /// Часть имени текстового объекта в дизайне символьной предупредительной разметки, отображающая вторую строчку легенды.
        /// </summary>
        [XmlAttribute]
        public string SecondLegendLine { get; set; }

        /// <summary>
        /// Часть имени текстового объекта в дизайне символьной предупредительной разметки, отображающая строчку дополнительных  данных.
        /// </summary>
        [XmlAttribute]
        public string SupplementalDataLine { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая первый изображение.
        /// </summary>
        [XmlAttribute]
        public string FirstImage { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая второй изображение.
        /// </summary>
        [XmlAttribute]
        public string SecondImage { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая третий изображение.
        /// </summary>
        [XmlAttribute]
        public string ThirdImage { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая четвертый изображение.
        /// </summary>
        [XmlAttribute]
        public string FourthImage { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая пятый изображение.
        /// </summary>
        [XmlAttribute]
        public string FifthImage { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая шестой изображение.
        /// </summary>
        [XmlAttribute]
        public string SixthImage { get; set; }

        /// <summary>
        /// Часть имени графического объекта в дизайне символьной предупредительной разметки, отображающая рамку вокруг элементов.
        /// </summary>
        [XmlAttribute]
        public string Frame { get; set; }

        /// <summary>
        /// Десериализует xml-данные при помощи XmlSerializer в объект
        /// </summary>
        public static SymbolArrowmarkerEntitiesNames DeserializeSymbolArrowmarkerEntitiesNames()
        {
            // The data is read from a resource embedded in this assembly, so the resource name
            // must match the project's default namespace and folder path.
            var serializer = new XmlSerializer(typeof(SymbolArrowmarkerEntitiesNames));
            var assembly = System.Reflection.Assembly.GetAssembly(typeof(SymbolArrowmarkerEntitiesNames));
            var xsdStream = assembly.GetManifestResourceStream("Pipemarkers.Standards.ArrowTape.SymbolArrowmarkerEntitiesNames.xml");
            // A missing resource gives null instead of an exception, so callers must handle null.
            return xsdStream == null ? null : (SymbolArrowmarkerEntitiesNames)serializer.Deserialize(xsdStream);
        }
    }
}
