using System.Drawing;
using BelneNor.ExtensionMethods;
using CymeNia.UDF;

namespace BelneNor.Models
{
	/// <summary>
	/// Holds at most two text entities sharing one area, stored as slots 1 and 2.
	/// </summary>
	public class DualEntity
	{
		double position;
		public EntityWithDynamicProperties Entity1
		{
			get;
			private set;
		}

		public EntityWithDynamicProperties Entity2
		{
			get;
			private set;
		}

		public RectangleF Bounds
		{
			get;
			private set;
		}

		public RectangleF TopBounds
		{
			get;
			private set;
		}

		public RectangleF BottomBounds
		{
			get;
			private set;
		}

		public RectangleF LeftBounds
		{
			get;
			private set;
		}

		public RectangleF RightBounds
		{
			get;
			private set;
		}

		public bool CanAddEntity
		{
			get
			{
				// A free slot exists only while the second slot is empty.
				return Entity2 == null;
			}
		}

		public int? Label
		{
			get;
			set;
		}

		public DualEntity(double position)
		{
			this.position = position;
		}

		/// <summary>
		/// Adds entity to the Dual entity
		/// </summary>
		/// <param name="entity"></param>
		public void AddEntity(EntityWithDynamicProperties entity)
		{
			if (CanAddEntity)
			{
				if (Entity1 == null)
				{
					Entity1 = entity;
					// The slot number is written onto the entity so its top or bottom position
					// survives outside this object.
					Entity1.SetProperty("DualEntityVerticalPositionProperty", 1);
					Entity1.SetProperty("TextEntity", position);
				}
				else if (Entity2 == null)
				{
					Entity2 = entity;
					Entity2.SetProperty("DualEntityVerticalPositionProperty", 2);
					Entity2.SetProperty("TextEntity", position);
				}
			}
			else
			{
				throw new System.InvalidOperationException("Cannot add more than two entities to DualEntity");
			}
		}

		/// <summary>
		/// Removes entity from the dual entity
		/// </summary>
		/// <param name="entity"></param>
		public void RemoveEntity(EntityWithDynamicProperties entity)
		{
			// if we remove Entity1 and Entity2 exists, then move it to Entity1 and
			// set old Entity2 to null
			if (Entity1 == entity)
			{
				if (Entity2 != null)
				{
					// Removing the first entity promotes the second to slot 1, so slot 2 is never
					// filled while slot 1 is empty.
					Entity1 = Entity2;
					Entity1.SetProperty("DualEntityVerticalPositionProperty", 1);
					Entity2 = null;
				}
				else
				{
					Entity1 = null;
				}
			}
			else if (Entity2 == entity)
			{
				Entity2 = null;
			}
		}

		/// <summary>
		/// isVertical is not used; the next item always goes into the full area or the bottom half.
		/// </summary>
		public RectangleF GetNextBounds(bool isVertical)
		{
			if (CanAddEntity)
			{
				if (Entity1 == null)
				{
					return Bounds;
				}
				else
				{
					return BottomBounds;
				}
			}
			else
			{
				throw new System.InvalidOperationException("Cannot add more than two entities to DualEntity");
			}
		}

		/// <summary>
		/// Sets the main Dual entity bounds.
		/// It's necessary to create inner bounds for drawing bounding lines
		/// Bounds are deflated so entities don't touch the Bounds
		/// </summary>
		/// <param name="bounds"></param>
		public void SetBounds(RectangleF bounds)
		{
			// Each half is cut from the raw bounds before deflating, so halves are inset on their
			// own. Example: height 100 at Y 0 gives top Y 0 and bottom Y 50, each 50 high before
			// deflating.
			TopBounds = new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height / 2).DeflateEntityBounds();
			BottomBounds = new RectangleF(bounds.X, bounds.Y + (bounds.Height / 2), bounds.Width, bounds.Height / 2).DeflateEntityBounds();
			LeftBounds = new RectangleF(bounds.X, bounds.Y, bounds.Width / 2, bounds.Height).DeflateEntityBounds();
			RightBounds = new RectangleF(bounds.X + (bounds.Width / 2), bounds.Y, bounds.Width / 2, bounds.Height).DeflateEntityBounds();
			Bounds = bounds.DeflateEntityBounds();
		}
	}
}
