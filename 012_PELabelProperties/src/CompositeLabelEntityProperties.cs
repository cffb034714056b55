/*
 * Groups several property sets into one, so the whole group can be applied, cloned and enumerated
 * as a single IEntityProperties. It can also carry a rich text document that is copied onto rich
 * text entities after every listed set has been applied. Callers fill it with Add and then use
 * ApplyTo or Clone.
 */
using System;
using CymeNia.UDF;
using PE.LabelProperties.PropertyHolders;
using System.Collections.Generic;
using System.Collections;

namespace PE.LabelProperties
{
    public class CompositeLabelEntityProperties : IEntityProperties, ICloneable, IEnumerable<IEntityProperties>
    {
        /// <summary>
        /// Insertion order is kept, and it is also the order in which ApplyTo runs the sets.
        /// Duplicates of the same type are allowed.
        /// </summary>
        private readonly List<IEntityProperties> labelEntityProperties = new List<IEntityProperties>();

        public RichTextDocument RichTextDocument { get; set; }
        

        public void Add(IEntityProperties properties)
        {
            labelEntityProperties.Add(properties);
        }

        /// <summary>
        /// The type must match exactly, so a subclass does not match its base type. If several sets
        /// share the type, the first one added wins. Returns null when none matches.
        /// </summary>
        public IEntityProperties Get(Type type)
        {
            foreach (IEntityProperties labelProperty in this.labelEntityProperties)
            {
                if (labelProperty.GetType() == type) return labelProperty;
            }
            return null;
        }

        public Boolean IsEmpty
        {
            get
            {
                return this.labelEntityProperties.Count == 0;
            }
        }

        public void ApplyTo(EntityBase entity)
        {
            foreach (IEntityProperties labelProperty in this.labelEntityProperties)
                labelProperty.ApplyTo(entity);

            // This step runs after the list, so the document replaces any value the listed sets
            // wrote to the entity. Each entity gets its own clone, so two entities never share one
            // document instance.
            if (RichTextDocument != null && entity is RichTextEntity)
            {
                ((RichTextEntity) entity).Value = RichTextDocument.Clone();
            }
        }

        /// <summary>
        /// The listed property sets and the rich text document are cloned into the copy.
        /// </summary>
        public Object Clone()
        {
            // The ?. operator keeps a null document null in the copy instead of throwing.
            var properties = new CompositeLabelEntityProperties { RichTextDocument = RichTextDocument?.Clone() };
            foreach (IEntityProperties labelProperty in this.labelEntityProperties)
            {
                var clonedProperty = (IEntityProperties)labelProperty.Clone();
                properties.Add(clonedProperty);
            }
            return properties;
        }


        public IEnumerator<IEntityProperties> GetEnumerator()
        {
            return this.labelEntityProperties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
