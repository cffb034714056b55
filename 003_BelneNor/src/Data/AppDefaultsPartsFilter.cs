/*
 * Builds, for each label application type, the list of label parts a user can choose from. It does
 * this by filtering the shared parts database by family, tag, zone, size, printer type and
 * hard-coded name lists grouped by printer line. GetAppDefaultsParts picks a private builder by
 * app type and then drops multi-column parts that print in portrait. Each builder caches its
 * sorted result in a static Lazy field on first use, so later calls skip the database query.
 * InvalidateCachedPartsLists clears every cache field, so the next request per app type rebuilds
 * from what the parts database holds at that moment.
 */
namespace BelneNor.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BelneNor.ExtensionMethods;
    using BelneNor.Models.AppDefaults;
    using CymeNia.LabelPartsDB;

    /// <summary>
    /// Dynamically filters part lists for <see cref="AppDefaults"/>.
    /// </summary>
    public static class AppDefaultsPartsFilter
    {
        /// <summary>
        /// Name lists are matched against a part's Name with List.Contains, so a match needs the
        /// whole string to be equal, case included, and each check scans the list. An entry listed
        /// twice, as "M-125-342" is here, changes nothing in any result. These lists are read by
        /// the builders below and by DebugOnlyGetHardcodedPartNameLists.
        /// </summary>
        private static readonly List<string> BMP51SleeveParts = new List<string>
        {
            "M-125-342", "M-125-075-342", "M-125-342", "M-125-7641", "M-187-075-342", "M-187", "M-250-075-342", "M-375", "MC-125", "MC-187", "MC-250", "MC1-375-342", "M-375-075-342"
        };

        private static readonly List<string> M211SleeveParts = new List<string>
        {
            "M21-125-C", "M21-187-C", "M21-250-C", "M21-375-C"
        };

        /// <summary>
        /// Holds M6, M7 and BM names together. Names repeated in this list still match a part only
        /// once, and the Union steps in the builders keep each part once.
        /// </summary>
        private static readonly List<string> M610M710SleeveParts = new List<string>
        {
            "M6-187-1", "M6-250-1", "M6-250-175", "M6-125-1", "M6-187-175", "M6-375-175", "M6-375-1", "M6-500-175", "M6-125-175", "M6-500-1", "M6-094-1", "M6-1000-175",
            "M6-750-175", "M6-094-175", "M6-1000-1", "M6-250-2-R", "M6-750-2-R", "M6-187-2-R", "M6-750-1-342", "M6-750-1-345", "M6-1000-2-R", "M6-375-2-R", "M6-500-2-R",
            "M6-125-2-R", "M6-094-2-R", "M6-187-175", "M6-500-1", "M6-250-1", "M6-250-175", "M6-125-1", "M6-94-1", "M6-250-175", "M6-1000-175", "M6-187-175", "M6-187-1",
            "M6-125-175", "M6-500-175", "M6-750-175", "M6-1000-1", "M6-375-1", "M6-375-175", "M6-250-1", "M6-94-175", "M6-500-1", "M6-750-1-342", "M6-750-1-345", "M6-30", "M6-15",
            "M6-30", "M7-094-1", "M7-094-175", "M7-1000-1", "M7-1000-175", "M7-125-1", "M7-125-175", "M7-187-1", "M7-187-175", "M7-250-1", "M7-250-175", "M7-375-1", "M7-375-175",
            "M7-500-1", "M7-500-175", "BM-094-1", "BM-125-1", "BM-187-1", "BM-187-175", "BM-250-1", "BM-375-1", "BM-500-1", "M7-750-1", "M7-750-175", "BM-125-175", "BM-375-175"
        };

        private static readonly List<string> BMP51VialParts = new List<string>
        {
            "M-112", "M-117", "M-118", "M-118-494", "M-120", "M-120-494", "M-122-461", "M-123-461", "M-124", "M-124-461", "M-125", "M-125-461", "M-126-461", "M-130", "M-131",
            "M-131-494", "M-155", "M-156", "M-31-7425", "M-72-461", "M-74-461", "M-75-461", "M-78-492", "M-82", "M-83", "M-83-499", "M-86-461", "M-95", "MC-1000", "M5C-1250",
            "MC-375", "MC-500"
        };

        private static readonly List<string> BMP61M611VialParts = new List<string>
        {
            "M61-117", "M61-120", "M61-124", "M61-130", "M61-156", "M61-17", "M61-17-494", "M61-18", "M61-19", "M61-199", "M61-201-461", "M61-203-461", "M61-31", "M61-82", "M61-83", "M61-98",
            "M61-98-494", "M61C-1000", "M61C-1250-461", "M61C-375-461", "M61C-500-461", "M61C-500-492", "PTL-108-461", "PTL-117", "PTL-72-461", "PTL-73-461", "PTL-74-461", "PTL-75-461", "PTL-77-461", "PTL-79-461", "PTL-82", "PTL-83", "PTL-86-461", "PTL-98"
        };

        private static readonly List<string> M610M710VialParts = new List<string>
        {
            "M6-117", "M6-120", "M6-124", "M6-130", "M6-156", "M6-17", "M6-17-494", "M6-18", "M6-19", "M6-199", "M6-201", "M6-203-461", "M6-31", "M6-82", "M6-83", "M6-98",
            "M6-98-494", "M6C-1000", "M6C-375-461", "M6C-500-461", "M6C-500-492", "M6-108", "M6-117", "M6-72", "M6-73", "M6-74-461", "M6-75-461", "M6-77", "M6-82", "M6-83", "M6-86", "M6-98"
        };

        /// <summary>
        /// The M21 vial, slide and tube lists share most of their names, so one M21 part can show
        /// up under the Vial, Slide and Tube app types at once.
        /// </summary>
        private static readonly List<string> M211VialParts = new List<string>
        {
            "M21-375", "M21-500", "M21-750", "M21-137", "M21-136", "M21-18", "M21-131", "M21-11", "M21-137", "M21-30", "M21-18", "M21-17", "M21-7"
        };

        private static readonly List<string> BMP51SlideParts = new List<string>
        {
            "M-97-481", "M-97", "M-195", "M-194-481"
        };

        private static readonly List<string> BMP61M611SlideParts = new List<string>
        {
            "M61-195", "M61-97", "PTL-80", "PTL-97"
        };

        private static readonly List<string> M610M710SlideParts = new List<string>
        {
            "M6-195", "M6-97", "M6-80", "M7-97", "M7-80", "M7-81"
        };

        private static readonly List<string> M211SlideParts = new List<string>
        {
            "M21-375", "M21-500", "M21-750", "M21-137", "M21-136", "M21-18", "M21-131", "M21-11", "M21-137", "M21-30", "M21-17", "M21-7"
        };

        private static readonly List<string> BMP51TubeParts = new List<string>
        {
            "M-103", "M-11", "M-112", "M-117", "M-118", "M-118-494", "M-119-461", "M-120", "M-120-494", "M-122-461", "M-123-461", "M-124", "M-124-461", "M-125", "M-125-461", "M-126-461",
            "M-128", "M-129-461", "M-130", "M-131", "M-131-494", "M-132", "M-155", "M-156", "M-163", "M-17", "M-31-7425", "M-72-461", "M-74-461", "M-75-461", "M-78-432", "M-78-492",
            "M-82", "M-83", "M-83-499", "M-86-461", "M-95", "MC-1000", "M5C-1250", "MC-375", "MC-500"
        };

        private static readonly List<string> BMP61M611TubeParts = new List<string>
        {
            "M61-103", "M61-117", "M61-120", "M61-121", "M61-122-461", "M61-123-461", "M61-124", "M61-130", "M61-132", "M61-156", "M61-17", "M61-17-494", "M61-18", "M61-19", "M61-199",
            "M61-201-461", "M61-202-461", "M61-203-461", "M61-31", "M61-82", "M61-83", "M61-98", "M61-98-494", "M61C-1000", "M61C-1250-461", "M61C-375-461", "M61C-500-461", "M61C-500-492",
            "PTL-108-461", "PTL-117", "PTL-72-461", "PTL-73-461", "PTL-74-461", "PTL-75-461", "PTL-76-461", "PTL-77-461", "PTL-79-461", "PTL-82", "PTL-83", "PTL-86-461"
        };

        private static readonly List<string> M610M710TubeParts = new List<string>
        {
            "M6-103",  "M6-117", "M6-120", "M6-121", "M6-122", "M6-123", "M6-124", "M6-130", "M6-132",  "M6-156", "M6-17", "M6-17-494", "M6-18", "M6-19", "M6-199",
            "M6-201", "M6-202", "M6-203-461", "M6-31", "M6-82", "M6-83", "M6-98", "M6-98-494", "M6C-1000", "M6C-375-461", "M6C-500-461", "M6C-500-492", "M6-108", "M6-117", "M6-72",
            "M6-73", "M6-74-461", "M6-75-461", "M6-76-461", "M6-77", "M6-79", "M6-82", "M6-83", "M6-86", "M7-100", "M7-106", "M7-115", "M7-116", "M7-119", "M7-19-461", "M7-31-461",
            "M7-73", "M7-76", "M7-86", "BM-75"
        };

        private static readonly List<string> M211TubeParts = new List<string>
        {
            "M21-375", "M21-500", "M21-750", "M21-375", "M21-137", "M21-136", "M21-18", "M21-131", "M21-11", "M21-30", "M21-17", "M21-7"
        };

        /// <summary>
        /// Safety name lists are read only by GetSafetyParts and by the debug name listing.
        /// </summary>
        private static readonly List<string> BMP61M611SafetyParts = new List<string>
        {
            "M61C-2000", "PTL-43", "M61-38-595-CAUTION", "M61-38-595-DANGER", "M61-38-595-WARNING", "PTL-37-483-WARNING", "PTL-38-483-WARNING"
        };

        /// <summary>
        /// Entries such as "BMC-2000 WITH NOTCH AS DIE CUT" must equal a part's full Name, spaces
        /// included, to match.
        /// </summary>
        private static readonly List<string> M610M710SafetyParts = new List<string>
        {
            "M6C-2000", "M6C-1900", "M6-38-595-CAUTION", "M6-38-595-DANGER", "M6-38-595-WARNING", "M6-37-483-WARNING", "M6-38-483-WARNING", "M7-38-483",
            "BMC-2000 WITH NOTCH AS DIE CUT", "BM7C-2000-CDC"
        };

        private static readonly List<string> I5300S3700SafetyParts = new List<string>
        {
            "B30C-2250", "B30C-3000", "B30C-4000", "B30-241-PREPRINTED", "B30-25-PREPRINTED"
        };

        /// <summary>
        /// Cache for GetCableFlagParts. Each of these Lazy fields is null until its builder first
        /// runs, and again after InvalidateCachedPartsLists. Once set, its list is reused for every
        /// later request for that app type.
        /// </summary>
        private static Lazy<List<LabelPartInfo>> _cableFlagParts;

        private static Lazy<List<LabelPartInfo>> _cableWrapParts;

        private static Lazy<List<LabelPartInfo>> _patchPanelParts;

        private static Lazy<List<LabelPartInfo>> _sleeveParts;

        private static Lazy<List<LabelPartInfo>> _vialParts;

        private static Lazy<List<LabelPartInfo>> _slideParts;

        private static Lazy<List<LabelPartInfo>> _tubeParts;

        private static Lazy<List<LabelPartInfo>> _safetyParts;

        private static Lazy<List<LabelPartInfo>> _breakerBoxParts;

        private static Lazy<List<LabelPartInfo>> _terminalBlockParts;

        /// <summary>
        /// Gets the parts for an app default.
        /// </summary>
        /// <param name="appType">The <see cref="AppType"/> containter.</param>
        /// <returns>A collection of parts.</returns>
        public static IEnumerable<LabelPartInfo> GetAppDefaultsParts(AppType appType)
        {
            IEnumerable<LabelPartInfo> partsList;

            // Each named case returns a cached, name-sorted list. Only the default branch queries
            // the database on every call and caches nothing.
            switch (appType)
            {
                case AppType.BreakerBox:
                    partsList = GetBreakerBoxParts();
                    break;
                case AppType.CableFlag:
                    partsList = GetCableFlagParts();
                    break;
                case AppType.CableWrapSleeve:
                    partsList = GetSleeveParts();
                    break;
                case AppType.PatchPanel:
                    partsList = GetPatchPanelParts();
                    break;
                case AppType.CableWrap:
                    partsList = GetCableWrapParts();
                    break;
                case AppType.Vial:
                    partsList = GetVialParts();
                    break;
                case AppType.Slide:
                    partsList = GetSlideParts();
                    break;
                case AppType.Tube:
                    partsList = GetTubeParts();
                    break;
                case AppType.Safety:
                    partsList = GetSafetyParts();
                    break;
                case AppType.TerminalBlock:
                    partsList = GetTerminalBlockParts();
                    break;
                default:
                    // Any app type without its own case falls back to every part in the database,
                    // sorted by name.
                    partsList = Common.GetPartsDb().Parts.OrderBy(p => p.Name);
                    break;
            }

            // Runs after every branch, cached or not, so the cached lists still hold multi-column
            // portrait parts and only the returned sequence drops them. For example, a
            // multi-column portrait part is removed, while a multi-column landscape part or any
            // single-column part passes. The Where is deferred and is evaluated each time the
            // caller enumerates the result.
            return partsList.Where(p => !p.IsMultiColumn || p.OutputOrientation != LabelOutputOrientation.Portrait);
        }

        /// <summary>
        /// Used to debug the parts lists and associated parts DB.
        /// </summary>
        /// <returns>Gets distinct list of hardcoded part names.</returns>
        public static IEnumerable<string> DebugOnlyGetHardcodedPartNameLists()
        {
            // Concat keeps every list's entries in order, duplicates included, and Distinct then
            // keeps the first occurrence of each name. So "M-125-342", listed twice in the BMP51
            // sleeve list, appears once. Nothing here reads the parts database, so names with no
            // matching part are listed too.
            return BMP51SleeveParts.Concat(M211SleeveParts)
                .Concat(M610M710SleeveParts)
                .Concat(BMP51VialParts)
                .Concat(BMP61M611VialParts)
                .Concat(M610M710VialParts)
                .Concat(M211VialParts)
                .Concat(BMP51SlideParts)
                .Concat(BMP61M611SlideParts)
                .Concat(M610M710SlideParts)
                .Concat(M211SlideParts)
                .Concat(BMP51TubeParts)
                .Concat(BMP61M611TubeParts)
                .Concat(M610M710TubeParts)
                .Concat(M211TubeParts)
                .Concat(BMP61M611SafetyParts)
                .Concat(M610M710SafetyParts)
                .Concat(I5300S3700SafetyParts)
                .Distinct();
        }

        /// <summary>
        /// Forces cached parts lists to be cleared so that downloaded parts updates can be used.
        /// </summary>
        public static void InvalidateCachedPartsLists()
        {
            // Clearing a field makes the next call for that app type rebuild its list from the
            // parts database. Every cached list is cleared.
            _cableFlagParts = null;
            _cableWrapParts = null;
            _patchPanelParts = null;
            _sleeveParts = null;
            _vialParts = null;
            _slideParts = null;
            _tubeParts = null;
            _safetyParts = null;
            _breakerBoxParts = null;
            _terminalBlockParts = null;
        }

        private static IEnumerable<LabelPartInfo> GetSleeveParts()
        {
            // The cache is reused only when its Lazy exists and has already produced a value. A
            // null field, at startup or after invalidation, falls through to a rebuild.
            if (_sleeveParts != null && _sleeveParts.IsValueCreated)
            {
                return _sleeveParts.Value;
            }

            // The database parts are fetched before the Lazy is built and are captured by its
            // delegate, so the list reflects the database as it is at this call.
            var allParts = Common.GetPartsDb().Parts;

            // Merges parts with the sleeve tag, one- or two-sided sleeve family parts, custom
            // die-cut parts, and parts named in any of the three sleeve lists. Union keeps each
            // part once, and the set is then sorted by name and materialised into a List.
            _sleeveParts = new Lazy<List<LabelPartInfo>>(() =>  allParts.Where(p => p.Tags.Contains("elm-sleeve")) // Returns all parts that have sleeve in its Tag property
                    .Union(allParts.Where(p => p.FamilyInfo.Id == LabelFamilyInfo.OneSidedSleevePartFamilyId || p.FamilyInfo.Id == LabelFamilyInfo.TwoSidedSleevePartFamilyId)) // Returns all parts that are considered sleeves
                    .Union(allParts.Where(p => p.IsCustom && p.FamilyInfo.Id == LabelFamilyInfo.DieCutPartFamilyId)) // Returns all parts that are considered sleeves
                    .Union(allParts.Where(p => BMP51SleeveParts.Contains(p.Name)))
                    .Union(allParts.Where(p => M211SleeveParts.Contains(p.Name)))
                    .Union(allParts.Where(p => M610M710SleeveParts.Contains(p.Name)))
                .OrderBy(p => p.Name).ToList());
            // Reading Value here runs the delegate at once, so the IsValueCreated check succeeds
            // on the next call.
            return _sleeveParts.Value;
        }

        private static IEnumerable<LabelPartInfo> GetCableFlagParts()
        {
            if (_cableFlagParts != null && _cableFlagParts.IsValueCreated)
            {
                return _cableFlagParts.Value;
            }

            var allParts = Common.GetPartsDb().Parts;

            // Step order decides membership. First, continuous and terminal block parts,
            // flag-tagged parts, custom die-cut parts with no zones or one printable rectangular
            // zone, and large zoneless die-cut parts are merged. Then BMP51 sleeve names,
            // pre-printed parts and parts listing a printer type named "i7500" are removed.
            // Finally, flag-tagged parts are added back, so a flag-tagged pre-printed part
            // survives. As a size example, a zoneless die-cut part 6000 high and 5000 wide named
            // "M6-80" passes, while one named "M21-7" or 4999 high does not.
            _cableFlagParts = new Lazy<List<LabelPartInfo>>(() => 
                allParts.Where(p => p.FamilyInfo.Id == LabelFamilyInfo.ContinuousPartFamilyId || p.FamilyInfo.Id == LabelFamilyInfo.TerminalBlockPartFamilyId) // Returns all continuous and terminal parts
                   .Union(allParts.Where(p => p.Tags.Contains("elm-flag"))) // Get all parts that have flag in the Tag property
                   .Union(allParts.Where(p => p.IsCustom && p.FamilyInfo.Id == LabelFamilyInfo.DieCutPartFamilyId && (p.Zones.Count == 0 || p.Zones.Count == 1 && p.Zones.Single().ZoneType == ZoneType.Printable && p.Zones.Single().Shape == ZoneShape.Rectangle))) // Get all custom segmented that have no zones or only one normal rectangular zone
                   .Union(allParts.Where(p => p.FamilyInfo.Id == LabelFamilyInfo.DieCutPartFamilyId && p.Zones.Count == 0 && p.Height >= 5000 && p.Width >= 5000 && !p.Name.StartsWith("M21"))) // Part number must be 5000 microns or bigger and the width and cannot start with "M21"
                   .Except(allParts.Where(p => BMP51SleeveParts.Contains(p.Name) || p.IsPrePrinted))
                   .Except(allParts.Where(p => p.PrinterTypes.Any(printerType => printerType.Name == "i7500")))
                   .Union(allParts.Where(p => p.Tags.Contains("elm-flag")))
           .OrderBy(p => p.Name).ToList()
            );
            return _cableFlagParts.Value;
        }

        private static IEnumerable<LabelPartInfo> GetCableWrapParts()
        {
            if (_cableWrapParts != null && _cableWrapParts.IsValueCreated)
            {
                return _cableWrapParts.Value;
            }

            var allParts = Common.GetPartsDb().Parts;
            
            // Die-cut parts pass when they have no zones or when their first zone is printable and
            // rectangular, so a part with several zones can qualify on its first zone alone.
            // Self-lam wrap parts are added after the i7500 removal, so they are kept even if they
            // are i7500 parts. BMP51 sleeve names are removed last, which takes them out even when
            // they are self-lam wrap parts.
            _cableWrapParts = new Lazy<List<LabelPartInfo>>(() => allParts.Where(p => p.FamilyInfo.Id == LabelFamilyInfo.ContinuousPartFamilyId) // Returns all continuous parts
                    .Union(allParts.Where(p => p.FamilyInfo.Id == LabelFamilyInfo.DieCutPartFamilyId && (p.Zones.Count == 0 || p.Zones.First().ZoneType == ZoneType.Printable && p.Zones.First().Shape == ZoneShape.Rectangle))) // Returns die cut parts with no zones and one normal zone
                .Except(allParts.Where(p => p.PrinterTypes.Any(printerType => printerType.Name == "i7500")))
                .Union(allParts.Where(p => p.IsSelfLamWrapPart()))   // Returns all self lam wrap finish parts
                .Except(allParts.Where(p => BMP51SleeveParts.Contains(p.Name)))
                .OrderBy(p => p.Name).ToList()

            );
            return _cableWrapParts.Value;
        }

        private static IEnumerable<LabelPartInfo> GetPatchPanelParts()
        {
            if (_patchPanelParts != null && _patchPanelParts.IsValueCreated)
            {
                return _patchPanelParts.Value;
            }

            var allParts = Common.GetPartsDb().Parts;
            // The width and pre-printed limits sit in the first Where and also cover terminal
            // block parts there. However, the final Union re-adds every terminal block family
            // part, so in the result these limits and the self-lam and i7500 removals only narrow
            // the continuous parts. For example, a pre-printed terminal block part 12000 wide is
            // dropped by the first step and returned by the last.
            _patchPanelParts = new Lazy<List<LabelPartInfo>>(() => allParts.Where(p => (p.FamilyInfo.Id == LabelFamilyInfo.ContinuousPartFamilyId || p.FamilyInfo.Id == LabelFamilyInfo.TerminalBlockPartFamilyId) && p.Width <= 10000 && !p.IsPrePrinted) // Return all continuous and terminal block parts that are at most 10000 wide and are not pre printed
                    .Except(allParts.Where(p => p.IsSelfLamWrapPart()))
                    .Except(allParts.Where(p => p.PrinterTypes.Any(printerType => printerType.Name == "i7500")))
                    .Union(allParts.Where(p => p.FamilyInfo.Id == LabelFamilyInfo.TerminalBlockPartFamilyId))
                    .OrderBy(p => p.Name).ToList()

            );
            return _patchPanelParts.Value;
        }

        private static IEnumerable<LabelPartInfo> GetVialParts()
        {
            if (_vialParts != null && _vialParts.IsValueCreated)
            {
                return _vialParts.Value;
            }

            var allParts = Common.GetPartsDb().Parts;
            // Vial parts come only from the four vial name lists and the vial tag. Family, size
            // and printer type play no part here, and a part named in several lists appears once.
            _vialParts = new Lazy<List<LabelPartInfo>>(() => allParts.Where(p =>  BMP51VialParts.Contains(p.Name)) // Filter the BMP51 material
                .Union(allParts.Where(p => BMP61M611VialParts.Contains(p.Name)))
                .Union(allParts.Where(p => M211VialParts.Contains(p.Name)))
                .Union(allParts.Where(p => M610M710VialParts.Contains(p.Name)))
                .Union(allParts.Where(p => p.Tags.Contains("elm-vial")))
                .OrderBy(p => p.Name).ToList()
            );
            return _vialParts.Value;
        }

        private static IEnumerable<LabelPartInfo> GetSlideParts()
        {
            if (_slideParts != null && _slideParts.IsValueCreated)
            {
                return _slideParts.Value;
            }

            var allParts = Common.GetPartsDb().Parts;
            // Built the same way as the vial list, from the four slide name lists and the slide
            // tag. Because the M21 slide names repeat the M21 vial and tube names, those parts
            // appear under all three app types.
            _slideParts = new Lazy<List<LabelPartInfo>>(() => allParts.Where(p => BMP51SlideParts.Contains(p.Name)) // Filter the BMP51 material
                   .Union(allParts.Where(p => BMP61M611SlideParts.Contains(p.Name)))
                   .Union(allParts.Where(p => M211SlideParts.Contains(p.Name)))
                   .Union(allParts.Where(p => M610M710SlideParts.Contains(p.Name)))
                   .Union(allParts.Where(p => p.Tags.Contains("elm-slide")))
                   .OrderBy(p => p.Name).ToList()
            );
            
            return _slideParts.Value;
        }

        private static IEnumerable<LabelPartInfo> GetTubeParts()
        {
            if (_tubeParts != null && _tubeParts.IsValueCreated)
            {
                return _tubeParts.Value;
            }

            var allParts = Common.GetPartsDb().Parts;
            // Built the same way as the vial list, from the four tube name lists plus parts with
            // the tube tag, each kept once and sorted by name.
            _tubeParts = new Lazy<List<LabelPartInfo>>(() => allParts.Where(p => BMP51TubeParts.Contains(p.Name)) // Filter the BMP51 material
                .Union(allParts.Where(p => BMP61M611TubeParts.Contains(p.Name)))
                .Union(allParts.Where(p => M211TubeParts.Contains(p.Name)))
                .Union(allParts.Where(p => M610M710TubeParts.Contains(p.Name)))
                .Union(allParts.Where(p => p.Tags.Contains("elm-tube")))
                .OrderBy(p => p.Name).ToList()
            );

            return _tubeParts.Value;
        }

        private static IEnumerable<LabelPartInfo> GetSafetyParts()
        {
            if (_safetyParts != null && _safetyParts.IsValueCreated)
            {
                return _safetyParts.Value;
            }

            var allParts = Common.GetPartsDb().Parts;
            // Safety parts come from the BMP61/M611, M610/M710 and I5300/S3700 safety lists plus
            // the safety tag. No BMP51 or M21 list is consulted.
            _safetyParts = new Lazy<List<LabelPartInfo>>(() => allParts.Where(p => BMP61M611SafetyParts.Contains(p.Name)) // Filter the BMP61/M611 material
                .Union(allParts.Where(p => M610M710SafetyParts.Contains(p.Name)))
                .Union(allParts.Where(p => I5300S3700SafetyParts.Contains(p.Name))) // I5300S3700 material filter
                .Union(allParts.Where(p => p.Tags.Contains("elm-safety")))
                .OrderBy(p => p.Name).ToList()
            );
            
            return _safetyParts.Value;
        }

        private static IEnumerable<LabelPartInfo> GetBreakerBoxParts()
        {
            if (_breakerBoxParts != null && _breakerBoxParts.IsValueCreated)
            {
                return _breakerBoxParts.Value;
            }

            var allParts = Common.GetPartsDb().Parts;
            // Keeps continuous and die-cut parts that are neither self-lam wrap nor pre-printed,
            // then removes parts for a printer type named "i7500". The breaker-box tag Union comes
            // last, so a tagged part is kept even if it is pre-printed, self-lam wrap or an i7500
            // part.
            _breakerBoxParts = new Lazy<List<LabelPartInfo>>(() => allParts.Where(p => (p.FamilyInfo.Id == LabelFamilyInfo.ContinuousPartFamilyId || p.FamilyInfo.Id == LabelFamilyInfo.DieCutPartFamilyId) && (!p.IsSelfLamWrapPart() && !p.IsPrePrinted)) // Get all continuous and die cut parts, remove self lam wrap
                .Except(allParts.Where(p => p.PrinterTypes.Any(printerType => printerType.Name == "i7500")))
                .Union(allParts.Where(p => p.Tags.Contains("elm-breakerbox")))
                .OrderBy(p => p.Name).ToList()
            );
            
            return _breakerBoxParts.Value;
        }

        private static IEnumerable<LabelPartInfo> GetTerminalBlockParts()
        {
            if (_terminalBlockParts != null && _terminalBlockParts.IsValueCreated)
            {
                return _terminalBlockParts.Value;
            }

            var allParts = Common.GetPartsDb().Parts;

            // The pre-printed test applies only to terminal block parts in the first step, and the
            // final Union adds back every terminal block family part. As a result, the i7500
            // removal affects only continuous parts, and every terminal block family part ends up
            // in the list.
            _terminalBlockParts = new Lazy<List<LabelPartInfo>>(() => allParts.Where(p => p.FamilyInfo.Id == LabelFamilyInfo.ContinuousPartFamilyId || (p.FamilyInfo.Id == LabelFamilyInfo.TerminalBlockPartFamilyId && !p.IsPrePrinted)) // Get all continuous and terminal block parts
                .Except(allParts.Where(p => p.PrinterTypes.Any(printerType => printerType.Name == "i7500")))
                .Union(allParts.Where(p => p.FamilyInfo.Id == LabelFamilyInfo.TerminalBlockPartFamilyId))
                .OrderBy(p => p.Name).ToList()
            );
            return _terminalBlockParts.Value;
        }
    }
}
