/*
 * Records switching an entity between appearing on all labels of a region and appearing only on
 * its selected label. Without a zone id it adds or removes the same entity instance directly in
 * each label content. With a zone id it works in line mode, touching only zone containers with
 * that ZoneId and rearranging their text items. Redo applies the recorded state and Undo applies
 * the opposite. Each also sets the CopyToAllLabels flag, but only when the entity already carries
 * that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using Region = CymeNia.UDF.Region;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class ChangeIsCopyToAllLabelsHistoryItem : IHistoryItem
    {
        #region Constructors

        public ChangeIsCopyToAllLabelsHistoryItem(Region region,
            EntityWithDynamicProperties labelEntity, int selectedLabelNumber, bool isCopied, Guid? zoneId = null)
        {
            _region = region;
            _labelEntity = labelEntity;
            _selectedLabelNumber = selectedLabelNumber;
            _isCopied = isCopied;
            _zoneId = zoneId;
        }

        #endregion

        #region Fields

        private readonly Region _region;
        private readonly EntityWithDynamicProperties _labelEntity;
        private readonly bool _isCopied;
        private readonly Guid? _zoneId;
        private readonly int _selectedLabelNumber;

        #endregion

        #region Implementation of ICommandHistoryItem

        /// <summary>
        /// For example, take labels 1 to 3, selected label 2, _isCopied true and no
        /// AcrossZonesObjectCopyIdKey property. Undo strips the entity from labels 1 and 3 and sets
        /// CopyToAllLabels to false, leaving label 2 untouched.
        /// </summary>
        public void Undo()
        {
            if (!_zoneId.HasValue)
            {
                if (_isCopied)
                {
                    RemoveContents();
                }
                else
                {
                    AddContents();
                }

                // Print Jobs don't support this boolean toggle
                if (_labelEntity.ContainsBooleanPropertyKey("CopyToAllLabels"))
                {
                    _labelEntity.SetProperty("CopyToAllLabels", !_isCopied);
                }
            }
            else
            {
                if (_isCopied)
                {
                    RemoveContentsLineMode();
                }
                else
                {
                    AddContentsLineMode();
                }

                // Print Jobs don't support this boolean toggle
                if (_labelEntity.ContainsBooleanPropertyKey("CopyToAllLabels"))
                {
                    _labelEntity.SetProperty("CopyToAllLabels", !_isCopied);
                }
            }
        }

        /// <summary>
        /// Restores the state recorded at construction: _isCopied true adds the entity to the other
        /// labels and false removes it, the reverse of Undo.
        /// </summary>
        public void Redo()
        {
            if (!_zoneId.HasValue)
            {
                if (_isCopied)
                {
                    AddContents();
                }
                else
                {
                    RemoveContents();
                }

                if (_labelEntity.ContainsBooleanPropertyKey("CopyToAllLabels"))
                {
                    _labelEntity.SetProperty("CopyToAllLabels", _isCopied);
                }
            }
            else
            {
                //  Line Mode
                if (_isCopied)
                {
                    AddContentsLineMode();
                }
                else
                {
                    RemoveContentsLineMode();
                }

                if (_labelEntity.ContainsBooleanPropertyKey("CopyToAllLabels"))
                {
                    _labelEntity.SetProperty("CopyToAllLabels", _isCopied);
                }
            }
        }

        #endregion

        #region Builder Methods

        private void RemoveContents()
        {
            // When the AcrossZonesObjectCopyIdKey property is present the skip number becomes 0,
            // so the entity is removed from every label content whose LabelNumber is not 0.
            var lnToSkip = _labelEntity.ContainsStringPropertyKey("AcrossZonesObjectCopyIdKey") ? 0 : _selectedLabelNumber; //  If Copied Across Zones then no label number skipped
            foreach (var lc in _region.LabelContents)
            {
                // Do not remove it from its main selected label
                if (lc.LabelEntities.Contains(_labelEntity) && lc.LabelNumber != lnToSkip)
                {
                    lc.LabelEntities.Remove(_labelEntity);
                }
            }
        }

        private void RemoveContentsLineMode()
        {
            var lnToSkip = _selectedLabelNumber;
            // The selected label is excluded before its zones are looked at, so its own zone keeps
            // the entity.
            foreach (var lc in _region.LabelContents.Where(c => c.LabelNumber != lnToSkip))
            {
                foreach (var z in lc.LabelEntities.OfType<ZoneContainerEntity>()
                             .Where(z => z.ZoneId == _zoneId))
                {
                    // Do not remove it from its main selected label
                    z.RemoveLabelEntity(_labelEntity);
                    // Runs for every matching zone, whether or not the entity was in it.
                    z.ArrangeTextItems();
                }
            }
        }

        /// <summary>
        /// No label is skipped here; the Contains check keeps the entity from being added twice to
        /// any content, including the selected one that already holds it.
        /// </summary>
        private void AddContents()
        {
            foreach (var lc in _region.LabelContents)
            {
                if (!lc.LabelEntities.Contains(_labelEntity))
                {
                    lc.LabelEntities.Add(_labelEntity);
                }
            }
        }

        private void AddContentsLineMode()
        {
            foreach (var lc in _region.LabelContents.Where(c => c.LabelNumber != _selectedLabelNumber))
            {
                foreach (var z in lc.LabelEntities
                             .OfType<ZoneContainerEntity>()
                             .Where(x => x.ZoneId == _zoneId))
                {
                    // Unlike the removal path, ArrangeTextItems runs only in zones where the
                    // entity was actually added.
                    if (!z.LabelEntities.Contains(_labelEntity))
                    {
                        z.AddLabelEntity(_labelEntity);
                        z.ArrangeTextItems();
                    }
                }
            }
        }

        #endregion
    }
}
