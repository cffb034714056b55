/*
 * Keeps one property holder per kind of entity property and reads values from entities into them
 * or writes values back out. LoadFrom sends the same entities to all eight holders, and ApplyTo
 * passes one entity to each holder in the same fixed order. PropertyHolders exposes those same
 * holder instances as a list.
 */
using System.Collections.Generic;
using PE.LabelProperties.PropertyHolders;

using CymeNia.UDF;

namespace PE.LabelProperties
{
    public class PropertiesStorage : IPropertiesStorage
    {
        private readonly ImagePropertyHolder _peGraphicProperties;
        private readonly LinePropertyHolder _lineProperties;
        private readonly RectanglePropertyHolder _rectangleProperties;
        private readonly BarcodePropertyHolder _barcodeProperties;
        private readonly RichTextPropertyHolder _richTextProperties;
        private readonly EntityPropertyHolder _labelEntityProperties;
        private readonly FontPropertyHolder _fontProperties;
        private readonly PolylinePropertyHolder _polyLineProperties;

        public PropertiesStorage()
        {
            _peGraphicProperties = new ImagePropertyHolder();
            _lineProperties = new LinePropertyHolder();
            _rectangleProperties = new RectanglePropertyHolder();
            _barcodeProperties = new BarcodePropertyHolder();
            _richTextProperties = new RichTextPropertyHolder();
            _labelEntityProperties = new EntityPropertyHolder();
            _fontProperties = new FontPropertyHolder(); 
            _polyLineProperties = new PolylinePropertyHolder();

            // The list holds the same instances as the private fields, so changes made through the
            // list are seen by ApplyTo and LoadFrom.
            this.PropertyHolders = new List<IPropertyHolder>
            {
                _peGraphicProperties,
                _lineProperties,
                _rectangleProperties,
                _barcodeProperties,
                _richTextProperties, 
                _labelEntityProperties,
                _fontProperties,
                _polyLineProperties
            };
        }

        #region IPropertiesStorage Members

        /// <summary>
        /// The property cannot be reassigned, but the list itself can still be changed. ApplyTo and
        /// LoadFrom call the fields directly, so a holder added to this list is never loaded or
        /// applied by this class.
        /// </summary>
        public IList<IPropertyHolder> PropertyHolders { get; }

        public void ApplyTo(EntityBase entity)
        {
            _peGraphicProperties.ApplyTo(entity);
            _lineProperties.ApplyTo(entity);
            _rectangleProperties.ApplyTo(entity);
            _barcodeProperties.ApplyTo(entity);
            _richTextProperties.ApplyTo(entity);
            _labelEntityProperties.ApplyTo(entity);
            _fontProperties.ApplyTo(entity);
            _polyLineProperties.ApplyTo(entity);
        }

        /// <summary>
        /// Wraps the single entity in a one-element array so that both overloads share one code
        /// path.
        /// </summary>
        public void LoadFrom(EntityBase entity)
        {
            LoadFrom(new[] { entity });
        }

        /// <summary>
        /// The same sequence object is handed to each holder in turn, so each holder makes its own
        /// pass over the entities.
        /// </summary>
        public void LoadFrom(IEnumerable<EntityBase> entities)
        {
            _peGraphicProperties.LoadFromEntities(entities);
            _lineProperties.LoadFromEntities(entities);
            _rectangleProperties.LoadFromEntities(entities);
            _barcodeProperties.LoadFromEntities(entities);
            _richTextProperties.LoadFromEntities(entities);
            _labelEntityProperties.LoadFromEntities(entities);
            _fontProperties.LoadFromEntities(entities);
            _polyLineProperties.LoadFromEntities(entities);
        }

        #endregion
    }
}
