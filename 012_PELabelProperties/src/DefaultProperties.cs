/*
 * Keeps one default instance of each kind of entity property set, so a new entity can be given
 * standard settings in one call. The constructor fills each set with its starting values. Apply
 * runs every set against an entity, in the order held by AppliableProperties. Clone constructs a
 * fresh instance and then replaces each set with a clone of this instance's set.
 */
using System;
using System.ComponentModel;
using PE.LabelProperties.PropertyHolders;
using CymeNia.LabelProperties;
using PE.UDF.Enumerations;
using System.Collections.Generic;

using CymeNia.UDF;

namespace PE.LabelProperties
{
    public class DefaultProperties : INotifyPropertyChanged, ICloneable
    {
        #region Label Entity Properties

        public ImageProperties PEGraphicProperties { get; private set; }

        public LineProperties LineProperties { get; private set; }

        public RectangleProperties RectangleProperties { get; private set; }

        public BarcodeProperties BarcodeProperties { get; private set; }

        public RichTextProperties RichTextProperties { get; private set; }

        public EntityProperties LabelEntityProperties { get; private set; }
        
        public FontProperties FontProperties { get; private set; }  

        public StackedTextProperties StackedTextProperties { get; private set; }

        public PolylineProperties PolyLineProperties { get; private set;}

        private IList<IEntityProperties> _appliableProperties;
        /// <summary>
        /// This list holds the same objects as the properties above, so edits to those objects take
        /// effect in Apply. The order here is the order in which Apply runs the sets, which is not
        /// the order they are declared in.
        /// </summary>
        public IList<IEntityProperties> AppliableProperties
        {
            get
            {
                // The list is built on first access from whatever objects the properties hold at
                // that moment. If a property object is replaced after that, the list still points
                // at the old object.
                if (this._appliableProperties == null)
                    this._appliableProperties = new List<IEntityProperties>
                    {
                        LabelEntityProperties,
                        FontProperties,
                        BarcodeProperties,
                        RichTextProperties,
                        RectangleProperties,
                        LineProperties,
                        PEGraphicProperties,
                        StackedTextProperties,
                        PolyLineProperties
                    };

                return this._appliableProperties;
            }
        }

        #endregion

        /// <summary>
        /// FontProperties starts as non-bold, non-italic, non-underlined Arial at size 10.0. Rich
        /// text starts left-aligned, rectangles unfilled, and the entity flags leave the border off
        /// with show, move and select enabled.
        /// </summary>
        public DefaultProperties()
        {
            this.LabelEntityProperties = new EntityProperties
                                             {
                                                 DrawBorder = false,
                                                 CanShowOnScreen = true,
                                                 CanMove = true,
                                                 CanSelect = true
                                             };

            this.BarcodeProperties = new BarcodeProperties();
            this.RichTextProperties = new RichTextProperties
            {
                HorizontalAlignment = HorizontalAlignment.Left
            };
            this.RectangleProperties = new RectangleProperties
                                           {
                                               Filled = false
                                           };
            this.LineProperties = new LineProperties();
            this.PEGraphicProperties = new ImageProperties();

            this.FontProperties = new FontProperties {
                Bold = false, 
                Italic = false, 
                Underline = false,
                FontFamily = "Arial",
                FontSize = 10.0
            };

            this.StackedTextProperties = new StackedTextProperties
            {
                WireMark = false,
                RotationValue = 0.0,
                VerticalAlignment = VerticalAlignment.Top
            };

            // The polyline defaults are a line thickness of 0.010, no fill and no rounding.
            this.PolyLineProperties = new PolylineProperties()
            {
                LineThickness = 0.010,
                IsFilled = false,
                IsLineRounded = false
            };
        }

        #region Public methods

        /// <summary>
        /// Each property set decides for itself whether it acts on the entity. For example,
        /// LineProperties changes only LineEntity instances and ignores every other type.
        /// </summary>
        public void Apply(EntityBase entity)
        {
            foreach (var appliableProperty in AppliableProperties)
            {
                appliableProperty.ApplyTo(entity);
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Clone

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// The new instance starts with constructor defaults, and CopyTo then overwrites all nine
        /// sets. Its lazy list has not been built yet, so when first read it picks up the cloned
        /// sets rather than the constructor's defaults.
        /// </summary>
        public DefaultProperties Clone()
        {
            return CopyTo(new DefaultProperties());
        }

        /// <summary>
        /// How deep this copy goes depends on each set's own Clone. For LineProperties, that copies
        /// every field.
        /// </summary>
        protected DefaultProperties CopyTo(DefaultProperties properties)
        {
            properties.PEGraphicProperties = this.PEGraphicProperties.Clone();
            properties.LineProperties = this.LineProperties.Clone();
            properties.RectangleProperties = this.RectangleProperties.Clone();
            properties.BarcodeProperties = this.BarcodeProperties.Clone();
            properties.RichTextProperties = this.RichTextProperties.Clone();
            properties.LabelEntityProperties = this.LabelEntityProperties.Clone();
            properties.FontProperties = this.FontProperties.Clone();
            properties.StackedTextProperties = this.StackedTextProperties.Clone();
            properties.PolyLineProperties = this.PolyLineProperties.Clone();
            return properties;
        }

        #endregion
    }
}
