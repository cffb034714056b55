/*
 * Loads entries from an editor XML config file and looks them up by type GUID. Each Entry element
 * becomes a ConfigEntry, and each of its child elements becomes an EntryInfo carrying a class
 * name, an optional assembly and key/value options. The parsed list is cached in a static field
 * and reread on the next lookup after EditorConfigPath is set. EntryInfo falls back to its parent
 * entry's assembly when it has none of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CymeNia.UDF
{
    /// <summary>
    /// Config entry that contains single entry with its types and assembly.
    /// </summary>
    public class ConfigEntry
    {
        public string Description { get; internal set; }
        public Guid TypeId { get; internal set; }
        public string Assembly { get; internal set; }

        public EntryInfo ToolInfo { get; internal set; }
        public EntryInfo EntityInfo { get; internal set; }
        public EntryInfo RendererInfo { get; internal set; }
        public EntryInfo ShapeInfo { get; internal set; }
        public EntryInfo ShapePreviewInfo { get; internal set; }
        public EntryInfo PrintRendererInfo { get; internal set; }

        /// <summary>
        /// Holds every child element of the entry in document order, including elements whose names
        /// match none of the named properties above.
        /// </summary>
        public List<EntryInfo> Infos
        {
            get
            {
                return m_infos;
            }
        }
        private List<EntryInfo> m_infos = new List<EntryInfo>();
    }

    /// <summary>
    /// Provides access to per-report configuration.
    /// </summary>
    public static class ConfigUtility
    {
        private static IList<ConfigEntry> s_configEntries;
        /// <summary>
        /// Set whenever EditorConfigPath is assigned, even to the same value, and cleared only
        /// after a reload finishes without throwing.
        /// </summary>
        private static bool s_reloadConfigFile;
        private static string _editorConfigPath;

        /// <summary>
        /// Gets or sets the editor config path and config entries.
        /// </summary>
        public static string EditorConfigPath
        {
            get
            {
                return _editorConfigPath;
            }
            set
            {
                _editorConfigPath = value;
                s_reloadConfigFile = true;
            }
        }

        static ConfigUtility()
        {
            s_configEntries = null;
        }

        /// <summary>
        /// The editor config info for toolbox.
        /// </summary>
        public static ConfigEntry GetConfigEntry(Guid typeId)
        {
            //The Editor config file path must be set
            if (EditorConfigPath == null)
            {
                throw new Exception("Editor config file path not set.");
            }

            // Loads on first use or after the path changes. If loading throws, the flag stays set
            // and the previously cached list stays in place, so the next call tries again.
            if (s_configEntries == null || s_reloadConfigFile)
            {
                LoadConfigEntriesFromFile();
                s_reloadConfigFile = false;
            }
            IEnumerable<ConfigEntry> configEntries = from p in s_configEntries
                                                     where p.TypeId == typeId
                                                     select p;
            // Returns the first matching entry in file order, or null when no Entry has this
            // TypeId.
            return configEntries.Count() == 0 ? null : configEntries.First();
        }

        private static void LoadConfigEntriesFromFile()
        {
            if (EditorConfigPath == null) return;

            List<ConfigEntry> configEntries = new List<ConfigEntry>();

            XDocument xmlDoc = new XDocument();
            xmlDoc = XDocument.Load(EditorConfigPath);
            var rootNodes = from descendant in xmlDoc.Descendants("Entry")
                            select descendant;

            foreach (XElement element in rootNodes)
            {

                // Description and TypeId are required: a missing attribute makes .Value throw
                // NullReferenceException, and a TypeId that is not a GUID string makes the Guid
                // constructor throw FormatException. Assembly is optional and stays null when
                // absent.
                ConfigEntry info = new ConfigEntry();
                info.Description = element.Attribute("Description").Value;
                info.TypeId = new Guid(element.Attribute("TypeId").Value);
                info.Assembly = element.Attribute("Assembly") != null ? element.Attribute("Assembly").Value : null;

                var childNodes = from r in element.Elements()
                                 select r;

                foreach (XElement child in childNodes)
                {
                    EntryInfoOptions options = new EntryInfoOptions();

                    // Options are read from the child's own Options element; a repeated key throws
                    // ArgumentException from the dictionary Add.
                    if (child.Element("Options") != null)
                    {
                        var optionNodes = child.Element("Options").Elements("Option");
                        foreach (XElement optionNode in optionNodes)
                        {
                            options.Add(optionNode.Attribute("key").Value, optionNode.Attribute("value").Value);
                        }
                    }

                    var entry = new EntryInfo(info, options);
                    entry.EntryName = child.Name.LocalName;
                    // ClassName is required on every child element, including ones whose name the
                    // switch below does not handle.
                    entry.ClassName = child.Attribute("ClassName").Value;
                    entry.Assembly = child.Attribute("Assembly") != null ? child.Attribute("Assembly").Value : null;
                    // Maps known element names to the matching property; a second child with the
                    // same name overwrites the property, though both stay in Infos.
                    switch(child.Name.LocalName)
                    {
                        case "Tool":
                            info.ToolInfo = entry;
                            break;
                        case "Entity":
                            info.EntityInfo = entry;
                            break;
                        case "Renderer":
                            info.RendererInfo = entry;
                            break;
                        case "Shape":
                            info.ShapeInfo = entry;
                            break;
                        case "ShapePreview":
                            info.ShapePreviewInfo = entry;
                            break;
                        case "PrintRenderer":
                            info.PrintRendererInfo = entry;
                            break;
                    }

                    info.Infos.Add(entry);

                }

                configEntries.Add(info);
            }

            // Assigned only after the whole file parses, so a failure partway through leaves the
            // old list untouched.
            s_configEntries = configEntries;
        }
    }

    /// <summary>
    /// Entry info. Available things are the class name and options.
    /// </summary>
    public class EntryInfo
    {
        public EntryInfoOptions Options { get; private set; }

        public ConfigEntry Parent { get; private set; }

        public string EntryName { get; internal set; }

        public string ClassName { get; internal set; }

        private string m_assembly;
        public string Assembly
        {
            get
            {
                // Example: an Entry with Assembly="Shapes.dll" and a Renderer child without an
                // Assembly attribute yields "Shapes.dll" here; if both are missing, the result is
                // null.
                if (string.IsNullOrEmpty(m_assembly)) return Parent.Assembly;
                return m_assembly;
            }
            internal set { m_assembly = value; }
        }

        internal EntryInfo(ConfigEntry parent, EntryInfoOptions options)
        {
            Parent = parent;
            Options = options;
        }
    }

    /// <summary>
    /// Options available for a specified entry info.
    /// </summary>
    public class EntryInfoOptions
    {
        private Dictionary<string, string> _options;
        public EntryInfo Parent { get; private set; }

        /// <summary>
        /// Access an option string by key
        /// </summary>
        public string this[string key]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown key; TryGetValue avoids that. The
                // setter adds or replaces, while Add throws on an existing key.
                return _options[key];
            }
            set
            {
                _options[key] = value;
            }
        }

        public EntryInfoOptions()
        {
            _options = new Dictionary<string, string>();
        }

        public void Add(string key, string value)
        {
            _options.Add(key, value);
        }

        public bool TryGetValue(string key, out string value)
        {
            return _options.TryGetValue(key, out value);
        }
    }
}
