/*
 * StackedTextProperties holds the rotation, wire mark and vertical alignment of zone containers as
 * nullable values, where null means undetermined. It raises PropertyChanged from each setter and
 * writes only set values to a ZoneContainerEntity. StackedTextPropertyHolder adds the selected
 * zone containers and a snapshot. Loading computes each value as the one all containers share and
 * copies it into the snapshot, and IsChanged compares the three values with that snapshot through
 * Equals. ApplyChangesToEntities writes to the containers only when something differs.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using PE.LabelProperties.Extension_Methods;
using PE.UDF.Enumerations;
using CymeNia.UDF;

namespace PE.LabelProperties.PropertyHolders
{
    public class StackedTextProperties : IEntityProperties, INotifyPropertyChanged
    {
        private bool? _wireMark;
        private VerticalAlignment? _verticalAlignment;
        private double? _rotationValue;

        /// <summary>
        /// True if the zone container is wire-marked
        /// </summary>
        public bool? WireMark
        {
            get { return _wireMark; }
            set
            {
                _wireMark = value;
                OnPropertyChanged("WireMark");
            }
        }

        public VerticalAlignment? VerticalAlignment
        {
            get { return _verticalAlignment; }
            set
            {
                _verticalAlignment = value;
                OnPropertyChanged("VerticalAlignment");
            }
        }

        /// <summary>
        /// Gets or sets the rotation angle for this entity. Corresponds to the *Rotation* property of the entity.
        /// </summary>
        /// <remarks>
        /// <para/>*null* means the amount is indeterminate. This can happen when someone selects two zone containers with different rotation angles.
        /// </remarks>
        public double? RotationValue
        {
            get { return _rotationValue; }
            set
            {
                _rotationValue = value;
                OnPropertyChanged("RotationValue");
            }
        }

        public StackedTextProperties()
        {
        }

        public StackedTextProperties(StackedTextProperties properties)
        {
            // Copies through the public setters, so PropertyChanged is raised on this instance,
            // though no handler can be attached yet.
            properties.CopyTo(this);
        }

        public void ApplyTo(EntityBase entity)
        {
            // Entities that are not zone containers are ignored.
            if (entity is ZoneContainerEntity areaZoneEntity) ApplyTo(areaZoneEntity);
        }

        /// <summary>
        /// Populates all of our wrapper properties with the properties from the entity
        /// </summary>
        public void ReadFrom(EntityBase entity)
        {
            // Assigns the backing fields directly, so no PropertyChanged is raised; an entity of
            // another type leaves the values unchanged.
            var zoneContainer = entity as ZoneContainerEntity;
            if (zoneContainer != null)
            {
                _rotationValue = zoneContainer.Rotation;
                _wireMark = zoneContainer.IsWiremarked;
                _verticalAlignment = zoneContainer.VerticalAlignment;
            }
        }

        public StackedTextProperties Clone()
        {
            return CopyTo(new StackedTextProperties());
        }
        object System.ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Goes through the target's setters, so the target raises one PropertyChanged per
        /// property, and returns the target, which Clone relies on.
        /// </summary>
        public StackedTextProperties CopyTo(StackedTextProperties properties)
        {
            properties.WireMark = WireMark;
            properties.RotationValue = RotationValue;
            properties.VerticalAlignment = VerticalAlignment;
            return properties;
        }

        public override bool Equals(object obj)
        {
            var other = obj as StackedTextProperties;
            // Nullable comparisons treat two nulls as equal and a null against a value as unequal.
            return other != null
                   && other.RotationValue == RotationValue
                   && other.WireMark == WireMark
                   && other.VerticalAlignment == VerticalAlignment;
        }

        public override int GetHashCode()
        {
            // Combines the same three values that Equals compares, so equal instances hash alike;
            // a null part hashes as 0.
            int result = RotationValue.GetHashCode();
            result = (result * 397) ^ WireMark.GetHashCode();
            result = (result * 397) ^ VerticalAlignment.GetHashCode();
            return result;
        }

        protected void ApplyTo(ZoneContainerEntity zoneContainerEntity)
        {
            // A null value leaves the entity untouched, and an equal value skips the write, so the
            // entity setter runs only on a real difference.
            if (_rotationValue.HasValue
                && zoneContainerEntity.Rotation != _rotationValue.Value)
            {
                zoneContainerEntity.Rotation = _rotationValue.Value;
            }
            if (_wireMark.HasValue
                && zoneContainerEntity.IsWiremarked != _wireMark.Value)
            {
                zoneContainerEntity.IsWiremarked = _wireMark.Value;
            }
            if (_verticalAlignment.HasValue
                && zoneContainerEntity.VerticalAlignment != _verticalAlignment.Value)
            {
                zoneContainerEntity.VerticalAlignment = _verticalAlignment.Value;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public class StackedTextPropertyHolder : StackedTextProperties, IPropertyHolder
    {
        /// <summary>
        /// Holds a deferred OfType query after a reload, so each enumeration filters the sequence
        /// passed to ReloadNewValues again.
        /// </summary>
        private IEnumerable<ZoneContainerEntity> _zoneContainerEntities;
        private readonly StackedTextProperties _original;

        public StackedTextPropertyHolder()
        {
            _zoneContainerEntities = new List<ZoneContainerEntity>();
            _original = new StackedTextProperties();
        }

        public StackedTextPropertyHolder(StackedTextPropertyHolder properties)
        {
            _zoneContainerEntities = properties._zoneContainerEntities;
            // The container sequence is shared with the source holder, while the snapshot is
            // cloned.
            _original = properties._original.Clone();
            properties.CopyTo(this);
        }

        public bool IsChanged()
        {
            // Compares the three values with the snapshot through the Equals override above.
            return !Equals(_original);
        }

        public void ApplyChangesToEntities()
        {
            if (IsChanged())
            {
                ApplyPropertiesToEntities();
            }
        }

        public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
        {
            ReloadNewValues(labelEntities);
            // The snapshot is taken after the reload, so the freshly loaded state counts as
            // unchanged.
            CopyTo(_original);
        }

        public void ApplyPropertiesToEntities()
        {
            foreach (var entity in _zoneContainerEntities)
            {
                ApplyTo(entity);
            }
        }

        public void ResetOriginal()
        {
            // Updates the baseline in place; the snapshot raises PropertyChanged for each
            // assignment.
            _original.RotationValue = RotationValue;
            _original.VerticalAlignment = VerticalAlignment;
            _original.WireMark = WireMark;
        }

        public IEntityProperties CloneOriginalState()
        {
            return _original.Clone();
        }

        public IEntityProperties CloneNewState()
        {
            return Clone();
        }

        public void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            _zoneContainerEntities = labelEntities.OfType<ZoneContainerEntity>();

            // For example, rotations 90 and 90 give 90, rotations 0 and 90 give null, and no
            // containers give null. The query is not an array, so each call enumerates it once for
            // Any and again to collect values.
            RotationValue = _zoneContainerEntities.GetDistinctValue(entity => entity.Rotation);
            VerticalAlignment = _zoneContainerEntities.GetDistinctValue(entity => entity.VerticalAlignment);
            WireMark = _zoneContainerEntities.GetDistinctValue(entity => entity.IsWiremarked);
        }
    }
}
