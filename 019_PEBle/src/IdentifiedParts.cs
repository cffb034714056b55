/*
 * Describes loaded label media as IdentifiedPartInfo records and keeps the fixed table of known
 * parts that BlePiclState.TryToIdentifyPart matches reported values against. A record takes one of
 * four shapes: a named part with geometry and flags, a typed record with geometry but no names,
 * the invalid-media record, or a Y-number-only record. Which properties carry meaning depends on
 * the shape. IdentifiedParts exposes the table as a read-only list whose order matters, because
 * the matcher returns the first row whose width, height, both offsets and three flags all equal
 * the reported ones. It also exposes one shared invalid-media instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace PE.Ble {
  public class IdentifiedPartInfo {
    /// <summary>
    /// Stores the names, geometry and flags as given and marks the record PartWasFound;
    /// MediaIsInvalid is false and YNumber stays null. A null partNames becomes an empty read-only
    /// list, so PartNames is never null for records built here. Array.AsReadOnly wraps the caller's
    /// array instead of copying it.
    /// </summary>
    public IdentifiedPartInfo(IdentifiedPartName[] partNames, 
      bool mediaIsDieCut, bool mediaIsPermaSleeve, bool mediaIsSelfLam, 
      int width, int height, int leftOffset, int verticalOffset) {
      PartNames = partNames == null ? new System.Collections.ObjectModel.ReadOnlyCollection<IdentifiedPartName>(new IdentifiedPartName[] { }) : Array.AsReadOnly(partNames);
      MediaIsInvalid = false;

      MediaIsDieCut = mediaIsDieCut;
      MediaIsPermaSleeve = mediaIsPermaSleeve;
      MediaIsSelfLam = mediaIsSelfLam;
      Width = width;
      Height = height;
      LeftOffset = leftOffset;
      VerticalOffset = verticalOffset;
      PartInfoType = IdentifiedPartInfoType.PartWasFound;
    }

    /// <summary>
    /// Chains to the main constructor with no names, so PartNames is empty rather than null, then
    /// replaces PartWasFound with the given type; TryToIdentifyPart passes PartNotFound.
    /// </summary>
    public IdentifiedPartInfo(bool mediaIsDieCut, bool mediaIsPermaSleeve, bool mediaIsSelfLam,
    int width, int height, int leftOffset, int verticalOffset, IdentifiedPartInfoType partInfoType) :
      this(null, mediaIsDieCut, mediaIsPermaSleeve, mediaIsSelfLam, width, height, leftOffset, verticalOffset) {
      PartInfoType = partInfoType;
    }

    /// <summary>
    /// Builds the invalid-media record. PartNames and YNumber stay null, the flags are false and
    /// the dimensions are 0, so callers check MediaIsInvalid or PartInfoType before reading names.
    /// </summary>
    public IdentifiedPartInfo() {
      MediaIsInvalid = true;
      PartInfoType = IdentifiedPartInfoType.MediaInvalid;
    }

    /// <summary>
    /// Sets only YNumber and PartInfoType. PartNames is null, so HasID is false, and every
    /// dimension reads as 0.
    /// </summary>
    public IdentifiedPartInfo(string yNumber) {
      PartInfoType = IdentifiedPartInfoType.PartWasFoundWithYNumber;
      YNumber = yNumber;
    }

    public string YNumber { get;  }
    public System.Collections.ObjectModel.ReadOnlyCollection<IdentifiedPartName> PartNames { get; }
    public bool MediaIsInvalid { get; }
    public bool MediaIsDieCut { get; }
    /// <summary>
    /// True only for a valid record with exactly one name whose ID is nonzero, which is the shape
    /// TryToIdentifyPart builds from SubstrateUniqueId. Table rows use the string constructor, so
    /// they give false even when they have a single name.
    /// </summary>
    public bool HasID {
      get {
        if (MediaIsInvalid || PartNames == null || PartNames.Count != 1) {
          return false;
        }
        return PartNames[0].HasID;
      }
    }
    public bool MediaIsPermaSleeve { get; }
    public bool MediaIsSelfLam { get; }
    public int LeftOffset { get; }
    public int VerticalOffset { get; }
    public int Width { get; }
    public int Height { get; }

    public IdentifiedPartInfoType PartInfoType { get; }
  }

  public static class IdentifiedParts {
    
    /// <summary>
    /// Each row's arguments are names, die-cut, permasleeve, self-lam, width, height, left offset
    /// and vertical offset, so permasleeve comes before self-lam here, unlike the order the matcher
    /// checks them. One row can list several Y-numbers that share a geometry. For example, width
    /// 37, height 0, left offset 8 and vertical offset 0, with all three flags false, returns the
    /// row listing seventeen names, since it is the first row to match those values.
    /// </summary>
    static private System.Collections.ObjectModel.ReadOnlyCollection<IdentifiedPartInfo> _potentialParts = new System.Collections.ObjectModel.ReadOnlyCollection<IdentifiedPartInfo>(
      new IdentifiedPartInfo[] {
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4918675", "M21-11-427") }, true, false, true,        37,     50,   9,   0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4918682", "M21-11-499"), new IdentifiedPartName("Y4918687", "M21-7-423") }, true, false, false, 50,     75,   7,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900592", "M21-125-C-342"), new IdentifiedPartName("Y4900578", "M21-125-C-342-YL") }, false, true, false, 21,    0,    0,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900577", "M21-1250-427") }, false, false, true,      50,    0,    0,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y5027106", "M21-131-461"), new IdentifiedPartName("Y4918683", "M21-131-499"), new IdentifiedPartName("Y4918688", "M21-17-423") }, true, false, false,  50,   100,   7,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4918676", "M21-18-427") }, true, false, true,        37,   100,   9,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4918685", "M21-136-499"), new IdentifiedPartName("Y4918690", "M21-30-423") }, true, false, false,  75,   150,   0,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4918691", "M21-137-423"), new IdentifiedPartName("Y4918686", "M21-137-499") }, true, false, false,   75,   200,   0,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900579", "M21-1500-427") }, false, false, true,      50,    0,  23,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4918689", "M21-18-423"), new IdentifiedPartName("Y4918684", "M21-18-499") }, true, false, false,  75,   100,    0,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900580", "M21-187-C-342"), new IdentifiedPartName("Y4900581", "M21-187-C-342-YL") }, false, true, false,     31,    0,    0,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4857738", "M21-250-414"), new IdentifiedPartName("Y4900602", "M21-250-423"), new IdentifiedPartName("Y4900603", "M21-250-430"), new IdentifiedPartName("Y4900604", "M21-250-430-WT-CL"), new IdentifiedPartName("Y4900605", "M21-250-595-WT"), new IdentifiedPartName("Y4900606", "M21-250-595-YL") }, false, false, false, 25,    0,    0,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900607", "M21-250-C-342"), new IdentifiedPartName("Y4900608", "M21-250-C-342-YL") }, false, true, false,     41,    0,    0,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900609", "M21-375-423"), new IdentifiedPartName("Y4900610", "M21-375-430"), new IdentifiedPartName("Y4900611", "M21-375-430-WT-CL"), new IdentifiedPartName("Y4900612", "M21-375-461"), new IdentifiedPartName("Y4900613", "M21-375-488"), new IdentifiedPartName("Y4900614", "M21-375-499"), new IdentifiedPartName("Y4900616", "M21-375-595-BK"), new IdentifiedPartName("Y4900617", "M21-375-595-BL"), new IdentifiedPartName("Y4900618", "M21-375-595-BR"), new IdentifiedPartName("Y4900619", "M21-375-595-GN"), new IdentifiedPartName("Y4900620", "M21-375-595-GY"), new IdentifiedPartName("Y4900621", "M21-375-595-OR"), new IdentifiedPartName("Y4900622", "M21-375-595-PL"), new IdentifiedPartName("Y4900623", "M21-375-595-RD"), new IdentifiedPartName("Y4900624", "M21-375-595-WT"), new IdentifiedPartName("Y4900625", "M21-375-595-YL"), new IdentifiedPartName("Y4900626", "M21-375-7425") }, false, false, false, 37,    0,    8,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900615", "M21-375-499-TB") }, false, false, false, 37,    0,    8,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900627", "M21-375-C-342"), new IdentifiedPartName("Y4900628", "M21-375-C-342-YL") }, false, true, false,     60,    0,    0,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4939593", "M21-500-403"), new IdentifiedPartName("Y4857739", "M21-500-414"), new IdentifiedPartName("Y4900629", "M21-500-423"), new IdentifiedPartName("Y4900630", "M21-500-430"), new IdentifiedPartName("Y4900631", "M21-500-430-WT-CL"), new IdentifiedPartName("Y4900632", "M21-500-461"), new IdentifiedPartName("Y4900633", "M21-500-488"), new IdentifiedPartName("Y4900634", "M21-500-499"), new IdentifiedPartName("Y4939571", "M21-500-581"), new IdentifiedPartName("Y4900636", "M21-500-595-BK"), new IdentifiedPartName("Y4900637", "M21-500-595-BL"), new IdentifiedPartName("Y4900638", "M21-500-595-BR"), new IdentifiedPartName("Y4900639", "M21-500-595-GN"), new IdentifiedPartName("Y4900640", "M21-500-595-GY"), new IdentifiedPartName("Y4900641", "M21-500-595-OR"), new IdentifiedPartName("Y4900642", "M21-500-595-PL"), new IdentifiedPartName("Y4900643", "M21-500-595-RD"), new IdentifiedPartName("Y4900644", "M21-500-595-WT"), new IdentifiedPartName("Y4900645", "M21-500-595-YL"), new IdentifiedPartName("Y4900646", "M21-500-7425") }, false, false, false, 50,    0,    9,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900635", "M21-500-499-TB") }, false, false, false, 50,    0,    9,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900654", "M21-750-499"), new IdentifiedPartName("Y4900647", "M21-750-403"), new IdentifiedPartName("Y4857740", "M21-750-414"), new IdentifiedPartName("Y4900648", "M21-750-423"), new IdentifiedPartName("Y4900650", "M21-750-430"), new IdentifiedPartName("Y4900651", "M21-750-430-WT-CL"), new IdentifiedPartName("Y4900652", "M21-750-461"), new IdentifiedPartName("Y4900653", "M21-750-488"), new IdentifiedPartName("Y4939592", "M21-750-581"), new IdentifiedPartName("Y4900655", "M21-750-595-BK"), new IdentifiedPartName("Y4900656", "M21-750-595-BL"), new IdentifiedPartName("Y4900657", "M21-750-595-BR"), new IdentifiedPartName("Y4900658", "M21-750-595-GN"), new IdentifiedPartName("Y4900659", "M21-750-595-GY"), new IdentifiedPartName("Y4900660", "M21-750-595-OR"), new IdentifiedPartName("Y4900661", "M21-750-595-PL"), new IdentifiedPartName("Y4900662", "M21-750-595-RD"), new IdentifiedPartName("Y4900663", "M21-750-595-WT"), new IdentifiedPartName("Y4900664", "M21-750-595-YL"), new IdentifiedPartName("Y4900665", "M21-750-7425") }, false, false, false, 75,    0,    0,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900649", "M21-750-427") }, false, false, true,       37,    0,   37,         0)      ,
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4918678", "M21-89-427") }, true, false, false,        50,    50,    7,         0),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4918680", "M21R0-206-427") }, true, false, false,      50,    70,    7,        70),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4918681", "M21RO-207-427") }, true, false, false,      50,   110,    7,       110),
        new IdentifiedPartInfo(new IdentifiedPartName[] { new IdentifiedPartName("Y4900654", "M21-750-499") }, false, false, false,       75,    0,    9,         0)
      } );

    /// <summary>
    /// Created once at type initialisation and returned for every invalid-media state, so all such
    /// states share this one object.
    /// </summary>
    static private IdentifiedPartInfo _invalidMediaPart = new IdentifiedPartInfo();

    /// <summary>
    /// The read-only wrapper stops callers from adding, removing or replacing rows, and each row
    /// exposes only getters.
    /// </summary>
    public static System.Collections.ObjectModel.ReadOnlyCollection<IdentifiedPartInfo> PotentialParts {
      get {
        return _potentialParts;
      }
    }

    public static IdentifiedPartInfo InvalidMediaPart { get { return _invalidMediaPart; } }

  }

}
