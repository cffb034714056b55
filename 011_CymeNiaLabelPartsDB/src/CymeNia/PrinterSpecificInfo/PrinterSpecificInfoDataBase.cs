/*
 * Reads one capability record per printer from an XML document and answers per-printer questions
 * about cutters, cut options, direct printing, job storage and analytics.
 * PrinterSpecificInfoDataBase.Load walks /PrinterData/PrinterTypes/PrinterType, and a
 * PrinterSpecificInfo parses each node's optional child elements into read-only properties. Every
 * query goes through GetInfo, which tries the name as given and then the key PartsDbHelpers
 * derives from it. A query returns false or -1 when no record matches. Load must run before any
 * query, since the list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace CymeNia.PrinterSpecificInfo
{
  /// <summary>
  /// In most cases there are properties that a particular printer supports the 
  /// functionality of, such as dual cut options. To save data, and to avoid version control issues when
  /// storing this user configurable data within the code, we use an XML file 
  /// to determine the presence or absence of a printer specific function.
  /// </summary>
  public class PrinterSpecificInfo
  {
    private string _printerName;
    private int _printerOrder;
    private bool _hasXYCutter;
    private bool _hasPrintJobCutOptionEOL;
    private bool _hasPrintJobCutOptionEOJ;
    private bool _hasPrintJobCutOptionNever;
    private bool _canPrintFullColorOnDieCuts;
    private bool _isAeppPrinter = false;
    private bool _hasCymeNiaSupport = false;
    private bool _directPrintIsSupported = false;
    private bool _canStoreAndPrintJob = false;
    private string _minimumVersionCanStore = null;
    private bool _isAnalyticsCapable = false;
    private string _minimumVersionCanUpload = null;

    /// <summary>
    /// PrinterOrder -1 marks a printer without an order. The fields not set here keep their
    /// initializers, so every capability starts false and both minimum versions start null.
    /// </summary>
    public PrinterSpecificInfo()
    {
      _printerName = "";
      _printerOrder = -1;
      _hasXYCutter = false;
      _hasPrintJobCutOptionEOL = false;
      _hasPrintJobCutOptionEOJ = false;
      _hasPrintJobCutOptionNever = false;
      _canPrintFullColorOnDieCuts = false;
      _isAeppPrinter = false;
      _hasCymeNiaSupport = false;
      _canStoreAndPrintJob = false;
    }

    public string PrinterName
    {
      get
      {
        return _printerName;
      }
    }

    public int PrinterOrder
    {
      get
      {
        return _printerOrder;
      }
    }

    public bool HasXYCutter
    {
      get
      {
        return _hasXYCutter;
      }
    }

    public bool HasPrintJobCutOptionEOL
    {
      get
      {
        return _hasPrintJobCutOptionEOL;
      }
    }

    public bool HasPrintJobCutOptionEOJ
    {
      get
      {
        return _hasPrintJobCutOptionEOJ;
      }
    }

    public bool HasPrintJobCutOptionNever
    {
      get { return _hasPrintJobCutOptionNever; }
    }

    public bool HasPrintJobCutOptions
    {
      // True when LoadFromXml set any of the EOL, EOJ or Never options to true.
      get { return _hasPrintJobCutOptionEOL | _hasPrintJobCutOptionEOJ | _hasPrintJobCutOptionNever; }
    }

    public bool CanPrintFullColorOnDieCuts
    {
      get
      {
        return _canPrintFullColorOnDieCuts;
      }
    }

    public bool IsAeppPrinter
    {
      get { return _isAeppPrinter; }
    }

    public bool HasCymeNiaSupport
    {
      get { return _hasCymeNiaSupport; }
    }

    public bool DirectPrintIsSupported
    {
      get { return _directPrintIsSupported; }
    }

    public bool CanStoreAndPrintJob
    {
      get { return _canStoreAndPrintJob; }
    }

    public string MinimumVersionCanStore
    {
      get { return _minimumVersionCanStore; }
    }

    public bool IsAnalyticsCapable
    {
      get { return _isAnalyticsCapable; }
    }

    public string MinimumVersionCanUpload
    {
      get { return _minimumVersionCanUpload; }
    }

    public void LoadFromXml(XmlNode node)
    {
      // The Name attribute is required. XmlAttributeCollection returns null for a missing one, and
      // reading Value then throws NullReferenceException.
      _printerName = node.Attributes["Name"].Value;
      XmlNode printerOrder = node.SelectSingleNode(@"./PrinterOrder");
      if (printerOrder != null)
      {
        // int.TryParse sets the field to 0 on failure, so the reset restores -1, meaning no order.
        // An absent element leaves the current value untouched.
        if (!int.TryParse(printerOrder.InnerText, out _printerOrder))
          _printerOrder = -1;
      }

      XmlNode hasXYCutter = node.SelectSingleNode(@"./HasXYCutter");
      if (hasXYCutter != null)
      {
        // bool.TryParse accepts only "True" or "False", in any case, so text such as "1" or "yes"
        // leaves the flag false. Every boolean element below follows this same pattern.
        if (!bool.TryParse(hasXYCutter.InnerText, out _hasXYCutter))
          _hasXYCutter = false;
      }

      XmlNode hasEol = node.SelectSingleNode(@"./HasPrintJobCutOptionEOL");
      if (hasEol != null)
      {
        if (!bool.TryParse(hasEol.InnerText, out _hasPrintJobCutOptionEOL))
          _hasPrintJobCutOptionEOL = false;
      }

      XmlNode hasEoj = node.SelectSingleNode(@"./HasPrintJobCutOptionEOJ");
      if (hasEoj != null)
      {
        if (!bool.TryParse(hasEoj.InnerText, out _hasPrintJobCutOptionEOJ))
          _hasPrintJobCutOptionEOJ = false;
      }

      XmlNode hasNever = node.SelectSingleNode(@"./HasPrintJobCutOptionNever");
      if (hasNever != null)
      {
        if (!bool.TryParse(hasNever.InnerText, out _hasPrintJobCutOptionNever))
          _hasPrintJobCutOptionNever = false;
      }

      XmlNode canPrintFullColorOnDieCuts = node.SelectSingleNode(@"./CanPrintFullColorOnDieCuts");
      if (canPrintFullColorOnDieCuts != null)
      {
        if (!bool.TryParse(canPrintFullColorOnDieCuts.InnerText, out _canPrintFullColorOnDieCuts))
          _canPrintFullColorOnDieCuts = false;
      }

      XmlNode isAeppPrinter = node.SelectSingleNode(@"./IsAeppPrinter");
      if (isAeppPrinter != null)
      {
        if (!bool.TryParse(isAeppPrinter.InnerText, out _isAeppPrinter))
          _isAeppPrinter = false;
      }

      XmlNode hasCymeNiaSupport = node.SelectSingleNode(@"./HasCymeNiaSupport");
      if (null != hasCymeNiaSupport)
      {
        if (!bool.TryParse(hasCymeNiaSupport.InnerText, out _hasCymeNiaSupport))
          _hasCymeNiaSupport = false;
      }

      XmlNode directPrintIsSupported = node.SelectSingleNode(@"./DirectPrintIsSupported");
      if (null != directPrintIsSupported)
      {
        if (!bool.TryParse(directPrintIsSupported.InnerText, out _directPrintIsSupported))
          _directPrintIsSupported = false;
      }

      XmlNode canStoreAndPrintJob = node.SelectSingleNode(@"./CanStoreAndPrintJob");
      if (null != canStoreAndPrintJob)
      {
        if (!bool.TryParse(canStoreAndPrintJob.InnerText, out _canStoreAndPrintJob))
          _canStoreAndPrintJob = false;
      }

      XmlNode minimumVersionCanStore = node.SelectSingleNode(@"./MinimumVersionCanStore");
      if (null != minimumVersionCanStore)
      {
        // Stored as raw text. It is parsed into a Version only when CanStoreAndPrintJob compares
        // it against a firmware version.
        _minimumVersionCanStore = minimumVersionCanStore.InnerText;
      }

      XmlNode isAnalyticsCapable = node.SelectSingleNode(@"./IsAnalyticsCapable");
      if (null != isAnalyticsCapable)
      {
        if (!bool.TryParse(isAnalyticsCapable.InnerText, out _isAnalyticsCapable))
          _isAnalyticsCapable = false;
      }

      XmlNode minimumVersionCanUpload = node.SelectSingleNode(@"./MinimumVersionCanUpload");
      if (null != minimumVersionCanUpload)
      {
        // Raw text, like MinimumVersionCanStore; only IsAnalyticsCapable compares it against
        // firmware.
        _minimumVersionCanUpload = minimumVersionCanUpload.InnerText;
      }
    }
  }

  public class PrinterSpecificInfoDataBase
  {
    /// <summary>
    /// Filled only by Load. Entries keep document order, which decides the winner when two records
    /// share a name.
    /// </summary>
    private readonly List<PrinterSpecificInfo> _printerSpecificInfoList = new List<PrinterSpecificInfo>();

    public IReadOnlyList<PrinterSpecificInfo> PrinterSpecificInfoList => _printerSpecificInfoList.AsReadOnly();

    /// <summary>
    /// Held from construction, so Load can be called again to rebuild the list from the same
    /// document.
    /// </summary>
    private XmlDocument XmlDocument { get; }

    public PrinterSpecificInfoDataBase(XmlDocument xmlDoc)
    {
      XmlDocument = xmlDoc;        
    }

    public PrinterSpecificInfo GetInfo(string printerName)
    {
      // An exact, case-insensitive name match is tried first. Only if it fails is the name mapped
      // through PartsDbHelpers, and the second lookup is skipped when the mapped key equals the
      // original.
      PrinterSpecificInfo info = GetPrinterSpecificInfoEntry(printerName);
      if (info == null)
      {
        string key = CymeNia.Common.PartsDb.PartsDbHelpers.GetThePartsDatabaseKeyForThisName(printerName);
        if (key != printerName)
        {
          info = GetPrinterSpecificInfoEntry(key);
        }
      }

      return info;
    }

    /// <summary>
    /// Returns -1 when no record matches, the same value held by a record without a parseable
    /// PrinterOrder.
    /// </summary>
    public int GetPrinterOrder(string printerName)
    {
      PrinterSpecificInfo info = GetInfo(printerName);
      int result = -1;
      if (info != null) result = info.PrinterOrder;
      return result;
    }

    /// <summary>
    /// Each single-flag query below has this shape: false when GetInfo finds nothing, otherwise the
    /// record's property.
    /// </summary>
    public bool HasXYCutter(string printerName)
    {
      PrinterSpecificInfo info = GetInfo(printerName);
      bool result = false;
      if (info != null) result = info.HasXYCutter;
      return result;
    }

    public bool HasPrintJobCutOptions(string printerName)
    {
      PrinterSpecificInfo info = GetInfo(printerName);
      bool result = false;
      if (info != null) result = info.HasPrintJobCutOptions;
      return result;
    }

    public bool HasPrintJobCutOptionNever(string printerName)
    {
      PrinterSpecificInfo info = GetInfo(printerName);
      bool result = false;
      if (info != null) result = info.HasPrintJobCutOptionNever;
      return result;
    }

    public bool CanPrintFullColorOnDieCuts(string printerName)
    {
      PrinterSpecificInfo info = GetInfo(printerName);
      bool result = false;
      if (info != null) result = info.CanPrintFullColorOnDieCuts;
      return result;
    }

    public bool IsAeppPrinter(string printerName)
    {
      PrinterSpecificInfo psInfo = GetInfo(printerName);
      bool result = false;
      if (psInfo != null) result = psInfo.IsAeppPrinter;
      return result;
    }

    public bool DirectPrintIsSupported(string printerName)
    {
      PrinterSpecificInfo psInfo = GetInfo(printerName);
      bool result = false;
      if (psInfo != null) result = psInfo.DirectPrintIsSupported;
      return result;
    }

    public bool CanStoreAndPrintJob(string printerName, string firmwareVersion = null)
    {
      PrinterSpecificInfo psInfo = GetInfo(printerName);
      bool result = false;
      if (psInfo != null)
      {
        // if no matter what the firmware, or if the firmware version is
        // satisfactory
        if (firmwareVersion == null || string.IsNullOrWhiteSpace(psInfo.MinimumVersionCanStore))
        {
          result = psInfo.CanStoreAndPrintJob;
        }
        else
        {
          Version limitVersion;
          Version printerVersion;
          // With minimum "2.1", firmware "2.0.5" gives false, while "2.1.0" compares greater and
          // gives the stored flag. If either string fails to parse, firmware containing "dev" in
          // any case, such as "1.4-DEV", still gets the flag, and anything else yields false.
          if (Version.TryParse(psInfo.MinimumVersionCanStore, out limitVersion) &&
            Version.TryParse(firmwareVersion, out printerVersion))
          {
            if (printerVersion >= limitVersion) result = psInfo.CanStoreAndPrintJob;
          }
          else
          {
            if (firmwareVersion.ToLower().Contains("dev"))
            {
              result = psInfo.CanStoreAndPrintJob;
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Differs from CanStoreAndPrintJob on null firmware. With no minimum the flag is returned
    /// whatever the firmware, but once a minimum is set a null firmwareVersion yields false. Parse
    /// failures fall back to the same "dev" rule.
    /// </summary>
    public bool IsAnalyticsCapable(string printerName, string firmwareVersion)
    {
      PrinterSpecificInfo psInfo = GetInfo(printerName);
      bool result = false;
      if (psInfo != null)
      {
        if (string.IsNullOrWhiteSpace(psInfo.MinimumVersionCanUpload))
        {
          result = psInfo.IsAnalyticsCapable;
        }
        else if (null != firmwareVersion)
        {
          Version limitVersion;
          Version printerVersion;
          if (Version.TryParse(psInfo.MinimumVersionCanUpload, out limitVersion) &&
            Version.TryParse(firmwareVersion, out printerVersion))
          {
            if (printerVersion >= limitVersion) result = psInfo.IsAnalyticsCapable;
          }
          else
          {
            if (firmwareVersion.ToLower().Contains("dev"))
            {
              result = psInfo.IsAnalyticsCapable;
            }
          }
        }
      }
      return result;
    }

    public bool HasCymeNiaSupport(string printerName)
    {
      PrinterSpecificInfo psInfo = GetInfo(printerName);
      if (psInfo != null)
      {
        return psInfo.HasCymeNiaSupport;
      }
      return false;
    }

    public void Load()
    {
      // Clearing first makes a second call replace the list rather than append to it.
      _printerSpecificInfoList.Clear();
      // Any exception ends the loop quietly, for example a PrinterType without a Name attribute.
      // Only the records added before it remain, and the caller sees no error.
      try
      {
        XmlNodeList nodes = XmlDocument.SelectNodes(@"/PrinterData/PrinterTypes/PrinterType");
        foreach (XmlNode node in nodes)
        {
          PrinterSpecificInfo info = new PrinterSpecificInfo();
          info.LoadFromXml(node);
          _printerSpecificInfoList.Add(info);
        }
      }
#pragma warning disable RECS0022 // A catch clause that catches System.Exception and has an empty body
      catch (System.Exception)
#pragma warning restore RECS0022 // A catch clause that catches System.Exception and has an empty body
      {
        
      }
    }

    private PrinterSpecificInfo GetPrinterSpecificInfoEntry(string printerName)
    {
      // Linear scan with invariant-culture, case-insensitive comparison. The first record in
      // document order wins, and a null name returns null without searching.
      if (printerName != null)
      {
        foreach (PrinterSpecificInfo info in _printerSpecificInfoList)
        {
          if (info.PrinterName.Equals(printerName, StringComparison.InvariantCultureIgnoreCase))
            return info;
        }
      }
      return null;
    }
  }
}
