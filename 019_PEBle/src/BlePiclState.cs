/*
 * Keeps the latest property values a device reports, keyed by PropertyKey, and works out from them
 * which label part is loaded. A static map, built once by reflection, turns each response ID into
 * the PropertyKey and value type declared on that enum member. AddOrUpdatePiclValues uses the map
 * to parse each CompactPropertyGetResponse into a bool, int or string value, drops properties
 * reported as gone, and then calls TryToIdentifyPart to refresh IdentifiedPart from the stored
 * values. Typed readers such as IsPropertyTrue and IntegerValueOf return defaults when a value is
 * missing, unparsed or of another type. BleRequest wraps completion in a TaskCompletionSource, the
 * four operation classes only pass their result to ApolloOperation, and IdentifiedPartName carries
 * either a Y-number with a name or a numeric ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static PE.Ble.BlePiclState;

namespace PE.Ble {
  public class BlePiclState {
    /// <summary>
    /// Ties a PropertyKey member to the ID string used for it in responses and to the type its text
    /// value is parsed into. The static constructor reads this attribute from every member, so a
    /// new key needs it or type initialisation fails when the null attribute is dereferenced.
    /// </summary>
    public class PiclValueAttribute : Attribute {
      public PiclValueAttribute(string identifier, BlePiclState.PropertyKey propertyKey, Type propertyType) {
        Identifer = identifier;
        PropertyKey = propertyKey;
        PropertyType = propertyType;
      }

      public string Identifer { get; private set; }
      public BlePiclState.PropertyKey PropertyKey { get; private set; }
      public Type PropertyType { get; private set; }
    }

    /// <summary>
    /// Numbering starts at 1, so default(PropertyKey), which is 0, names no member. Each attribute
    /// repeats its own key so a lookup by identifier returns the key directly. The declared type
    /// picks the value class: bool gives BoolPiclValue, int gives IntegerPiclValue and string gives
    /// StringPiclValue.
    /// </summary>
    public enum PropertyKey {
      [PiclValueAttribute(FatalErrorIdentifier, BlePiclState.PropertyKey.FatalError, typeof(bool))] FatalError = 1,
      [PiclValueAttribute(CutErrorIdentifier, BlePiclState.PropertyKey.CutError, typeof(bool))] CutError,
      [PiclValueAttribute(MediaIsInvalidIdentifer, BlePiclState.PropertyKey.MediaIsInvalid, typeof(bool))] MediaIsInvalid,
      [PiclValueAttribute(BlePiclState.SubstrateRemainingOutIdentifier, BlePiclState.PropertyKey.SubstrateRemainingOut, typeof(bool))] SubstrateRemainingOut,
      [PiclValueAttribute(LowPowerErrorIdentifier, BlePiclState.PropertyKey.LowPowerError, typeof(bool))] LowPowerError,
      [PiclValueAttribute(DismissibleErrorIdentifier, BlePiclState.PropertyKey.DismissibleError, typeof(bool))] DismissibleError,
      [PiclValueAttribute(SubstrateOutErrorIdentifier, BlePiclState.PropertyKey.SubstrateOutError, typeof(bool))] SubstrateOutError,
      [PiclValueAttribute(PrintJobErrorIdentifier, BlePiclState.PropertyKey.PrintJobError, typeof(bool))] PrintJobError,
      [PiclValueAttribute(BatteryChargeStatusIdentifier, BlePiclState.PropertyKey.BatteryChargeStatus, typeof(string))] BatteryChargeStatus,
      [PiclValueAttribute(BatteryACConnectedIdentifier, BlePiclState.PropertyKey.BatteryACConnected, typeof(bool))] BatteryACConnected,
      [PiclValueAttribute(ShutdownTimeoutInMinsIdentifier, BlePiclState.PropertyKey.ShutdownTimeoutInMins, typeof(int))] ShutdownTimeoutInMins,
      [PiclValueAttribute(SubstratePrintableWidthIdentifier, BlePiclState.PropertyKey.SubstratePrintableWidth, typeof(int))] SubstratePrintableWidth,
      [PiclValueAttribute(SubstrateLabelLinerLeftOffsetIdentifier, BlePiclState.PropertyKey.SubstrateLabelLinerLeftOffset, typeof(int))] SubstrateLabelLinerLeftOffset,
      [PiclValueAttribute(SubstratePrintableHeightIdentifier, BlePiclState.PropertyKey.SubstratePrintableHeight, typeof(int))] SubstratePrintableHeight,
      [PiclValueAttribute(SubstrateVerticalOffsetIdentifier, BlePiclState.PropertyKey.SubstrateVerticalOffset, typeof(int))] SubstrateVerticalOffset,
      [PiclValueAttribute(SubstrateIsBlackStripedIdentifier, BlePiclState.PropertyKey.SubstrateIsBlackStriped, typeof(int))] SubstrateIsBlackStriped,
      [PiclValueAttribute(SubstrateIsDieCutIdentifier, BlePiclState.PropertyKey.SubstrateIsDieCut, typeof(bool))] SubstrateIsDieCut,
      [PiclValueAttribute(SubstrateIsPermasleeveIdentifier, BlePiclState.PropertyKey.SubstrateIsPermasleeve, typeof(bool))] SubstrateIsPermasleeve,
      [PiclValueAttribute(SubstrateIsSelfLamIdentifier, BlePiclState.PropertyKey.SubstrateIsSelfLam, typeof(bool))] SubstrateIsSelfLam,
      [PiclValueAttribute(SubstrateRemainingPercentIdentifier, BlePiclState.PropertyKey.SubstrateRemainingPercent, typeof(int))] SubstrateRemainingPercent,
      [PiclValueAttribute(JobPrintingCompleteIdentifier, BlePiclState.PropertyKey.JobPrintingComplete, typeof(bool))] JobPrintingComplete,
      [PiclValueAttribute(SubstrateUniqueIdIdentifier, BlePiclState.PropertyKey.SubstrateUniqueId, typeof(int))] SubstrateUniqueId,
      [PiclValueAttribute(FirmwareVersionIdentifier, BlePiclState.PropertyKey.FirmwareVersion, typeof(string))] FirmwareVersion,
      [PiclValueAttribute(PrintJobIdAndStatusIdentifier, BlePiclState.PropertyKey.PrintJobIdAndStatus, typeof(string))] PrintJobIdAndStatus,
      [PiclValueAttribute(MediaYNumberIdentifier, BlePiclState.PropertyKey.MediaYNumber, typeof(int))] MediaYNumber,
      [PiclValueAttribute(LeadingEdgeErrorIdentifier, BlePiclState.PropertyKey.LeadingEdgeError, typeof(bool))] LeadingEdgeError,
      [PiclValueAttribute(SubstrateStallErrorIdentifier, BlePiclState.PropertyKey.SubstrateStallError, typeof(bool))] SubstrateStallError,
      [PiclValueAttribute(HeadOpenErrorIdentifier, BlePiclState.PropertyKey.HeadOpenError, typeof(bool))] HeadOpenError,
      [PiclValueAttribute(PrinterAnalyticsSupportedIdentifier, BlePiclState.PropertyKey.PrinterAnalyticsSupported, typeof(bool))] PrinterAnalyticsSupported,
      [PiclValueAttribute(PrinterAnalyticsSnapshotIdentifier, BlePiclState.PropertyKey.PrinterAnalyticsSnapshot, typeof(int))] PrinterAnalyticsSnapshot,
      [PiclValueAttribute(PrinterAnalyticsLifetimeIdentifier, BlePiclState.PropertyKey.PrinterAnalyticsLifetime, typeof(int))] PrinterAnalyticsLifetime,
      [PiclValueAttribute(KnockoffCountIdentifier, BlePiclState.PropertyKey.KnockoffCount, typeof(int))] KnockoffCount
    }

    /// <summary>
    /// Response IDs are matched against these strings with the dictionary's default ordinal,
    /// case-sensitive comparison, so an ID must match exactly, letter case included.
    /// </summary>
    public const string FatalErrorIdentifier = "0006";
    public const string CutErrorIdentifier = "0005";
    public const string MediaIsInvalidIdentifer = "000A";
    public const string SubstrateRemainingOutIdentifier = "001C";
    public const string LowPowerErrorIdentifier = "0021";
    public const string DismissibleErrorIdentifier = "0027";
    public const string SubstrateOutErrorIdentifier = "0025";
    public const string PrintJobErrorIdentifier = "0009";
    /// <summary>
    /// Provides an enumeration value for the battery charge status. Possible values include
    /// CHARGING, DISCHARGING, CHARGE_ERROR
    /// </summary>
    public const string BatteryChargeStatusIdentifier = "0001";
    public const string BatteryACConnectedIdentifier = "0024";
    /// <summary>
    /// No PropertyKey member carries the cut and feed button identifiers, so they never enter the
    /// identifier map and AddOrUpdatePiclValues skips responses that bear them.
    /// </summary>
    public const string CutButtonIdentifier = "0004";
    public const string FeedButtonIdentifier = "0007";
    public const string ShutdownTimeoutInMinsIdentifier = "0026";
    public const string SubstratePrintableWidthIdentifier = "000C";
    public const string SubstrateLabelLinerLeftOffsetIdentifier = "000D";
    public const string SubstratePrintableHeightIdentifier = "000E";
    public const string SubstrateVerticalOffsetIdentifier = "000F";
    public const string SubstrateIsBlackStripedIdentifier = "0012";
    public const string SubstrateIsDieCutIdentifier = "0013";
    public const string SubstrateIsPermasleeveIdentifier = "0014";
    public const string SubstrateIsSelfLamIdentifier = "0015";
    public const string SubstrateRemainingPercentIdentifier = "0016";
    public const string SubstrateUniqueIdIdentifier = "002A";
    public const string JobPrintingCompleteIdentifier = "001F";
    public const string FirmwareVersionIdentifier = "0020";
    public const string PrintJobIdAndStatusIdentifier = "0029";
    public const string MediaYNumberIdentifier = "004D";
    public const string LeadingEdgeErrorIdentifier = "005A";
    public const string SubstrateStallErrorIdentifier = "0061";
    public const string HeadOpenErrorIdentifier = "0066";
    public const string PrinterAnalyticsSupportedIdentifier = "0085";
    public const string PrinterAnalyticsLifetimeIdentifier = "0099";
    public const string PrinterAnalyticsSnapshotIdentifier = "009A";
    public const string KnockoffCountIdentifier = "009D";

    /// <summary>
    /// Filled once by the static constructor and only read afterwards. If two attributes shared an
    /// identifier, the later enum member would replace the earlier one.
    /// </summary>
    private static Dictionary<string, PiclValueAttribute> _identifierToAttributeMap;

   

    /// <summary>
    /// Holds only properties reported in an earlier batch and not removed since. A key is absent
    /// when it was never reported, or when it was reported as not found or no longer available.
    /// </summary>
    private Dictionary<BlePiclState.PropertyKey, PiclValue> _piclValues = new Dictionary<BlePiclState.PropertyKey, BlePiclState.PiclValue>();
    /// <summary>
    /// Recomputed by TryToIdentifyPart at the end of every AddOrUpdatePiclValues call; null until
    /// the first batch.
    /// </summary>
    private IdentifiedPartInfo _identifiedPart = null;

    public BlePiclState() {

    }

    /// <summary>
    /// Copies the dictionary so adding or removing entries on one instance leaves the other
    /// unchanged. The value objects and the part info are shared between both instances, and all
    /// their properties are get-only.
    /// </summary>
    public BlePiclState(BlePiclState other) {
      _piclValues = new Dictionary<BlePiclState.PropertyKey, BlePiclState.PiclValue>(other._piclValues);
      _identifiedPart = other._identifiedPart;
    }

    /// <summary>
    /// For every PropertyKey member, the member name gives the enum field, the field gives its
    /// PiclValueAttribute, and the attribute is stored under its identifier; for example,
    /// CutError's attribute is stored under "0005".
    /// </summary>
    static BlePiclState() {
      _identifierToAttributeMap = new Dictionary<string, PiclValueAttribute>();
      foreach (PropertyKey propertyKey in Enum.GetValues(typeof(BlePiclState.PropertyKey))) {
        var field = typeof(BlePiclState.PropertyKey).GetField(Enum.GetName(typeof(BlePiclState.PropertyKey), propertyKey));
        var attribute = (PiclValueAttribute)Attribute.GetCustomAttribute(field, typeof(BlePiclState.PiclValueAttribute));
        _identifierToAttributeMap[attribute.Identifer] = attribute;
      }
    }

    public IdentifiedPartInfo IdentifiedPart { get => _identifiedPart; }

    /// <summary>
    /// Returns true only when a BoolPiclValue is stored and holds true. A missing key, a value of
    /// another PiclValue type, or a null value left by unparsable text all give false.
    /// </summary>
    public static bool IsPropertyTrue(BlePiclState blePiclState, BlePiclState.PropertyKey propertyKey) {
      if (blePiclState.TryGetValue(propertyKey, out BoolPiclValue value)) {
        return value.Value == true;
      }

      return false;
    }

    public bool IsPropertyTrue(BlePiclState.PropertyKey propertyKey) {
      return IsPropertyTrue(this, propertyKey);
    }

    /// <summary>
    /// Returns defaultValue when the key is missing, holds a non-integer PiclValue, or holds null
    /// because the reported text failed to parse; for example, a width reported as "abc" reads as 0
    /// when no default is given.
    /// </summary>
    public int IntegerValueOf(BlePiclState.PropertyKey propertyKey, int defaultValue = 0) {
      if (TryGetValue(propertyKey, out IntegerPiclValue value)) {
        if (value.Value != null) {
          return (int)value.Value;
        }
        else {
          return defaultValue;
        }
      }

      return defaultValue;
    }

    /// <summary>
    /// Uses the same fallback rules as IntegerValueOf: a missing key, another value type or a null
    /// string all give defaultValue, which is the empty string unless the caller passes one.
    /// </summary>
    public string StringValueOf(BlePiclState.PropertyKey propertyKey, string defaultValue = "") {
      if (TryGetValue(propertyKey, out StringPiclValue value)) {
        if (value.Value != null) {
          return value.Value;
        }
        else {
          return defaultValue;
        }
      }

      return defaultValue;
    }
    
    /// <summary>
    /// Applies one batch in list order, so a later response for the same ID overwrites an earlier
    /// one, then re-identifies the part once for the whole batch. Returns the int parsed for the
    /// last PrinterAnalyticsSnapshot or PrinterAnalyticsLifetime response, or 0 when there is none.
    /// Status is read for every response with a known ID, so each of those responses needs a
    /// non-null Status.
    /// </summary>
    public int AddOrUpdatePiclValues(List<CompactPropertyGetResponse> responses) {
      int analyticsValue = 0;
      // Update existing properties
      foreach (var property in responses) {
        string id = property.ID;
        var propertyValue = property.Value;

        // Does the property have a key?
        if (!_identifierToAttributeMap.ContainsKey(id)) {
          // IDs with no PropertyKey, such as the button identifiers, are ignored rather than
          // stored.
          continue;
        }
               
        var piclAttribute = _identifierToAttributeMap[id];          
        // Handle property errors

        if (property.Status.Equals("Property Not Found", StringComparison.OrdinalIgnoreCase) || property.Status.Equals("Property No Longer Available", StringComparison.OrdinalIgnoreCase))
        {            
          // We didn't find the requested property, remove it if it existed before
          if (_piclValues.ContainsKey(piclAttribute.PropertyKey)) {
            // Either of the two statuses, compared case-insensitively, deletes any stored value,
            // so readers fall back to their defaults and TryToIdentifyPart treats the property as
            // absent. The response's Value is not used in this case.
            _piclValues.Remove(piclAttribute.PropertyKey);
          }
          continue;
        }

        var propertyType = piclAttribute.PropertyType;
        var propertyKey = piclAttribute.PropertyKey;
        // The attribute's declared type chooses the value class. A string value is stored as
        // given, even when it is null.
        if (propertyType == typeof(string)) {
          _piclValues[propertyKey] = new StringPiclValue(propertyValue);
        }
        else if (propertyType == typeof(int)) {
          int value;
          // Int32.TryParse leaves value at 0 on failure. For example, "12" stores 12, while "abc"
          // or "12.5" stores an IntegerPiclValue holding null.
          if (Int32.TryParse(propertyValue, out value)) {
            _piclValues[propertyKey] = new IntegerPiclValue(value);
          }
          else
          {
            _piclValues[propertyKey] = new IntegerPiclValue(null);
          } 

          // temporal calculated values
          if (propertyKey == PropertyKey.PrinterAnalyticsSnapshot || propertyKey == PropertyKey.PrinterAnalyticsLifetime) {
            // Runs whether or not parsing succeeded, so unparsable analytics text sets
            // analyticsValue to 0. If both analytics keys appear in one batch, the one later in
            // the list wins.
            analyticsValue = value;
          }
        }
        else if (propertyType == typeof(bool))
        {
          bool value;
          // Boolean.TryParse accepts only "True" or "False", in any letter case and with
          // surrounding whitespace allowed. Text such as "1" stores a BoolPiclValue holding null,
          // which IsPropertyTrue reads as false.
          if (Boolean.TryParse(propertyValue, out value)) {
            _piclValues[propertyKey] = new BoolPiclValue(value);
          }
          else
          {
            _piclValues[propertyKey] = new BoolPiclValue(null);
          }                    
        }
      }

      // Runs after every response in the batch is applied, so identification sees the combined
      // result rather than a half-applied batch.
      TryToIdentifyPart();
      return analyticsValue;
    }
       
    /// <summary>
    /// Uses an as-cast, so asking for the wrong PiclValue subclass returns false with piclValue
    /// null, the same result as a missing key.
    /// </summary>
    public bool TryGetValue<T>(BlePiclState.PropertyKey propertyKey, out T piclValue) where T : PiclValue {
      piclValue = null;
      if (_piclValues.ContainsKey(propertyKey)) {
        piclValue = _piclValues[propertyKey] as T;
      }
      return piclValue != null;
    }

    public BlePiclState Clone() {
      return new BlePiclState(this);
    }

    /// <summary>
    /// Chooses the part by precedence: invalid media first, then a nonzero SubstrateUniqueId, then
    /// a nonzero MediaYNumber, then an exact match against IdentifiedParts.PotentialParts, and
    /// finally a PartNotFound record. Missing properties read as false or 0. With nothing stored,
    /// no table row matches because every row has a nonzero width, so the result is a PartNotFound
    /// record holding zeros and false flags.
    /// </summary>
    private void TryToIdentifyPart() {

      // If the media is invalid, return the invalid part
      bool isInvalid = IsPropertyTrue(PropertyKey.MediaIsInvalid);
      if (isInvalid) {
        // Returns the shared InvalidMediaPart instance without reading any other property.
        _identifiedPart = IdentifiedParts.InvalidMediaPart;
        return;
      }

      _identifiedPart = null;
      
      bool mediaIsDieCut = IsPropertyTrue(PropertyKey.SubstrateIsDieCut);
      bool mediaIsSelfLam = IsPropertyTrue(PropertyKey.SubstrateIsSelfLam);
      bool mediaIsPermaSleeve = IsPropertyTrue(PropertyKey.SubstrateIsPermasleeve);

      int height = IntegerValueOf(PropertyKey.SubstratePrintableHeight);
      int width = IntegerValueOf(PropertyKey.SubstratePrintableWidth);
      int leftOffset = IntegerValueOf(PropertyKey.SubstrateLabelLinerLeftOffset);
      int verticalOffset = IntegerValueOf(PropertyKey.SubstrateVerticalOffset);
      int propertyId = IntegerValueOf(PropertyKey.SubstrateUniqueId);

      // New parts have an ID
      if (propertyId != 0) {
        if (_identifiedPart != null) {
          // We already have a new part and the label has not changed, just return
          if (_identifiedPart.HasID) {
            if (_identifiedPart.PartNames[0].ID == propertyId) {
              return;
            }
          }
        }

        // Builds a part with a single IdentifiedPartName carrying the ID, so its HasID is true,
        // together with the reported geometry and flags; for example, SubstrateUniqueId 42 gives
        // PartNames[0].ID == 42.
        _identifiedPart = new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName(propertyId) },
                mediaIsDieCut, mediaIsPermaSleeve, mediaIsSelfLam, width, height, leftOffset, verticalOffset);
      } else {
        // Faster path is to check the Y-Number of the substrate
        int yNumber = IntegerValueOf(PropertyKey.MediaYNumber);
        // Keeps only the Y-number. The resulting part has no names, zero geometry and false flags,
        // whatever dimensions were reported.
        if (yNumber != 0) {
          var yNumberString = yNumber.ToString();
          _identifiedPart = new IdentifiedPartInfo(yNumberString);
        } else {
          // All seven fields must be equal, and the first matching row in list order is returned.
          // For example, width 50, height 75, left offset 7 and vertical offset 0, with die-cut
          // true and self-lam and permasleeve false, matches the second row. Rows with height 0
          // match only when the reported height is 0 or missing.
          foreach (var potentialPart in IdentifiedParts.PotentialParts) {
            if (width != potentialPart.Width) {
              continue;
            }

            if (height != potentialPart.Height) {
              continue;
            }

            if (leftOffset != potentialPart.LeftOffset) {
              continue;
            }

            if (verticalOffset != potentialPart.VerticalOffset) {
              continue;
            }

            if (mediaIsDieCut != potentialPart.MediaIsDieCut) {
              continue;
            }

            if (mediaIsSelfLam != potentialPart.MediaIsSelfLam) {
              continue;
            }

            if (mediaIsPermaSleeve != potentialPart.MediaIsPermaSleeve) {
              continue;
            }

            _identifiedPart = potentialPart;
            return;
          }

          // No row matched, so the record keeps the reported geometry and flags, with an empty
          // name list and PartInfoType set to PartNotFound.
          _identifiedPart = new IdentifiedPartInfo(mediaIsDieCut, mediaIsPermaSleeve, mediaIsSelfLam, width,

            height, leftOffset, verticalOffset, IdentifiedPartInfoType.PartNotFound);
        }
      }
    }

   
    
    /// <summary>
    /// Common base that lets one dictionary hold bool, int and string values; readers recover the
    /// concrete type through TryGetValue&lt;T&gt;.
    /// </summary>
    public class PiclValue {
      public PiclValue() {

      }
    }

    /// <summary>
    /// Value is null when the reported text was not a recognised bool.
    /// </summary>
    public class BoolPiclValue : PiclValue {
      public BoolPiclValue(bool? value) {
        Value = value;
      }

      public bool? Value { get; }
    }

    /// <summary>
    /// Value is null when the reported text did not parse as an Int32.
    /// </summary>
    public class IntegerPiclValue : PiclValue {
      public IntegerPiclValue(int? value) {
        Value = value;
      }

      public int? Value { get; }
    }

    public class StringPiclValue : PiclValue {
      public StringPiclValue(string value) {
        Value = value;
      }

      public string Value { get; }
    }
        
   

  }

  /// <summary>
  /// Lets callers await Completed while another party reports the outcome through
  /// SetWasCompletedSuccessfully. Subclasses decide what IsOk means.
  /// </summary>
  public abstract class BleRequest {
    public abstract bool IsOk { get; }

    private TaskCompletionSource<bool> _completed = new TaskCompletionSource<bool>();

    protected BleRequest() {

    }

    public Task<bool> Completed {
      get {
        return _completed.Task;
      }
    }

    /// <summary>
    /// TrySetResult lets only the first call set the task result, but the hook runs on every call,
    /// so a subclass can see later values that Completed never reflects. Awaiting continuations may
    /// run inside TrySetResult, before the hook is invoked.
    /// </summary>
    public void SetWasCompletedSuccessfully(bool value) {
      _completed.TrySetResult(value);
      WasCompletedSuccessfullyChanged(value);
    }

    public bool IsCompleted {
      get {
        return _completed.Task.IsCompleted;
      }
    }
      
    /// <summary>
    /// Empty by default; an override receives the same value that was passed to
    /// SetWasCompletedSuccessfully.
    /// </summary>
    protected virtual void WasCompletedSuccessfullyChanged(bool value) {

    }

  }

  /// <summary>
  /// This class and the next three add nothing to ApolloOperation beyond a distinct type; each
  /// passes the request result straight to the base constructor.
  /// </summary>
  public class ClearApolloSessionIdentifierOperation : ApolloOperation {    
    public ClearApolloSessionIdentifierOperation(ApolloOperationRequestResult requestResult) : base(requestResult)
    {
           
    }
   
  }

  public class ClearDismissableErrorsOperation : ApolloOperation {    
    public ClearDismissableErrorsOperation(ApolloOperationRequestResult requestResult) : base(requestResult)
    {
           
    }    
  }
     
  public class CutLabelOperation : ApolloOperation {    
    public CutLabelOperation(ApolloOperationRequestResult requestResult) : base(requestResult)
    {           
    }
  }

  public class FeedLabelOperation : ApolloOperation {    
    public FeedLabelOperation(ApolloOperationRequestResult requestResult) : base(requestResult)
    {           
    }
        
  }
      
  /// <summary>
  /// Built either from a Y-number and a part name, which leaves ID at 0 and HasID false, or from a
  /// numeric ID, which leaves both strings null. TryToIdentifyPart uses the ID form; the parts
  /// table uses the string form.
  /// </summary>
  public class IdentifiedPartName {
    public IdentifiedPartName(string ynumber, string partname) {
      YNumber = ynumber;
      PartName = partname;
    }

    public IdentifiedPartName(int id) {
      ID = id;
    }

    public string YNumber { get; }
    public string PartName{ get; }
    public bool HasID { get {  return ID != 0; } }
    public int ID { get; }
  }

}
