/*
 * Holds optional settings for a line's two end points, plus a height and width, and raises change
 * notifications so bound views can follow edits. Each point exists both as a whole PointF? and as
 * separate X and Y doubles. Setting a whole point also fills its two components. ApplyTo reads
 * only the component fields when it moves an entity's end points. Clone copies fields directly,
 * and Equals and GetHashCode compare all eight values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using PE.LabelProperties.PropertyHolders;
using CymeNia.UDF;

namespace CymeNia.LabelProperties;

public class LineProperties : IEntityProperties, ICloneable, INotifyPropertyChanged
{
    #region Properties

    private PointF? point1;

    /// <summary>
    /// Setting Point1 writes through to point1X and point1Y and raises three notifications, so
    /// bindings to either form refresh. Setting null clears both components.
    /// </summary>
    public PointF? Point1
    {
        get => this.point1;
        set
        {
            this.point1 = value;
            if (value.HasValue)
            {
                this.point1X = value.Value.X;
                this.point1Y = value.Value.Y;
            }
            else
            {
                // The chained assignment sets both components to null in one statement.
                this.point1Y = this.point1X = null;
            }
            this.OnPropertyChanged("Point1");
            this.OnPropertyChanged("Point1X");
            this.OnPropertyChanged("Point1Y");
        }
    }

    private PointF? point2;

    public PointF? Point2
    {
        get => this.point2;
        set
        {
            this.point2 = value;
            if (value.HasValue)
            {
                this.point2X = value.Value.X;
                this.point2Y = value.Value.Y;
            }
            else
            {
                this.point2Y = this.point2X = null;
            }
            this.OnPropertyChanged("Point2");
            this.OnPropertyChanged("Point2X");
            this.OnPropertyChanged("Point2Y");
        }
    }

    private double? point1X;

    /// <summary>
    /// This setter changes only point1X and leaves point1 as it was, even though it raises a Point1
    /// notification. Point1 and Point1X can therefore disagree after component edits.
    /// </summary>
    public double? Point1X
    {
        get => this.point1X;
        set { this.point1X = value; this.OnPropertyChanged("Point1"); this.OnPropertyChanged("Point1X"); }
    }

    private double? point1Y;

    public double? Point1Y
    {
        get => this.point1Y;
        set { this.point1Y = value; this.OnPropertyChanged("Point1"); this.OnPropertyChanged("Point1Y"); }
    }

    private double? point2X;

    public double? Point2X
    {
        get => this.point2X;
        set { this.point2X = value; this.OnPropertyChanged("Point2"); this.OnPropertyChanged("Point2X"); }
    }

    private double? point2Y;

    public double? Point2Y
    {
        get => this.point2Y;
        set { this.point2Y = value; this.OnPropertyChanged("Point2"); this.OnPropertyChanged("Point2Y"); }
    }

    private double? height;

    public double? Height
    {
        get => this.height;
        set { this.height = value; this.OnPropertyChanged("Height"); }
    }

    private double? width;

    public double? Width
    {
        get => this.width;
        set { this.width = value; this.OnPropertyChanged("Width"); }
    }

    #endregion

    #region Apply

    /// <summary>
    /// Each coordinate is applied on its own, and only when it has a value and differs from the
    /// entity's. Example: point1X = 5, point1Y = null, entity Point1 = (2, 3) gives (5, 3). Values
    /// are cast to float. Height and Width are not used here, and entities that are not LineEntity
    /// are left untouched.
    /// </summary>
    public void ApplyTo(EntityBase entity)
    {
        if (entity is LineEntity lineEntity)
        {
            if (this.point1X.HasValue && lineEntity.Point1.X != this.point1X.Value)
                lineEntity.Point1 = new PointF((float)this.point1X.Value, lineEntity.Point1.Y);
            if (this.point1Y.HasValue && lineEntity.Point1.Y != this.point1Y.Value)
                lineEntity.Point1 = new PointF(lineEntity.Point1.X, (float)this.point1Y.Value);
            if (this.point2X.HasValue && lineEntity.Point2.X != this.point2X.Value)
                lineEntity.Point2 = new PointF((float)this.point2X.Value, lineEntity.Point2.Y);
            if (this.point2Y.HasValue && lineEntity.Point2.Y != this.point2Y.Value)
                lineEntity.Point2 = new PointF(lineEntity.Point2.X, (float)this.point2Y.Value);
        }
    }

    #endregion

    #region ICloneable Members

    object ICloneable.Clone()
    {
        return Clone();
    }

    public LineProperties Clone()
    {
        return CopyTo(new LineProperties());
    }

    #endregion

    /// <summary>
    /// Fields are written directly rather than through the setters, so the copy raises no
    /// PropertyChanged while it is filled. It starts with no subscribers.
    /// </summary>
    protected LineProperties CopyTo(LineProperties properties)
    {
        properties.point1 = this.point1;
        properties.point2 = this.point2;
        properties.point1X = this.point1X;
        properties.point2X = this.point2X;
        properties.point1Y = this.point1Y;
        properties.point2Y = this.point2Y;
        properties.height = this.height;
        properties.width = this.width;
        return properties;
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The null check means raising a notification with no subscribers does nothing rather than
    /// throwing.
    /// </summary>
    public virtual void OnPropertyChanged(string propertyName)
    {
        if (this.PropertyChanged != null)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #endregion

    #region Override Equals and GetHashCode

    public override bool Equals(object obj)
    {
        if (obj is LineProperties properties)
        {
            // For nullable values, == is true when both sides are null and false when only one
            // side is. An unset value therefore equals only another unset value.
            return properties.Point1 == this.Point1
                   && properties.Point2 == this.Point2
                   && properties.Point1X == this.Point1X
                   && properties.Point2X == this.Point2X
                   && properties.Point1Y == this.Point1Y
                   && properties.Point2Y == this.Point2Y
                   && properties.Height == this.Height
                   && properties.Width == this.Width;
        }
        return false;
    }

    public override int GetHashCode()
    {
        // Combines the same eight values that Equals compares, so equal objects give equal hashes.
        // A null nullable hashes to 0, and each step multiplies by 397 and XORs in the next value.
        var hashCode = this.Point1.GetHashCode();
        hashCode = (hashCode * 397) ^ this.Point2.GetHashCode();
        hashCode = (hashCode * 397) ^ this.Point1X.GetHashCode();
        hashCode = (hashCode * 397) ^ this.Point2X.GetHashCode();
        hashCode = (hashCode * 397) ^ this.Point1Y.GetHashCode();
        hashCode = (hashCode * 397) ^ this.Point2Y.GetHashCode();
        hashCode = (hashCode * 397) ^ this.Height.GetHashCode();
        hashCode = (hashCode * 397) ^ this.Width.GetHashCode();
        return hashCode;
    }

    #endregion
}
