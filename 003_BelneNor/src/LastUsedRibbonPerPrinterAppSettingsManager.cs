/*
 * Remembers the last ribbon colour chosen for each printer and keeps it in app preferences as one
 * JSON dictionary keyed by printer name. The static constructor loads that dictionary once, the
 * first time the class is used. After that every read is served from memory, and every change
 * rewrites the whole stored JSON through PersistSettings. A null printer name maps to a shared
 * fallback key, and the nested converter is used only to read colours back, because writing uses
 * the default serialization.
 */
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace BelneNor
{
    internal static class LastUsedRibbonPerPrinterAppSettingsManager
    {
        /// <summary>
        /// Stands in for a null printer name, so a colour can still be stored and read when no
        /// printer is given; a printer actually named this would share the same entry.
        /// </summary>
        private const string NoPrintersKey = "NoPrinters";

        private const string AppDefaultSettingsLastUsedRibbonPerPrinterDictionaryCacheKey = "_appDefaultSettingsLastUsedRibbonPerPrinterDictionaryKey";
        /// <summary>
        /// In-memory copy that serves every read; after the constructor runs, the stored JSON is
        /// only written, never read again. Keys use the default case-sensitive comparer, so names
        /// differing only in case are separate entries.
        /// </summary>
        private static readonly Dictionary<string, Microsoft.Maui.Graphics.Color> _appDefaultSettingsLastUsedRibbonPerPrinterDictionary;
        /// <summary>
        /// Runs once before first use. Missing preferences give an empty dictionary. Unreadable
        /// JSON is logged and also gives an empty dictionary, and the next setter then overwrites
        /// the stored value with it.
        /// </summary>
        static LastUsedRibbonPerPrinterAppSettingsManager()
        {
            string? serializedRecentDictionary = Settings.GetSettings(AppDefaultSettingsLastUsedRibbonPerPrinterDictionaryCacheKey, null); // Returns null if not found.
            if (serializedRecentDictionary is null)
            {
                _appDefaultSettingsLastUsedRibbonPerPrinterDictionary = [];
            }
            else
            {
                try
                {
                    // The custom converter is needed only for reading, because Color is rebuilt
                    // from the hex string the default serializer writes, or from R, G, B and A fields.
                    _appDefaultSettingsLastUsedRibbonPerPrinterDictionary = 
                        JsonConvert.DeserializeObject<Dictionary<string, Microsoft.Maui.Graphics.Color>>(serializedRecentDictionary, new JsonSerializerSettings()
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                            Converters = new List<JsonConverter> { new JsonColorConverter() }
                        });
                }
                catch (Exception ex)
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(typeof(AppSettings), ex, "Error deserializing app settings for last used ribbon per printer dictionary.");
                    _appDefaultSettingsLastUsedRibbonPerPrinterDictionary = [];
                }
            }
        }

        /// <summary>
        /// Returns black for any printer with no stored colour, including the null-name entry
        /// before anything is saved; for example, a never-seen printer name yields black without
        /// adding a key.
        /// </summary>
        public static Microsoft.Maui.Graphics.Color GetLastUsedRibbonColorForPrinter(string? printerName = null)
        {
            Microsoft.Maui.Graphics.Color ribbonColor = Microsoft.Maui.Graphics.Colors.Black;
            string printerKey = printerName ?? NoPrintersKey;

            if (_appDefaultSettingsLastUsedRibbonPerPrinterDictionary.ContainsKey(printerKey))
            {
                ribbonColor = _appDefaultSettingsLastUsedRibbonPerPrinterDictionary[printerKey];
            }

            return ribbonColor;
        }

        /// <summary>
        /// Adds or replaces the entry and persists immediately, so each call costs one full
        /// serialization of the dictionary.
        /// </summary>
        public static void SetLastUsedRibbonColorForPrinter(Microsoft.Maui.Graphics.Color ribbonColor, string? printerName = null)
        {
            string printerKey = printerName ?? NoPrintersKey;

            if (_appDefaultSettingsLastUsedRibbonPerPrinterDictionary.ContainsKey(printerKey))
            {
                _appDefaultSettingsLastUsedRibbonPerPrinterDictionary[printerKey] = ribbonColor;
            }
            else
            {
                _appDefaultSettingsLastUsedRibbonPerPrinterDictionary.Add(printerKey, ribbonColor);
            }

            PersistSettings();
        }

        /// <summary>
        /// Moves a printer's colour to a new name. Both names must be non-null and the new name
        /// must be unused, or the method throws before changing anything; an unknown original name
        /// returns silently and writes nothing.
        /// </summary>
        public static void RenamePrinterForSettings(string? originalPrinterName, string? newPrinterName)
        {
            if (originalPrinterName is null || newPrinterName is null)
            {
                throw new ArgumentNullException("Printer name cannot be null.");
            }

            if (_appDefaultSettingsLastUsedRibbonPerPrinterDictionary.ContainsKey(newPrinterName))
            {
                throw new ArgumentException("Dictionary key already exists for the specified new printer name.", nameof(newPrinterName));
            }

            if (!_appDefaultSettingsLastUsedRibbonPerPrinterDictionary.ContainsKey(originalPrinterName))
            {
                return;
            }

            // The duplicate check above is what keeps this Add from throwing.
            _appDefaultSettingsLastUsedRibbonPerPrinterDictionary.Add(newPrinterName, _appDefaultSettingsLastUsedRibbonPerPrinterDictionary[originalPrinterName]);
            _appDefaultSettingsLastUsedRibbonPerPrinterDictionary.Remove(originalPrinterName);

            PersistSettings();
        }

        /// <summary>
        /// Null or unknown names return without touching the store, so only a real removal triggers
        /// a write.
        /// </summary>
        public static void DeleteSettingsForPrinter(string? printerName)
        {
            if (printerName is null)
            {
                return;
            }

            if (!_appDefaultSettingsLastUsedRibbonPerPrinterDictionary.ContainsKey(printerName))
            {
                return;
            }

            _appDefaultSettingsLastUsedRibbonPerPrinterDictionary.Remove(printerName);

            PersistSettings();
        }

        /// <summary>
        /// Serializes without the read-side converter, so colours are written in Json.NET's default
        /// form for Color, which the converter below must be able to read back.
        /// </summary>
        private static void PersistSettings()
        {
            Settings.SetSettings(AppDefaultSettingsLastUsedRibbonPerPrinterDictionaryCacheKey, JsonConvert.SerializeObject(_appDefaultSettingsLastUsedRibbonPerPrinterDictionary, new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto
            }));
        }

        /// <summary>
        /// Reads a Color from the hex string the default serializer writes (#RRGGBB, or #RRGGBBAA), or from
        /// an object with float fields R, G, B and A, each in the 0 to 1 range.
        /// A missing field throws, and the caller's catch then resets the dictionary.
        /// </summary>
        private class JsonColorConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
            {
                throw new NotSupportedException("Writing is handled by the default serialization.");
            }

            public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
            {
                // A JSON null comes back as a null colour; once stored, the key exists, so
                // GetLastUsedRibbonColorForPrinter returns that null rather than falling back to
                // black.
                if (reader.TokenType == JsonToken.Null)
                    return null;

                if (reader.TokenType == JsonToken.String)
                    return Microsoft.Maui.Graphics.Color.FromRgba((string)reader.Value!);

                // JObject.Load consumes the whole object, leaving the reader after it, as Json.NET
                // expects a converter to do.
                var jObject = JObject.Load(reader);
                float r = (float)jObject["R"]!;
                float g = (float)jObject["G"]!;
                float b = (float)jObject["B"]!;
                float a = (float)jObject["A"]!;
                return new Microsoft.Maui.Graphics.Color(r, g, b, a);
            }

            public override bool CanRead => true;
            public override bool CanWrite => false; // Using TypeNameHandling.Auto so no need to handel serialization here, since it should default to how it serializes normally.

            /// <summary>
            /// Limits the converter to Color values, so the dictionary's string keys go through the
            /// normal deserializer.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Microsoft.Maui.Graphics.Color);
            }
        }
    }
}
