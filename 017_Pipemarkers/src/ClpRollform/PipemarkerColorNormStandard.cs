/*
 * Holds the pipemarker configuration for one layout standard: dimension tables, content
 * classifications with their color norms, and the current selection of classification and norm.
 * The constructor derives the distinct media widths and the distinct color-norm names, then
 * selects the first classification. SetSelectedColorNorm must come after that, because it searches
 * only the selected classification. The structs and classes below are the records these lists
 * hold.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Linq;

namespace Pipemarkers.ClpRollform
{
    /// <summary>
    /// Color norm (DIN, NACE etc) in pipemarkers with a particular pipemarker dimensions (e.g. imperial)
    /// </summary>
    public class PipemarkerColorNormStandard : INotifyPropertyChanged
    {
        /// <summary>
        /// Pipemarker dimensions (e.g. length, height) based on pipe dimension (e.g. diameter).
        /// </summary>
        public List<StandardPipemarkerDimension> StandardDimensions { get; set; }

        /// <summary>
        /// Filled only by the constructor, from StandardDimensions. It stays null when no standard
        /// dimensions are passed.
        /// </summary>
        public List<double> SymbolAndArrowTapeDimensions { get; set; }
        public List<RollformPipemarkerDimension> RollformDimensions { get; set; }

        /// <summary>
        /// Type of fluid contents (e.g. liquid, vapor) with supported color norms (e.g. ISO, DIN)
        /// </summary>
        public List<PipemarkerClassification> Classifications { get; set; }
        public List<string> PipeContents { get; set; }
        public List<string> SignalWords { get; set; }
        /// <summary>
        /// Set only in the constructor. It stays null when the classification list is empty.
        /// </summary>
        public List<string> ColorNormNames { get; private set; }

        public PipemarkerStandard PipemarkerLayoutStandard { get; set; }

        public PipemarkerClassification SelectedClassification { get; set; }

        public PipemarkerColorNorm SelectedColorNorm { get; set; }

        public List<string> SortedClassifications { get; set; }

        public PipemarkerColorNormStandard(PipemarkerStandard pipemarkerLayoutStandard,
                                List<StandardPipemarkerDimension> standardDimensions,
                                List<RollformPipemarkerDimension> rollformSymbolArrowTapeDimensions,
                                List<PipemarkerClassification> classifications
            )
        {
            PipemarkerLayoutStandard = pipemarkerLayoutStandard;
            StandardDimensions = standardDimensions;
            RollformDimensions = rollformSymbolArrowTapeDimensions;
            Classifications = classifications;
            SortedClassifications = new List<string>();

            if (StandardDimensions != null)
            {
                // Removes duplicate media widths and keeps first-seen order. For example, 25, 25,
                // 50 becomes [25, 50].
                SymbolAndArrowTapeDimensions = (from d in StandardDimensions select d.PipemarkerMediaWidth).Distinct().ToList();
            }

            // Classifications must not be null, because Count would throw. An empty list returns
            // early and leaves SelectedClassification and ColorNormNames null.
            if (Classifications.Count <= 0)
                return;

            SelectedClassification = Classifications.First();

            // Flattens the norms of every classification, so a norm name shared by several
            // classifications appears once.
            ColorNormNames = (from c in Classifications from n in c.ColorNorms select n.Name).Distinct().ToList();
        }

        public void SetSelectedColorNorm(string colorNormStandartName)
        {
            // Throws NullReferenceException if no classification was selected. PipemarkerColorNorm
            // is a struct, so a failed lookup returns a default value with a null Name rather than
            // null.
            SelectedColorNorm = SelectedClassification.ColorNorms.FirstOrDefault(n => n.Name == colorNormStandartName);
            // When no norm matches, a new norm with the requested name and an empty default color
            // scheme is created. A stored norm whose Name is null also ends up here.
            if (SelectedColorNorm.Name == null)
                SelectedColorNorm = new PipemarkerColorNorm(colorNormStandartName, default);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }

    /// <summary>
    /// A value type, so each list element is copied when it is read.
    /// </summary>
    public struct RollformPipemarkerDimension
    {
        public double PipemarkerWidth { get; set; }

        public double PipemarkerMediaWidth { get; set; }

        public double TextHeight { get; set; }

        /// <summary>
        /// Chaining to this() zero-initializes the backing fields, which older C# versions require
        /// before a struct's auto-properties can be assigned.
        /// </summary>
        public RollformPipemarkerDimension(double pipemarkerWidth, double pipemarkerMediaWidth, double textHeight)
            : this()
        {
            PipemarkerWidth = pipemarkerWidth;
            PipemarkerMediaWidth = pipemarkerMediaWidth;
            TextHeight = textHeight;
        }
    }

    public struct PipemarkerColorScheme
    {
        public Color RibbonColor { get; set; }

        public string RibbonColorName { get; set; }

        public Color TapeColor { get; set; }

        public string TapeColorName { get; set; }

        public PipemarkerColorScheme(Color ribbonColor, string ribbonColorName, Color tapeColor, string tapeColorName)
            : this()
        {
            RibbonColor = ribbonColor;
            RibbonColorName = ribbonColorName;
            TapeColor = tapeColor;
            TapeColorName = tapeColorName;
        }

        /// <summary>
        /// Joins the two color names with a slash, for example "Yellow/Black".
        /// </summary>
        public override string ToString()
        {
            return $"{RibbonColorName}/{TapeColorName}";
        }
    }

    /// <summary>
    /// The default value has a null Name. SetSelectedColorNorm uses this to tell that a lookup
    /// failed.
    /// </summary>
    public struct PipemarkerColorNorm
    {
        public string Name { get; set; }

        public PipemarkerColorScheme ColorScheme { get; set; }

        public PipemarkerColorNorm(string name, PipemarkerColorScheme colorScheme)
            : this()
        {
            Name = name;
            ColorScheme = colorScheme;
        }

        public override string ToString()
        {
            return Name;
        }

    }

    public class PipemarkerClassification
    {
        public string ContentsCategory { get; set; }

        public List<string> PipeContents
        {
            get; set;
        }

        public List<PipemarkerColorNorm> ColorNorms { get; set; }

        public PipemarkerColorScheme DefaultColorScheme { get; set; }

        /// <summary>
        /// The chained parameterless constructor does nothing. DefaultColorScheme is not set here
        /// and keeps its default value.
        /// </summary>
        public PipemarkerClassification(string contentsCategory, List<string> pipeContents, List<PipemarkerColorNorm> colorNorms)
            : this()
        {
            ContentsCategory = contentsCategory;
            PipeContents = pipeContents;
            ColorNorms = colorNorms;
        }

        public PipemarkerClassification()
        {
        }

        public override string ToString()
        {
            return ContentsCategory;
        }
    }

    /// <summary>
    /// One row of the standard size table, giving the marker dimensions for a single nominal pipe
    /// size.
    /// </summary>
    public class StandardPipemarkerDimension
    {
        /// <summary>
        /// Nominal size of the pipe
        /// </summary>
        /// <remarks>
        /// Not a number but a string to reflect representation of such
        /// characteristics as inch value instead of millimeters
        /// Also such values as 1/2, 2 1/2, 2 3/4
        /// will be simpler to represent as a string
        /// since not all of them would be supported by decimal values
        /// </remarks>
        public string PipeDiameter { get; set; }

        public double PipemarkerLength { get; set; }

        public double PipemarkerWidth { get; set; }

        public double PipemarkerMediaWidth { get; set; }

        public double TextHeight { get; set; }

        /// <summary>
        /// Parameter order differs from property order: width, media width, length, then text
        /// height.
        /// </summary>
        public StandardPipemarkerDimension(string pipeDiameter, double pipemarkerWidth, double pipemarkerMediaWidth, double pipemarkerLength, double textHeight)
        {
            PipeDiameter = pipeDiameter;
            PipemarkerWidth = pipemarkerWidth;
            PipemarkerMediaWidth = pipemarkerMediaWidth;
            PipemarkerLength = pipemarkerLength;
            TextHeight = textHeight;
        }
    }

}
