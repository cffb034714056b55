/*
 * Keeps a short most-recent-first list of SVG file strings in app preferences as a JSON array.
 * AddRecentSvg reads the current list through GetRecentSvgs, moves or inserts the new entry at the
 * front, trims the list to the cap and writes the array back. Both methods log and swallow any
 * exception.
 */
using Newtonsoft.Json;
using CymeNia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneNor
{
    internal class RecentSvgsManager
    {
        /// <summary>
        /// The cap is applied on read by Take and on add by dropping the last entry.
        /// </summary>
        private const int _maxNumberOfRecentSvgsToSave = 10;

        private const string _appDefaultSettingsRecentSvgsCacheKey = "app_appDefaultSettingsRecentSvgsCacheKey";

        public static IEnumerable<string> GetRecentSvgs()
        {
            try
            {
                string? serializedRecentSvgs = Settings.GetSettings(_appDefaultSettingsRecentSvgsCacheKey, null); // Returns null if not found.
                if (serializedRecentSvgs is null)
                {
                    return Enumerable.Empty<string>();
                }

                // Take also trims an over-long stored array, so a list saved with more entries is
                // cut to ten on read.
                return JsonConvert.DeserializeObject<IEnumerable<string>>(serializedRecentSvgs)?.Take(_maxNumberOfRecentSvgsToSave);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(typeof(RecentSvgsManager), ex, "Error when getting recent svgs list.");

                return Enumerable.Empty<string>();
            }
        }

        public static void AddRecentSvg(string svgFile)
        {
            if (svgFile is null)
            {
                return;
            }

            try
            {
                var recentSvgs = GetRecentSvgs().Distinct().ToList();

                // Remove any existing svgs that might match.
                int indexOfSvg = recentSvgs.FindIndex(svg => svg.Equals(svgFile, StringComparison.OrdinalIgnoreCase));
                // A new entry added to a full list of ten drops the oldest, giving ten again after
                // the insert. A known entry, matched case-insensitively, is moved to the front
                // with the new string's casing.
                if (indexOfSvg == -1)
                {
                    // Svg isn't in the list.
                    if (recentSvgs.Count == _maxNumberOfRecentSvgsToSave)
                    {
                        // Remove last one in list.
                        recentSvgs.RemoveAt(recentSvgs.Count - 1);
                    }
                }
                else
                {
                    // Remove the svg that was already in the list.
                    recentSvgs.RemoveAt(indexOfSvg);
                }

                // Add svg to the top of the list.
                recentSvgs.Insert(0, svgFile);

                Settings.SetSettings(_appDefaultSettingsRecentSvgsCacheKey, JsonConvert.SerializeObject(recentSvgs));
            }
            catch (Exception ex)
            {
                // A failure before the write leaves the stored list as it was.
                ProxyLogger.Instance.Error(typeof(RecentSvgsManager), ex, "Error when saving recent svgs list.");
            }
        }
    }
}
