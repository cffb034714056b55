using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using Region = CymeNia.UDF.Region;

namespace CymeNia.LabelEditor.CommandHistory;

public class ChangeZOrderHistoryItem : IHistoryItem
{
    #region Constructors

    public ChangeZOrderHistoryItem(Region region, Dictionary<EntityBase, double> oldZOrders, Dictionary<EntityBase, double> newZOrders)
    {
        _region = region;
        // Entities are keyed by ID so undo and redo still find them if instances are swapped.
        _oldZOrders = oldZOrders.ToDictionary(x => x.Key.ID, x => x.Value);
        _newZOrders = newZOrders.ToDictionary(x => x.Key.ID, x => x.Value);
    }

    #endregion

    #region Fields

    private readonly Region _region;
    private readonly Dictionary<Guid, double> _oldZOrders;
    private readonly Dictionary<Guid, double> _newZOrders;

    #endregion

    #region IHistoryItem Implementations

    public void Undo()
    {
        SetZOrders(_oldZOrders);
    }

    public void Redo()
    {
        SetZOrders(_newZOrders);
    }

    #endregion

    #region Builder Methods

    private void SetZOrders(Dictionary<Guid, double> dictionary)
    {
        foreach (var pair in dictionary)
        {
            // SingleOrDefault throws if two region entities share an ID; entities no longer
            // present are skipped.
            var entity = _region.LabelEntities.SingleOrDefault(x => x.ID == pair.Key);

            if (entity != null)
            {
                // The entity is moved to the front or back in the direction of change, and an
                // unchanged one stays where it is; the stored value is then set directly, so it
                // returns to its recorded z-order, at that end of the entities that share it.
                if (entity.ZOrder < pair.Value)
                    _region.LabelContents.PullToFront(entity);
                else if (entity.ZOrder > pair.Value)
                    _region.LabelContents.DropToBack(entity);

                entity.ZOrder = pair.Value;
            }
        }

        // Sorting afterwards puts the collection in line with the new z-orders.
        _region.SortByZOrder();
    }

    #endregion
}
