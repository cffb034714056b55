/*
 * Loads a set of safety label layouts from JSON with Newtonsoft. The top-level "Layouts" array
 * becomes SafetyLayout objects. Each layout holds its name, text box count, thumbnail path,
 * pre-print flag and a LayoutElements object of slot ids. FrameColor is the only property that
 * raises change notifications.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelneNor.Models
{
    public class SafetyLayoutData
    {
        [JsonProperty("Layouts")]
        public ObservableCollection<SafetyLayout> Layouts { get; set; }
        /// <summary>
        /// Malformed JSON makes JsonConvert throw; the literal JSON null yields a null result.
        /// </summary>
        public static SafetyLayoutData FromJson(string json) => JsonConvert.DeserializeObject<SafetyLayoutData>(json);
    }

    public class SafetyLayout : INotifyPropertyChanged
    {
        private Microsoft.Maui.Graphics.Color _frameColor;

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("numberOfTextBoxes")]
        public int NumberOfTextBoxes { get; set; }

        [JsonProperty("thumbnailImageFilePath")]
        public string ThumbnailImageFilePath { get; set; }

        [JsonProperty("isPrePrintCompatible")]
        public bool IsPrePrintCompatible { get; set; }

        [JsonProperty("allLayoutElements")]
        public LayoutElements AllLayoutElements { get; set; }

        /// <summary>
        /// Has no explicit JSON name, so Newtonsoft maps it by its property name if the key is
        /// present.
        /// </summary>
        public List<string> ElementsList { get; set; }

        public Microsoft.Maui.Graphics.Color FrameColor
        {
            get => _frameColor;
            set
            {
                // The check is by reference, so assigning a different Color instance with the same
                // value still raises PropertyChanged.
                if (ReferenceEquals(_frameColor, value))
                {
                    return;
                }


                _frameColor = value;
                OnPropertyChanged(nameof(FrameColor));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Each property maps one camel-case JSON key to a string id for that layout slot.
    /// </summary>
    public class LayoutElements
    {
        [JsonProperty("graphicHeader")]
        public string GraphicHeaderID { get; set; }

        [JsonProperty("customHeader")]
        public string CustomHeaderID { get; set; }

        [JsonProperty("icon")]
        public string IconID { get; set; }

        [JsonProperty("textBox1of1")]
        public string TextBoxID1of1 { get; set; }

        [JsonProperty("textBox1of2")]
        public string TextBoxID1of2 { get; set; }

        [JsonProperty("textBox2of2")]
        public string TextBoxID2of2 { get; set; }

        [JsonProperty("textBox1of3")]
        public string TextBoxID1of3 { get; set; }

        [JsonProperty("textBox2of3")]
        public string TextBoxID2of3 { get; set; }

        [JsonProperty("textBox3of3")]
        public string TextBoxID3of3 { get; set; }

    }
}
