using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using Microsoft.Maui.Graphics;

using PE.PrinterServices;
using PE.Renderers;

using CymeNia.Common;
using CymeNia.LabelPartsDB;

namespace PE.Printing;

/// <summary>
/// Class that contains all of the options necessary for printing
/// including printer name, drawing mode, any quality options,
/// label saver options, # of copies, etc.  This class basically
/// encapulates the options a user might set in the print dialogs in the UI.
/// </summary>
public class PrintOptions : INotifyPropertyChanged, ICloneable
{
  /// <summary>
  /// Gets or sets the printer that will be used for this print job
  /// </summary>
  public IPrinter SelectedPrinter
  {
    get => m_selectedPrinter;
    set
    {
      m_selectedPrinter = value;
      NotifyPropertyChanged();
    }
  }
  private IPrinter m_selectedPrinter = null;

  /// <summary>
  /// Contains the indicator if the print output will be
  /// sent to a file, instead of the printer
  /// </summary>
  public bool PrintToFile
  {
    get => m_printToFile;
    set
    {
      m_printToFile = value;
      NotifyPropertyChanged();
    }
  }
  private bool m_printToFile;

  /// <summary>
  /// Contains the name of the file to save XLP print output to, if PrintToFile is set.
  /// </summary>
  public string PrintFileName
  {
    get => m_printFileName;
    set
    {
      m_printFileName = value;
      NotifyPropertyChanged();
    }
  }
  private string m_printFileName;

  /// <summary>
  /// The name of the application that is requesting the print
  /// </summary>
  public string PrintJobCreator
  {
    get => m_printJobCreator;
    set
    {
      m_printJobCreator = value;
      NotifyPropertyChanged();
    }
  }

  /// <summary>
  /// The job client ID... date & time instead of a unique int that K900Apps uses.
  /// can be anything really
  /// </summary>
  public string PrintJobClientId
  {
    get => m_printJobClientId;
    set
    {
      m_printJobClientId = value;
      NotifyPropertyChanged();
    }
  }
  private string m_printJobClientId;
  private string m_printJobCreator = "ELM";

  /// <summary>
  /// The drawing mode to use when generating XLP data
  /// </summary>
  public DrawMode DrawMode
  {
    get => m_drawMode;
    set
    {
      m_drawMode = value;
      NotifyPropertyChanged();
    }
  }
  private DrawMode m_drawMode = DrawMode.Monochrome;

  /// <summary>
  /// The color type to use when print full color data
  /// </summary>
  public ColorType ColorType
  {
    get => m_colorType;
    set
    {
      m_colorType = value;
      NotifyPropertyChanged();
    }
  }
  private ColorType m_colorType = ColorType.PrinterBest;

  /// <summary>
  /// The quality selected for process color printing
  /// </summary>
  public int ColorQuality
  {
    get => m_colorQuality;
    set
    {
      m_colorQuality = value;
      NotifyPropertyChanged();
    }
  }
  private int m_colorQuality = 0;

  public int PageMaxColorCount
  {
    get => m_pageMaxColorCount;
    set
    {
      m_pageMaxColorCount = value;
      NotifyPropertyChanged();
    }
  }
  private int m_pageMaxColorCount = 0;

  /// <summary>
  /// Whether to use the settings defined on the printer or override them
  /// </summary>
  public bool PostPrintUsePrinterSettings
  {
    get => m_usePrinterSettings;
    set
    {
      m_usePrinterSettings = value;
      NotifyPropertyChanged();
    }
  }
  private bool m_usePrinterSettings = false;

  /// <summary>
  /// The row number after which the infeed should be cut
  /// </summary>
  public int PostPrintCutAfterRowValue
  {
    get => m_cutAfterRow;
    set
    {
      m_cutAfterRow = value;
      NotifyPropertyChanged();
    }
  }
  /// <summary>
  /// Only read by UserPostPrintOperation when EndOfJobCutOption is PartialCutAfterLabelRow.
  /// </summary>
  private int m_cutAfterRow = 2;

  /// <summary>
  /// String indicating the PostPrintOperation the user wants to send to the printer.
  /// </summary>
  public string UserPostPrintOperation
  {
    // Always derived from the properties below; "SetByPrinter" takes precedence over any cut
    // option. A partial cut after a label row gives "Cut;4;" plus the row, e.g. row 2 gives
    // "Cut;4;2". Every other option gives "Cut;" plus its numeric enum value.
    get => PostPrintUsePrinterSettings
              ? "SetByPrinter"
              : EndOfJobCutOption == EndOfJobCutOption.PartialCutAfterLabelRow
                   ? "Cut;4;" + (PostPrintCutAfterRowValue).ToString()
                   : "Cut;" + (int)EndOfJobCutOption;
  }

  /// <summary>
  /// Which type of cut the printer should make at the end of the job
  /// </summary>
  public EndOfJobCutOption EndOfJobCutOption
  {
    get => m_endOfJobCutOption;
    set
    {
      m_endOfJobCutOption = value;
      NotifyPropertyChanged();
    }
  }
  private EndOfJobCutOption m_endOfJobCutOption = EndOfJobCutOption.FullCut;

  /// <summary>
  /// Gets or sets how much to adjust the print out.  Will move the printout
  /// horizontally along the X-axis if the value is positive the data
  /// will be sent further into the print head
  /// </summary>
  public double PrintAdjustmentHorizontal
  {
    get => m_printAdjustmentHorizontal;
    set
    {
      m_printAdjustmentHorizontal = value;
      NotifyPropertyChanged();
    }
  }
  private double m_printAdjustmentHorizontal = 0.0;

  /// <summary>
  /// Gets or sets how much to adjust the print our.  Will move the printout
  /// verically (Y-axis) if the value is positive the data will be sent further
  /// into the print head
  /// </summary>
  public double PrintAdjustmentVertical
  {
    get => m_printAdjustmentVertical;
    set
    {
      m_printAdjustmentVertical = value;
      NotifyPropertyChanged();
    }
  }
  private double m_printAdjustmentVertical = 0.0;

  /// <summary>
  /// Gets or sets whether all, some or no labels will be printed in this job
  /// </summary>
  public LabelsToPrint LabelsToPrint
  {
    get => m_labelsToPrint;
    set
    {
      m_labelsToPrint = value;
      NotifyPropertyChanged();
    }
  }
  private LabelsToPrint m_labelsToPrint = LabelsToPrint.AllLabels;

  /// <summary>
  /// Gets or sets whether labels will start printing in either normal
  /// or reverse order
  /// </summary>
  public bool PrintLabelsInReverse
  {
    get => m_printLabelsInReverse;
    set
    {
      m_printLabelsInReverse = value;
      NotifyPropertyChanged();
    }
  }
  private bool m_printLabelsInReverse = false;

  /// <summary>
  /// Gets or sets how the copies are to be printed, either defined by the
  /// value saved in the UDF label file or by a user defined number of copies.
  /// </summary>
  public CopiesToPrint CopiesToPrint
  {
    get => m_copiesToPrint;
    set
    {
      m_copiesToPrint = value;
      NotifyPropertyChanged();
    }
  }
  private CopiesToPrint m_copiesToPrint = CopiesToPrint.UdfLabelCopies;

  public bool UseRowCopies { get; set; } = false;

  /// <summary>
  /// Determines if the copies will be printed by label, or by printing the
  /// copies as requested, and then generating the next label from the cymenia
  /// </summary>
  public bool Collate
  {
    get => collate;
    set
    {
      collate = value;
      NotifyPropertyChanged();
    }
  }
  private bool collate = false;

  /// <summary>
  /// Determines whether the printer will automatically start printing.
  /// When false, the user will have to physically press the blue start button
  /// to begin printing. Same for saving data to the printer.
  /// </summary>
  public bool AutoPrint
  {
    get => autoPrint;
    set
    {
      autoPrint = value;
      NotifyPropertyChanged();
    }
  }
  private bool autoPrint = true;

  /// <summary>
  /// Gets or sets how many copies of each label to print
  /// </summary>
  public int LabelCopies
  {
    get => m_labelCopies;
    set
    {
      m_labelCopies = value;
      NotifyPropertyChanged();
    }
  }
  private int m_labelCopies = 1;

  /// <summary>
  /// Gets or sets how many copies of each label to print
  /// </summary>
  public int UdfLabelCopies
  {
    get => m_udfLabelCopies;
    set
    {
      // Unlike the other setters, this one raises PropertyChanged only when the value actually
      // changes.
      if (m_udfLabelCopies != value)
      {
        m_udfLabelCopies = value;
        NotifyPropertyChanged();
      }
    }
  }
  private int m_udfLabelCopies = 1;

  /// <summary>
  /// Gets or sets the side of the label to that will be printed
  /// </summary>
  public SideToPrint SideToPrint
  {
    get => m_sideToPrint;
    set
    {
      m_sideToPrint = value;
      NotifyPropertyChanged();
    }
  }
  private SideToPrint m_sideToPrint = SideToPrint.Side1;

  /// <summary>
  /// The way in which the second side of the label will be printed
  /// either standard or reverse
  /// </summary>
  public Side2PrintType PrintSide2As
  {
    get => m_printSide2As;
    set
    {
      m_printSide2As = value;
      NotifyPropertyChanged();
    }
  }
  private Side2PrintType m_printSide2As = Side2PrintType.Standard;

  /// <summary>
  /// Get or sets the value indicating if the same data should be used when pringing the 
  /// second side of the label
  /// </summary>
  public bool DuplicateDataOnSecondSide
  {
    get => m_duplicateDataOnSecondSide;
    set
    {
      m_duplicateDataOnSecondSide = value;
      NotifyPropertyChanged();
    }
  }
  private bool m_duplicateDataOnSecondSide = false;

  /// <summary>
  /// Gets or sets the row to use when block printing or sheet printing
  /// </summary>
  public int LabelSaverRow
  {
    get => m_labelSaverRow;
    set
    {
      m_labelSaverRow = value;
      NotifyPropertyChanged();
    }
  }
  private int m_labelSaverRow = 1;

  /// <summary>
  /// Gets or sets the column to use when block printing or sheet printing
  /// </summary>
  public int LabelSaverCol
  {
    get => m_labelSaverCol;
    set
    {
      m_labelSaverCol = value;
      NotifyPropertyChanged();
    }
  }
  private int m_labelSaverCol = 1;

  /// <summary>
  /// Gets or sets the print ranges to use when printing custom ranges
  /// </summary>
  public ObservableCollectionEx<PrintRange> PrintRanges => m_printRanges;
  /// <summary>
  /// This collection is read-only and created once, so listeners bound to it stay valid; edit its
  /// contents in place.
  /// </summary>
  private readonly ObservableCollectionEx<PrintRange> m_printRanges = new ObservableCollectionEx<PrintRange>();

  /// <summary>
  /// Gets or sets the total number of labels that will be printed if not using ranges
  /// </summary>
  public int TotalLabelCount
  {
    get => m_totalLabelCount;
    set
    {
      m_totalLabelCount = value;
      NotifyPropertyChanged();
    }
  }
  private int m_totalLabelCount = 1;

  /// <summary>
  /// Gets the count of all labels in the ranges collection
  /// </summary>
  public int RangeTotals
  {
    get
    {
      int total = 0;
      foreach (PrintRange prange in m_printRanges)
      {
        total += prange.Subtotal;
      }

      return total;
    }
  }

  /// <summary>
  /// Returns the total number of labels that will be printed, whether it
  /// be from the range total or whether from the totalLabelCount member
  /// </summary>
  public int TotalPrintedLabelCount
  {
    get
    {
      int total = 0;

      // This getter reads SelectedPrinter.PrinterInfo and, in one branch, LabelPartInfo without
      // null checks, so both must be set before it is read.
      switch (m_labelsToPrint)
      {
        case LabelsToPrint.AllLabels:
          if (CopiesToPrint == CopiesToPrint.UserLabelCopies)
          {
            // When the printer handles copies itself, each label is counted once; otherwise the
            // user's copy count multiplies the total.
            int iCount = SelectedPrinter.PrinterInfo.SupportsCopiesAndCollating ? 1 : m_labelCopies;

            // With a slit sleeve and row copies, labels are rounded up to whole rows. For example,
            // 5 labels on a 2-column sheet give 3 images, so 1 copy prints 6 labels.
            if (LabelPartInfo.IsSlitSleeve && UseRowCopies)
            {
              var colCount = LabelPartInfo.ColumnsPerSheet;
              var imageCount = (int)Math.Ceiling((double)m_totalLabelCount / (double)colCount);
              total = (imageCount * iCount) * colCount;
            }
            else
            {
              total = iCount * m_totalLabelCount;
            }
          }
          else
            total = UdfLabelCopies;
          break;
        case LabelsToPrint.SelectedLabels:
        case LabelsToPrint.Ranges:
          // Range subtotals already include copies. When the printer does copies itself, the sum
          // is divided by LabelCopies. Integer division truncates, and LabelCopies must not be
          // zero.
          total = RangeTotals;

          if (SelectedPrinter.PrinterInfo.SupportsCopiesAndCollating)
          {
            total /= m_labelCopies;
          }
          break;
        default:
          break;
      }

      return total;
    }
  }

  /// <summary>
  /// The name of the print job.
  /// </summary>
  public string DocumentName
  {
    get => m_documentName;
    set
    {
      m_documentName = value;
      NotifyPropertyChanged();
    }
  }
  private string m_documentName = "Label Print Document";

  /// <summary>
  /// The LabelPartInfo for the label that will be printed
  /// </summary>
  public CymeNia.LabelPartsDB.LabelPartInfo LabelPartInfo
  {
    get => m_labelPartInfo;
    set
    {
      m_labelPartInfo = value;
      NotifyPropertyChanged();
    }
  }
  private LabelPartInfo m_labelPartInfo = null;

  /// <summary>
  /// Custom ribbon color string for the label currently being printed if part of
  /// the loaded label file.
  /// </summary>
  public Collection<Color> RibbonColors
  {
    get => m_ribbonColors;
    set
    {
      m_ribbonColors = value;
      NotifyPropertyChanged();
    }
  }
  private Collection<Color> m_ribbonColors = null;

  public object Tag { get; set; }
  /// <summary>
  /// Gets or sets whether or not the label should be mirrored
  /// </summary>
  public bool MirrorPrint
  {
    get => m_mirrorPrint;
    set
    {
      m_mirrorPrint = value;
      NotifyPropertyChanged();
    }
  }
  private bool m_mirrorPrint = false;

  public bool? DontPrintTrailer
  {
    get => m_dontPrintTrailer;
    set
    {
      m_dontPrintTrailer = value;
      NotifyPropertyChanged();
    }
  }
  private bool? m_dontPrintTrailer = null;

  /// <summary>
  /// Indicates whether the data should be stored to the printer
  /// </summary>
  public bool StoreToPrinter { get; set; } = false;

  /// <summary>
  /// Gets or sets the SubstratePart that the user selects in the print dialogs
  /// </summary>
  public string SubstratePart { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the string containing which pages to print
  /// </summary>
  public string PrintRangeString { get; set; }

  #region INotifyPropertyChanged

  public event PropertyChangedEventHandler PropertyChanged;
  protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
  #endregion

  /// <summary>
  /// The explicit interface implementation forwards to the typed Clone so both paths copy the same
  /// fields.
  /// </summary>
  object ICloneable.Clone()
  {
    return Clone();
  }

  /// <summary>
  /// Creates a new PrintOptions object containing the same data as the
  /// original
  /// </summary>
  /// <returns></returns>
  public PrintOptions Clone()
  {
    // Fields are mostly set directly, so the clone raises no PropertyChanged events while it is
    // built. ColorType, ColorQuality, LabelPartInfo and RibbonColors go through setters, but
    // nothing can be subscribed to the new object yet.
    PrintOptions po = new PrintOptions();

    if (LabelPartInfo != null)
      po.LabelPartInfo = LabelPartInfo.Clone();

    // The ribbon colour collection is shared with the clone, not copied, so changes to its
    // contents show up in both objects.
    if (RibbonColors != null)
      po.RibbonColors = RibbonColors;

    po.ColorType = ColorType;
    po.ColorQuality = ColorQuality;
    po.m_selectedPrinter = this.m_selectedPrinter;
    po.m_printToFile = this.m_printToFile;
    po.m_printFileName = this.m_printFileName;
    po.m_printJobCreator = this.m_printJobCreator;
    po.m_printJobClientId = this.m_printJobClientId;
    po.m_drawMode = this.m_drawMode;
    po.m_printAdjustmentHorizontal = this.m_printAdjustmentHorizontal;
    po.m_printAdjustmentVertical = this.m_printAdjustmentVertical;
    po.m_labelsToPrint = this.m_labelsToPrint;
    po.m_printLabelsInReverse = this.m_printLabelsInReverse;
    po.m_copiesToPrint = this.m_copiesToPrint;
    po.m_labelCopies = this.m_labelCopies;
    po.m_sideToPrint = this.m_sideToPrint;
    po.m_printSide2As = this.m_printSide2As;
    po.m_duplicateDataOnSecondSide = this.m_duplicateDataOnSecondSide;
    po.m_labelSaverRow = this.m_labelSaverRow;
    po.m_labelSaverCol = this.m_labelSaverCol;

    // Each range is cloned so that editing a range in the copy leaves the original's ranges
    // untouched.
    foreach (PrintRange pr in m_printRanges)
      po.m_printRanges.Add(pr.Clone());

    // PageMaxColorCount, UdfLabelCopies, DontPrintTrailer and Tag are not copied here, so these
    // keep their defaults in the clone. Tag is the exception only when it is ICloneable.
    po.m_totalLabelCount = this.m_totalLabelCount;
    po.m_documentName = this.m_documentName;
    po.collate = this.collate;
    po.UseRowCopies = this.UseRowCopies;
    po.m_endOfJobCutOption = m_endOfJobCutOption;
    po.m_usePrinterSettings = m_usePrinterSettings;
    po.m_cutAfterRow = m_cutAfterRow;
    po.m_mirrorPrint = m_mirrorPrint;
    po.StoreToPrinter = StoreToPrinter;
    po.SubstratePart = SubstratePart;
    po.PrintRangeString = PrintRangeString;

    po.AutoPrint = AutoPrint;

    // A Tag that is not ICloneable is dropped, leaving the clone's Tag null.
    if (Tag is ICloneable cloneable)
      po.Tag = cloneable.Clone();

    return po;
  }
}
