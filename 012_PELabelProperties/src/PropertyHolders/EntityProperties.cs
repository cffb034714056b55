/*
 * Holds an optional value for each common label-entity setting, so one set of edits can be read
 * from an entity, changed with change notifications, cloned or compared, and then applied to other
 * entities. A null field means "leave the target's value alone" when applying, so only the
 * settings that were given reach the entity. Position, Left and Top share state: setting Position
 * rewrites left and top, while Left and Top update position only when it already has a value.
 * ApplyTo walks group entities up to two levels deep and picks back-color rules by entity kind. It
 * skips position, rotation and size for group members, and ends with ApplySize, which clamps sizes
 * and keeps image aspect ratios.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CymeNia.UDF;
using System.ComponentModel;

namespace PE.LabelProperties.PropertyHolders
{
	/// <summary>
	/// Represents properties specific to the entity
	/// </summary>
	public class EntityProperties: IEntityProperties, ICloneable, INotifyPropertyChanged
	{
		private const string PREVENT_RECOLORING_FLAG = "PREVENT_RECOLORING";
		#region Fields

		/// <summary>
		/// Every setting is nullable so that null can mean "not specified"; ApplyTo skips any field
		/// that is null, and ReadFrom fills the fields from an entity.
		/// </summary>
		private Color? backColor;
		private Color? borderColor;
		private double? borderWidth;
		private bool? drawBorder;
		private bool? canSelect;
		private bool? canMove;
		private bool? canResize;
		private ResizeHandleType? resizePattern;
		private Color? foreColor;
		private double? height;
		private bool? isLocked;
		private bool? isTemplate;
		private PointF? position;
		private bool? canPrint;
		private bool? canCut;
		private double? rotation;
		private bool? canShowOnScreen;
		private double? width;
		/// <summary>
		/// Mirror the X and Y of position as doubles and are applied after it in ApplyTo, so they
		/// override it. Either can hold a value while position is null, for example after Left is
		/// set on a fresh holder.
		/// </summary>
		protected internal double? left;
		protected internal double? top;
		private string name;

		/// <summary>
		/// Only the reference is stored: ReadFrom takes it from the entity and CopyTo hands the
		/// same reference to the copy, so clones share this sequence.
		/// </summary>
		private IEnumerable<KeyValuePair<string, object>> dynamicProperties;

		#endregion

		#region Properties

		/// <summary>
		/// Allows to get/set entity <see cref="BackColor"/>
		/// </summary>
		public Color? BackColor
		{
			get { return backColor; }
			set
			{
				backColor = value;
				OnPropertyChanged("BackColor");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="BorderColor"/>
		/// </summary>
		public Color? BorderColor
		{
			get { return borderColor; }
			set
			{
				borderColor = value;
				OnPropertyChanged("BorderColor");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="BorderWidth"/>
		/// </summary>
		public double? BorderWidth
		{
			get { return borderWidth; }
			set
			{
				borderWidth = value;
				OnPropertyChanged("BorderWidth");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="DrawBorder"/>
		/// </summary>
		public bool? DrawBorder
		{
			get { return drawBorder; }
			set
			{
				drawBorder = value;
				OnPropertyChanged("DrawBorder");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="CanSelect"/>
		/// </summary>
		public bool? CanSelect
		{
			get { return canSelect; }
			set
			{
				canSelect = value;
				OnPropertyChanged("CanSelect");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="CanMove"/>
		/// </summary>
		public bool? CanMove
		{
			get { return canMove; }
			set
			{
				canMove = value;
				OnPropertyChanged("CanMove");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="CanResize"/>
		/// </summary>
		public bool? CanResize
		{
			get { return canResize; }
			set
			{
				canResize = value;
				OnPropertyChanged("CanResize");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="ResizePattern"/>
		/// </summary>
		public ResizeHandleType? ResizePattern
		{
			get { return resizePattern; }
			set
			{
				resizePattern = value;
				OnPropertyChanged("ResizePattern");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="ForeColor"/>
		/// </summary>
		public Color? ForeColor
		{
			get { return foreColor; }
			set
			{
				foreColor = value;
				OnPropertyChanged("ForeColor");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="Height"/>
		/// </summary>
		public double? Height
		{
			get { return height; }
			set
			{
				height = value;
				OnPropertyChanged("Height");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="IsLocked"/>
		/// </summary>
		public bool? IsLocked
		{
			get { return isLocked; }
			set
			{
				isLocked = value;
				OnPropertyChanged("IsLocked");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="IsTemplate"/>
		/// </summary>
		public bool? IsTemplate
		{
			get { return isTemplate; }
			set
			{
				isTemplate = value;
				OnPropertyChanged("IsTemplate");
			}
		}


		public PointF? Position
		{
			get { return position; }
			set
			{
				// Keeps left and top in step with the new point, and clears both when the point is
				// null. All three names are raised so that bindings on Left and Top refresh too.
				position = value;
				if (value.HasValue)
				{
					left = value.Value.X;
					top = value.Value.Y;
				}
				else
				{
					left = top = null;
				}
				OnPropertyChanged("Position");
				OnPropertyChanged("Left");
				OnPropertyChanged("Top");
			}
		}

		public double? Left
		{
			get { return left; }
			set
			{
				left = value;
				// Rebuilds position only when both position and the new left have values. Example:
				// position (10,20) and Left = 5 gives position (5,20). Setting Left to null leaves
				// position's X as it was, and the double is narrowed to float for the point.
				if (left.HasValue && position.HasValue)
				{
					position = new PointF((float)left.Value, position.Value.Y);
				}
				OnPropertyChanged("Left");
				OnPropertyChanged("Position");
			}
		}

		public double? Top
		{
			get { return top; }
			set
			{
				top = value;
				// Same rule as Left, applied to the Y coordinate. With position (10,20), Top = 7
				// gives position (10,7).
				if (top.HasValue && position.HasValue)
				{
					position = new PointF(position.Value.X, (float)top.Value);
				}
				OnPropertyChanged("Top");
				OnPropertyChanged("Position");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="CanPrint"/>
		/// </summary>
		public bool? CanPrint
		{
			get { return canPrint; }
			set
			{
				canPrint = value;
				OnPropertyChanged("CanPrint");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="CanCut"/>
		/// </summary>
		public bool? CanCut
		{
			get { return canCut; }
			set
			{
				canCut = value;
				OnPropertyChanged("CanCut");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="Rotation"/>
		/// </summary>
		public double? Rotation
		{
			get { return rotation; }
			set
			{
				// Values of 360 or more throw, so 359.9 is accepted and 360 is rejected; negative
				// values are not checked.
				if (value.HasValue && value.Value >= 360)
					throw new ArgumentOutOfRangeException("Rotation");
				rotation = value;
				OnPropertyChanged("Rotation");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="CanShowOnScreen"/>
		/// </summary>
		public bool? CanShowOnScreen
		{
			get { return canShowOnScreen; }
			set
			{
				canShowOnScreen = value;
				// The change is raised under the name "IsVisible", so subscribers that watch this
				// setting must listen for that name.
				OnPropertyChanged("IsVisible");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="Width"/>
		/// </summary>
		public double? Width
		{
			get { return width; }
			set
			{
				width = value;
				OnPropertyChanged("Width");
			}
		}

		/// <summary>
		/// Allows to get/set entity <see cref="Name"/>
		/// </summary>
		public string Name
		{
			get { return name; }
			set
			{
				name = value;
				OnPropertyChanged("Name");
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Applies properties to the target <see cref="EntityBase"/> object
		/// </summary>
		/// <param name="entity">An object to apply properties to</param>
		public void ApplyTo( EntityBase entity)
		{
			// For a group, the group itself is updated first, then each member. A nested group has
			// its own members updated with isEntityFromGroup forced to true, so their position,
			// rotation and size are skipped; the nested group is updated after them. Levels deeper
			// than that are not visited.
			if (entity is GroupEntity)
			{
				ApplyTo(entity, entity.IsInGroup);
				foreach (var item in (entity as GroupEntity).EntityList)
				{
					if (item is GroupEntity)
					{
						foreach (var child in (item as GroupEntity).EntityList)
						{
							ApplyTo(child, true);
						}
						ApplyTo(item, item.IsInGroup);
					}
					else
					{
						ApplyTo(item, item.IsInGroup);
					}
				}
			}else
			{
				ApplyTo(entity, entity.IsInGroup);
			}
		}
		/// <summary>
		/// A call with only an entity resolves to the one-argument overload above, because C#
		/// prefers the candidate that needs no default arguments. This overload is reached only
		/// with an explicit flag or from that method.
		/// </summary>
		public void ApplyTo(EntityBase entity,bool isEntityFromGroup=false)
		{
			// Dynamic properties are assigned by reference, and only when the holder has some, so
			// a holder with none leaves the entity's own set in place.
			if (entity is EntityWithDynamicProperties && dynamicProperties != null)
				(entity as EntityWithDynamicProperties).DynamicProperties = dynamicProperties;
			// Each setting follows the same rule: it is written only when it is set and differs
			// from the entity's value, which avoids needless setter calls on the entity.
			if (borderColor.HasValue && entity.BorderColor != borderColor.Value)
				entity.BorderColor = borderColor.Value;
			if (borderWidth.HasValue && entity.BorderWidth != borderWidth.Value)
				entity.BorderWidth = borderWidth.Value;
			if (drawBorder.HasValue && entity.DrawBorder != drawBorder.Value)
				entity.DrawBorder = drawBorder.Value;
			if (canSelect.HasValue && entity.CanSelect != canSelect.Value)
				entity.CanSelect = canSelect.Value;
			if (canMove.HasValue && entity.CanMove != canMove.Value)
				entity.CanMove = canMove.Value;
			if (canResize.HasValue && entity.CanResize != canResize.Value)
				entity.CanResize = canResize.Value;
			if (resizePattern.HasValue && entity.ResizePattern != resizePattern.Value)
				entity.ResizePattern = resizePattern.Value;
			if (foreColor.HasValue && entity.ForeColor != foreColor.Value)
			{
				entity.ForeColor = foreColor.Value;
			}
			// Back color for a poly-polyline is changed only when all its polylines share one
			// FillColor. Each polyline is compared with every earlier one, and the check stops at
			// the first mismatch. Example: fills A, A, B fail when B is compared with A. With zero
			// or one polyline the loop does not run, and the colors count as uniform.
			if (entity is PolyPolyLineEntity)
			{
				bool allPolylinesIsHaveSameColor = true;

				PolyPolyLineEntity polypolyLine = entity as PolyPolyLineEntity;
				for (int i = 1; i < polypolyLine.PolyLines.Count; i++)
				{
					PolyLine polyline = polypolyLine.PolyLines[i];
					Color polylineColor = polyline.FillColor;
					for (int j = i - 1; j >= 0; j--)
					{
						PolyLine earlierPolyline = polypolyLine.PolyLines[j];
						Color earlierPolylineColor = earlierPolyline.FillColor;
						if (polylineColor != earlierPolylineColor)
						{
							allPolylinesIsHaveSameColor = false;
							break;
						}
					}
					if (allPolylinesIsHaveSameColor == false)
					{ break;
					}
				}
				// When backColor is not set, a set foreColor is copied into the entity's BackColor
				// instead.
				if (allPolylinesIsHaveSameColor)
				{
					bool CanRecolor = true;
					if (entity is EntityWithDynamicProperties)
					{
						EntityWithDynamicProperties e = (EntityWithDynamicProperties)entity;

						// An entity that reports PreventRecoloring keeps its BackColor whatever
						// this holder contains.
						if (e.PreventRecoloring()) CanRecolor = false;
					}
				
					if (backColor.HasValue && entity.BackColor != backColor.Value && CanRecolor)
						entity.BackColor = backColor.Value;
					else if (foreColor.HasValue && entity.BackColor != foreColor.Value && CanRecolor)
						entity.BackColor = foreColor.Value;
				}
			}
			else
			{
				// Rich text and barcode entities never have BackColor changed here; other entities
				// follow the same back-color rule as uniform poly-polylines.
				if (!(entity is RichTextEntity || entity is BarcodeEntity))
				{
					bool CanRecolor = true;
					if (entity is EntityWithDynamicProperties)
					{
						EntityWithDynamicProperties e = (EntityWithDynamicProperties)entity;

						if (e.PreventRecoloring()) CanRecolor = false;
					}
					if (backColor.HasValue && entity.BackColor != backColor.Value && CanRecolor)
						entity.BackColor = backColor.Value;
					else if (foreColor.HasValue && entity.BackColor != foreColor.Value && CanRecolor)
						entity.BackColor = foreColor.Value;
				}
			}
			if (isLocked.HasValue && entity.IsLocked != isLocked.Value)
				entity.IsLocked = isLocked.Value;
			if (isTemplate.HasValue && entity.IsTemplate != isTemplate.Value)
				entity.IsTemplate = isTemplate.Value;
			// Position is applied only to entities that are not lines and not being updated as
			// group members. The whole point is set first, and then left and top each replace one
			// coordinate. Example: position (10,20) with left 5 ends at (5,20).
			LineEntity lineEntity = entity as LineEntity;
			if (lineEntity == null && !isEntityFromGroup)
			{
				if (position.HasValue && entity.Position != position.Value)
					entity.Position = position.Value;
				if (left.HasValue && entity.Position.X!=left.Value)
					if(entity.Position.X != left.Value)
					entity.Position = new PointF((float)left.Value, entity.Position.Y);
				if (top.HasValue && entity.Position.Y != top.Value)
					if (entity.Position.Y != top.Value)
					entity.Position = new PointF(entity.Position.X, (float)top.Value);
			}
			if (canPrint.HasValue && entity.CanPrint != canPrint.Value)
				entity.CanPrint = canPrint.Value;
			if (canCut.HasValue && entity.CanCut != canCut.Value)
				entity.CanCut = canCut.Value;
			// Rotation is not pushed to group members, even when it differs.
			if (rotation.HasValue && entity.Rotation != rotation.Value)
				if(!isEntityFromGroup)
				entity.Rotation = rotation.Value;
			if (canShowOnScreen.HasValue && entity.CanShowOnScreen != canShowOnScreen.Value)
				entity.CanShowOnScreen = canShowOnScreen.Value;
			// A null name leaves the entity's name as it is; any non-null value, including an
			// empty string, is written.
			if (name != null && entity.Name != name)
				entity.Name = name;
			// Size is applied last and only for entities handled on their own, so group members
			// keep their sizes.
			if (!isEntityFromGroup)
			{
				this.ApplySize(entity);
			}
		}

		/// <summary>
		/// Applies size to the target <see cref="EntityBase"/> object
		/// </summary>
		/// <param name="entity">An object to apply properties to</param>
		protected virtual void ApplySize(EntityBase entity)
		{
			// Lines are skipped because their size is not set through this path. The method is
			// virtual so that derived holders can change sizing.
			LineEntity lineEntity = entity as LineEntity;
			if (lineEntity != null)
				return;
			// Clamps to a minimum of 0.01 by changing this holder's own fields without raising
			// notifications. Comparisons with null are false, so an unset size stays unset.
			// Example: width 0 becomes 0.01.
			if (width < 0.01)
				width = 0.01;
			if (height < 0.01)
				height = 0.01;
			double targetWidth = entity.Width;
			double targetHeight = entity.Height;
			// An unset or unchanged size keeps the entity's current value as the target.
			bool isWidthChanged = width.HasValue && (entity.Width != width);
			bool isHeightChanged = height.HasValue && (entity.Height != height);
			if (isWidthChanged)
				targetWidth = width.Value;
			if (isHeightChanged)
				targetHeight = height.Value;
			var imageEntity = entity as ImageEntity;
			// An image that does not allow stretching keeps the aspect ratio of its current size.
			// Example: at 200x100 (aspect 2), a new width of 50 gives a height of 25. A 0/0 size
			// gives NaN, which is replaced with 0.
			if (imageEntity != null && imageEntity.SizeType != SizingType.AllowStretching)
			{
				double aspect = entity.Width / entity.Height;
				if (double.IsNaN(aspect)) aspect = 0;

				double newHeight = targetWidth / aspect;
				double newWidth = targetHeight * aspect;

				if (isWidthChanged)
				{
					targetHeight = newHeight;
				}
				else if (isHeightChanged)
				{
					targetWidth = newWidth;
				}
				else if (newHeight <= targetHeight)
				{
					targetHeight = newHeight;
				}
				else
				{
					targetWidth = newWidth;
				}
			}

			// Only differing dimensions are written, so an unchanged entity gets no setter calls.
			if (entity.Width != targetWidth)
				entity.Width = targetWidth;
			if (entity.Height != targetHeight)
				entity.Height = targetHeight;
		}

		/// <summary>
		/// Fill <see cref="EntityProperties"/> object with values from the target <see cref="EntityBase"/> object
		/// </summary>
		/// <param name="entity">An object to read properties from</param>
		public void ReadFrom(EntityBase entity)
		{
			// Fields are assigned directly, so reading raises no PropertyChanged events. Left and
			// top come from the entity's Position, which keeps them in step with position.
			backColor = entity.BackColor;
			borderColor = entity.BorderColor;
			borderWidth = entity.BorderWidth;
			drawBorder = entity.DrawBorder;
			canSelect = entity.CanSelect;
			canMove = entity.CanMove;
			canResize = entity.CanResize;
			resizePattern = entity.ResizePattern;
			foreColor = entity.ForeColor;
			height = entity.Height;
			width = entity.Width;
			canShowOnScreen = entity.CanShowOnScreen;
			position = entity.Position;
			canPrint = entity.CanPrint;
			canCut = entity.CanCut;
			rotation = entity.Rotation;
			isLocked = entity.IsLocked;
			isTemplate = entity.IsTemplate;
			top = entity.Position.Y;
			left = entity.Position.X;
			name = entity.Name;

			EntityWithDynamicProperties d = entity as EntityWithDynamicProperties;
			// An entity without dynamic properties leaves the holder's previous dynamicProperties
			// in place.
			if (d != null) dynamicProperties = d.DynamicProperties;
		}

		/// <summary>
		/// Returns the copy of this object
		/// </summary>
		/// <returns>The copy of this object</returns>
		public EntityProperties Clone()
		{
			// The copy starts with no PropertyChanged subscribers, because CopyTo copies field
			// values only.
			return CopyTo(new EntityProperties());
		}

		/// <summary>
		/// Returns the copy of this object
		/// </summary>
		/// <returns>The copy of this object</returns>
		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Make new copy of an <see cref="EntityProperties"/> object
		/// </summary>
		/// <param name="properties">A target</param>
		/// <returns>The copy of the target property holder</returns>
		public EntityProperties CopyTo(EntityProperties properties)
		{
			// Writes the fields directly, so the target raises no notifications. It returns the
			// same instance it was given, which lets Clone pass a new holder through.
			properties.backColor = backColor;
			properties.borderColor = borderColor;
			properties.borderWidth = borderWidth;
			properties.drawBorder = drawBorder;
			properties.canMove = canMove;
			properties.canResize = canResize;
			properties.resizePattern = resizePattern;
			properties.canSelect = canSelect;
			properties.foreColor = foreColor;
			properties.height = height;
			properties.isLocked = isLocked;
			properties.isTemplate = isTemplate;
			properties.position = position;
			properties.canPrint = canPrint;
			properties.canCut = canCut;
			properties.rotation = rotation;
			properties.canShowOnScreen = canShowOnScreen;
			properties.width = width;
			properties.top = top;
			properties.left = left;
			properties.name = name;
			properties.dynamicProperties = dynamicProperties;
			return properties;
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Allows to notify subscribers that property value is updated
		/// </summary>
		/// <param name="propertyName">The name of updated property</param>
		public virtual void OnPropertyChanged(string propertyName)
		{
			// The null check skips raising the event when nothing has subscribed.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		#region Equals, GetHashCode, ToString

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <returns>
		/// true if the specified object is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param>
		public override bool Equals(object obj)
		{
			EntityProperties other = obj as EntityProperties;
			if (other != null)
			{
				// Nullable values compare equal when both are null or both hold equal values, and
				// a null never equals a value. dynamicProperties does not take part, so two
				// holders that differ only there are equal.
				return other.Position == Position &&
											other.BackColor == BackColor &&
											other.BorderColor == BorderColor &&
											other.BorderWidth == BorderWidth &&
											other.DrawBorder == DrawBorder &&
											other.CanSelect == CanSelect &&
											other.CanMove == CanMove &&
											other.CanResize == CanResize &&
											other.ResizePattern == ResizePattern &&
											other.ForeColor == ForeColor &&
											other.IsLocked == IsLocked &&
											other.IsTemplate == IsTemplate &&
											other.CanPrint == CanPrint &&
											other.CanCut == CanCut &&
											other.Rotation == Rotation &&
											other.CanShowOnScreen == CanShowOnScreen &&
											other.Height== Height &&
											other.Width == Width &&
											other.Left == Left &&
											other.Top == Top&&
											other.Name == Name;


			}
			return false;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Each field's hash is folded in by multiplying the running value by 397 and XOR-ing.
			// A null nullable contributes 0, and dynamicProperties is left out, matching Equals.
			int result = name == null ? 0 : name.GetHashCode();
			result = (result * 397) ^ position.GetHashCode();
			result = (result * 397) ^ backColor.GetHashCode();
			result = (result * 397) ^ borderColor.GetHashCode();
			result = (result * 397) ^ borderWidth.GetHashCode();
			result = (result * 397) ^ drawBorder.GetHashCode();
			result = (result * 397) ^ canSelect.GetHashCode();
			result = (result * 397) ^ canMove.GetHashCode();
			result = (result * 397) ^ canResize.GetHashCode();
			result = (result * 397) ^ resizePattern.GetHashCode();
			result = (result * 397) ^ foreColor.GetHashCode();
			result = (result * 397) ^ isLocked.GetHashCode();
			result = (result * 397) ^ isTemplate.GetHashCode();
			result = (result * 397) ^ canPrint.GetHashCode();
			result = (result * 397) ^ canCut.GetHashCode();
			result = (result * 397) ^ rotation.GetHashCode();
			result = (result * 397) ^ canShowOnScreen.GetHashCode();
			result = (result * 397) ^ height.GetHashCode();
			result = (result * 397) ^ width.GetHashCode();
			result = (result * 397) ^ left.GetHashCode();
			result = (result * 397) ^ top.GetHashCode();
			return result;
		}

		#endregion
	}
}
