/*
 * Keeps a most-recent-first list of part Y numbers for each app type, stored in app preferences as
 * one JSON dictionary. Every public call rereads and deserializes the whole dictionary, changes it
 * and writes it all back, so nothing stays in memory between calls. Reading also upgrades older
 * data that held part names: when detected, the names are turned into Y numbers and saved. Adding
 * keeps one entry per part name, looked up in the parts database, and caps each list.
 */
using BelneNor.Models.AppDefaults;
using Newtonsoft.Json;
using CymeNia.LabelPartsDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneNor
{
    public static class RecentPartsPerAppManager
    {
        /// <summary>
        /// Cap on each app's list; AddRecentPartForApp trims anything from this index onward after
        /// inserting the newest entry.
        /// </summary>
        private const int _numberOfRecentPartsToSave = 30;

        private const string _appDefaultSettingsRecentUsedPartsPerAppDictionaryCacheKey = "app_appDefaultSettingsRecentUsedPartsPerAppDictionaryCacheKey";

        /// <summary>
        /// Returns a list from a freshly deserialized dictionary, so changing it has no effect on
        /// what is stored; an app with no entry gets an empty list.
        /// </summary>
        public static IEnumerable<string> GetRecentPartsForApp(AppType appType)
        {
            var recentPartsPerAppDictionary = GetRecentPartsPerAppDictionary();

            if (recentPartsPerAppDictionary.ContainsKey(appType))
            {
                return recentPartsPerAppDictionary[appType];
            }
            else
            {
                return new List<string>(0);
            }
        }

        /// <summary>
        /// Puts a Y number at the front of the app's list. A null Y number is ignored, and an app
        /// with no list yet gets a one-item list without any of the database lookups below.
        /// </summary>
        public static void AddRecentPartForApp(AppType appType, string partYNumber)
        {
            if (partYNumber is null)
            {
                return;
            }

            var recentPartsPerAppDictionary = GetRecentPartsPerAppDictionary();

            if (recentPartsPerAppDictionary.ContainsKey(appType))
            {
                var partsDb = Common.GetPartsDb();
                // The new part may not resolve; its name is then null, and no resolved recent
                // entry counts as a match for it.
                var labelPart = partsDb.GetLabelPartByYNumber(partYNumber, true);

                // Remove any existing parts with the same name.
                // This is because the same part might have a lot of different Y numbers that all represent the same part.
                // We don't want to put the user's list of recent parts with a ton of different Y numbers.
                foreach (var yNumber in recentPartsPerAppDictionary[appType].ToList())
                {
                    var recentlyUsedPart = partsDb.GetLabelPartByYNumber(yNumber, true);
                    // An entry is dropped when it shares the new part's name, compared
                    // case-insensitively, or when it does not resolve at all; only resolved
                    // entries with a different name are kept. An earlier copy of the same Y number
                    // is removed either way: it matches by name when it resolves and is dropped
                    // when it does not.
                    if (recentlyUsedPart is not null)
                    {
                        if (!recentlyUsedPart.Name.Equals(labelPart?.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                    }

                    // Removing from the live list is allowed because the loop walks a ToList copy,
                    // and each duplicate occurrence is visited in turn.
                    recentPartsPerAppDictionary[appType].Remove(yNumber);
                }

                recentPartsPerAppDictionary[appType].Insert(0, partYNumber);

                // With exactly 30 entries nothing is collected, because the loop starts at index
                // 30. With 31, for example after inserting a new name into a full list, index 30
                // is collected and removed, leaving 30.
                if (recentPartsPerAppDictionary[appType].Count >= _numberOfRecentPartsToSave)
                {
                    var yNumbersToBeRemoved = new List<string>();
                    // Only save a certain amount of parts.
                    for (int i = _numberOfRecentPartsToSave; i < recentPartsPerAppDictionary[appType].Count; i++)
                    {
                        yNumbersToBeRemoved.Add(recentPartsPerAppDictionary[appType][i]);
                    }

                    foreach (var yNumber in yNumbersToBeRemoved)
                    {
                        if (recentPartsPerAppDictionary[appType].Contains(yNumber))
                        {
                            recentPartsPerAppDictionary[appType].Remove(yNumber);
                        }
                    }
                }
            }
            else
            {
                recentPartsPerAppDictionary.Add(appType, [partYNumber]);
            }

            // Writes the whole dictionary, including the lists of other app types, back under the
            // single key.
            PersistRecentUsedPartsPerAppDictionaryToDisk(recentPartsPerAppDictionary);
        }

        /// <summary>
        /// Removes every case-insensitive match of the Y number without any name lookup; nothing is
        /// written when the app has no list.
        /// </summary>
        public static void DeletePartFromRecentUsedPartsForApp(AppType appType, string partYNumber)
        {
            var recentPartsPerAppDictionary = GetRecentPartsPerAppDictionary();

            if (recentPartsPerAppDictionary.ContainsKey(appType))
            {
                recentPartsPerAppDictionary[appType].RemoveAll(y => y.Equals(partYNumber, StringComparison.OrdinalIgnoreCase));

                PersistRecentUsedPartsPerAppDictionaryToDisk(recentPartsPerAppDictionary);
            }
        }

        /// <summary>
        /// Returns an empty dictionary when nothing is stored or anything fails, so callers never
        /// get null. The outer catch covers bad JSON, including a stored JSON null, which makes Any
        /// throw; the inner catch covers the migration lookups.
        /// </summary>
        private static Dictionary<AppType, List<string>> GetRecentPartsPerAppDictionary()
        {
            string? serializedRecentDictionary = Settings.GetSettings(_appDefaultSettingsRecentUsedPartsPerAppDictionaryCacheKey, null); // Returns null if not found.
            if (serializedRecentDictionary is null)
            {
                return [];
            }
            else
            {
                try
                {
                    var recentPartsPerAppDictionary = JsonConvert.DeserializeObject<Dictionary<AppType, List<string>>>(serializedRecentDictionary, new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.Auto
                    });

                    if (recentPartsPerAppDictionary.Any(p => p.Value.Count > 0))
                    {
                        try
                        {
                            var partsDb = Common.GetPartsDb();
                            // If the first value of the first non-empty stored list resolves as a part name, the stored lists
                            // are taken to hold names, not Y numbers. Every entry is then replaced
                            // by the Y number of its first related part and the result saved, so
                            // this conversion runs only once.
                            if (partsDb.GetLabelPartByName(recentPartsPerAppDictionary.First(p => p.Value.Count > 0).Value.First(), true) is not null)
                            {
                                foreach (var appType in recentPartsPerAppDictionary)
                                {
                                    var yNumbers = new List<string>(appType.Value.Count);
                                    foreach (var yNumber in appType.Value)
                                    {
                                        // A name that no longer resolves, or a part with no
                                        // related parts, throws here. The inner catch then returns
                                        // an empty dictionary and the stored names stay
                                        // unconverted, but the next AddRecentPartForApp call
                                        // writes its new dictionary over them.
                                        yNumbers.Add(partsDb.GetLabelPartByName(yNumber, true).RelatedParts.First().YNumber);
                                    }

                                    // Only the contents of each list change, not the dictionary's
                                    // entries, so modifying them while enumerating the dictionary
                                    // is permitted.
                                    appType.Value.Clear();
                                    appType.Value.AddRange(yNumbers);
                                }

                                PersistRecentUsedPartsPerAppDictionaryToDisk(recentPartsPerAppDictionary);
                            }
                        }
                        catch (Exception ex)
                        {
                            CymeNia.Logging.ProxyLogger.Instance.Error(typeof(AppSettings), ex, "Error was handled while trying to deserialize recent used parts per app.");

                            return [];
                        }
                    }

                    return recentPartsPerAppDictionary;
                }
                catch (Exception ex)
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(typeof(AppSettings), ex, "Error was handled while trying to deserialize recent used parts per app.");

                    return [];
                }
            }
        }
        /// <summary>
        /// Uses the same serializer settings as the read, so the stored shape round-trips.
        /// </summary>
        private static void PersistRecentUsedPartsPerAppDictionaryToDisk(Dictionary<AppType, List<string>> recentUsedPartsPerAppDictionary)
        {
            Settings.SetSettings(_appDefaultSettingsRecentUsedPartsPerAppDictionaryCacheKey, JsonConvert.SerializeObject(recentUsedPartsPerAppDictionary, new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto
            }));
        }
    }
}
