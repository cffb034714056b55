/*
 * Holds one set of barcode settings that can be read from a barcode entity, edited with change
 * notification, and written back to barcodes. Every setting is nullable, and ApplyTo writes a
 * setting only when it is non-null and differs from the barcode's current value, so null means
 * leave the barcode as it is. ReadFrom fills the settings through the property setters, while
 * CopyTo and Clone copy the fields directly without raising events. Equals and GetHashCode compare
 * two instances setting by setting, which lets a copy serve as a baseline for change detection.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using PE.LabelProperties.Extension_Methods;
using CymeNia.UDF;

namespace PE.LabelProperties.PropertyHolders;

[ SuppressMessage( "Design", "CA1034:Nested types should not be visible", Justification = "Inner class does not need to inherit <T>" ) ]
public class BarcodeProperties : IEntityProperties, ICloneable, INotifyPropertyChanged
{
	private BarcodeType? barcodeType;
	private CheckDigitAlgorithm? checkDigitAlgorithm;
	private int? columns;
	private double? density;
	/// <summary>
	/// Starts true, unlike the other settings, so ApplyTo on a fresh instance turns bearer box on
	/// for any barcode that has it off.
	/// </summary>
	private bool? isBearerBox = true;
	private DmxErrorCorrection? dmxErrorCorrection;
	private DmxShape? dmxShape;
	private PositionPoint? humanReadableLocation;
	private int? pdfSecurity;
	private double? ratio;
	private int? rows;
	private string? template;
	private bool? truncated;
	private string? value;
	private double? xYRatio;
	private double? height;
	/// <summary>
	/// The only setting that is not nullable; ApplyTo never writes it and checks each barcode's own
	/// flag instead, CopyTo does not copy it and Equals ignores it.
	/// </summary>
	private bool isDataBound;
	private bool? isUnique;

	public double? Height
	{
		get => height;

		set
		{
			// Skips the event when the value is unchanged; most other setters raise
			// PropertyChanged on every assignment, even of the same value.
			if ( height == value ) return;
			height = value;
			OnPropertyChanged( nameof( Height ) );
		}
	}

	public BarcodeType? BarcodeType
	{
		get => barcodeType;

		set
		{
			barcodeType = value;
			OnPropertyChanged( nameof( BarcodeType ) );
		}
	}

	public CheckDigitAlgorithm? CheckDigitAlgorithm
	{
		get => checkDigitAlgorithm;

		set
		{
			checkDigitAlgorithm = value;
			OnPropertyChanged( nameof( CheckDigitAlgorithm ) );
		}
	}

	public int? Columns
	{
		get => columns;

		set
		{
			columns = value;
			OnPropertyChanged( nameof( Columns ) );
		}
	}

	public double? Density
	{
		get => density;

		set
		{
			// Out-of-range values are dropped silently, keeping the old density and raising no
			// event: anything above 1, or below the minimum for the current BarcodeType, so
			// BarcodeType must be set first for the check to use the right type. Null passes,
			// because lifted comparisons with null are false. Example: setting 1.5 leaves density
			// unchanged.
			if ( value > 1 || value < BarcodeEntity.GetDensityMinimumByBarcodeType( BarcodeType ) )
				return;
			density = value;
			OnPropertyChanged( nameof( Density ) );
		}
	}

	public DmxErrorCorrection? DmxErrorCorrection
	{
		get => dmxErrorCorrection;

		set
		{
			dmxErrorCorrection = value;
			OnPropertyChanged( nameof( DmxErrorCorrection ) );
		}
	}

	public DmxShape? DmxShape
	{
		get => dmxShape;

		set
		{
			dmxShape = value;
			OnPropertyChanged( nameof( DmxShape ) );
		}
	}

	public bool? IsBearerBox
	{
		get => isBearerBox;

		set
		{
			isBearerBox = value;
			OnPropertyChanged( nameof( IsBearerBox ) );
		}
	}

	public PositionPoint? HumanReadableLocation
	{
		get => humanReadableLocation;

		set
		{
			humanReadableLocation = value;
			OnPropertyChanged( nameof( HumanReadableLocation ) );
		}
	}

	public bool IsDataBound
	{
		get => isDataBound;

		set
		{
			isDataBound = value;
			OnPropertyChanged( nameof( IsDataBound ) );
		}
	}

	public bool? IsUnique
	{
		get => isUnique;

		set
		{
			if ( isUnique == value )
				return;

			isUnique = value;
			OnPropertyChanged( nameof( IsUnique ) );
		}
	}

	public int? PdfSecurity
	{
		get => pdfSecurity;

		set
		{
			pdfSecurity = value;
			OnPropertyChanged( nameof( PdfSecurity ) );
		}
	}

	public double? Ratio
	{
		get => ratio;

		set
		{
			ratio = value;
			OnPropertyChanged( nameof( Ratio ) );
		}
	}

	public int? Rows
	{
		get => rows;

		set
		{
			rows = value;
			OnPropertyChanged( nameof( Rows ) );
		}
	}

	public string? Template
	{
		get => template;

		set
		{
			template = value;
			OnPropertyChanged( nameof( Template ) );
		}
	}

	public bool? Truncated
	{
		get => truncated;

		set
		{
			truncated = value;
			OnPropertyChanged( nameof( Truncated ) );
		}
	}

	public string? Value
	{
		get => value;

		set
		{
			// Null is kept as null, marking differing values, so ApplyTo leaves each barcode's
			// value untouched.
			this.value = value;

			OnPropertyChanged( nameof( Value ) );
		}
	}

	public double? XYRatio
	{
		get => xYRatio;

		set
		{
			xYRatio = value;
			OnPropertyChanged( nameof( XYRatio ) );
		}
	}

	/// <summary>Applies the properties to given entity</summary>
	public void ApplyTo( EntityBase e )
	{
		// Wrapping the entity in a one-element array lets the collection logic handle a lone
		// barcode, which yields itself, and a group, which yields its direct barcode children; any
		// other entity yields nothing, so the call does nothing.
		var barcodeEntities = GetAllBarcodeEntities( [ e ] );
		foreach ( var barcode in barcodeEntities )
		{
			// Each setting follows the same pattern: a null here leaves the barcode's own value,
			// and a write happens only when the values differ. The casts unwrap the nullable after
			// the null check.
			if ( barcodeType != null && barcode.BarcodeType != barcodeType )
				barcode.BarcodeType = (BarcodeType)barcodeType;

			if ( checkDigitAlgorithm != null && barcode.CheckDigitAlgorithm != checkDigitAlgorithm )
				barcode.CheckDigitAlgorithm = (CheckDigitAlgorithm)checkDigitAlgorithm;

			if ( columns != null && barcode.Columns != columns )
				barcode.Columns = (int)columns;

			if ( density != null && barcode.Density != density )
			{
				barcode.Density = (double)density;
			}

			if ( isUnique != null && barcode.IsUnique != isUnique )
				barcode.IsUnique = (bool)isUnique;

			if ( dmxErrorCorrection != null && barcode.DmxErrorCorrection != dmxErrorCorrection )
				barcode.DmxErrorCorrection = (DmxErrorCorrection)dmxErrorCorrection;

			if ( dmxShape != null && barcode.DmxShape != dmxShape )
				barcode.DmxShape = (DmxShape)dmxShape;

			if ( isBearerBox != null && barcode.IsBearerBox != isBearerBox )
				barcode.IsBearerBox = (bool)isBearerBox;

			if ( humanReadableLocation != null && barcode.HumanReadableLocation != humanReadableLocation )
				barcode.HumanReadableLocation = (PositionPoint)humanReadableLocation;

			if ( pdfSecurity != null && barcode.PdfSecurity != pdfSecurity )
				barcode.PdfSecurity = (int)pdfSecurity;

			if ( ratio != null && barcode.Ratio != ratio )
				barcode.Ratio = (double)ratio;

			if ( rows != null && barcode.Rows != rows )
				barcode.Rows = (int)rows;

			if ( truncated != null && barcode.Truncated != truncated )
				barcode.Truncated = (bool)truncated;

			if ( xYRatio != null && barcode.XYRatio != xYRatio )
				barcode.XYRatio = (double)xYRatio;

			if ( template != null && barcode.Template != template )
				barcode.Template = template;

			// Value is never written to a barcode that is data-bound, whatever this instance
			// holds.
			if ( !barcode.IsDataBound )
				if ( value != null && barcode.Value != value )
					barcode.Value = value;

			// Height is read and written through EntityBase, as the cast selects that type's
			// member.
			if ( height != null && ( (EntityBase)barcode ).Height != height )
				( (EntityBase)barcode ).Height = (double)height;
		}
	}

	public void ReadFrom( EntityBase entity )
	{
		// Entities that are not barcodes, including groups, leave every setting as it was.
		if ( entity is not BarcodeEntity barcode )
			return;

		// Settings go through the setters so listeners hear each one; BarcodeType is assigned
		// before Density so the density range check uses the entity's type, and a density the
		// setter rejects keeps the previous value.
		BarcodeType = barcode.BarcodeType;
		CheckDigitAlgorithm = barcode.CheckDigitAlgorithm;
		Columns = barcode.Columns;
		Density = barcode.Density;
		DmxErrorCorrection = barcode.DmxErrorCorrection;
		DmxShape = barcode.DmxShape;
		IsBearerBox = barcode.IsBearerBox;
		HumanReadableLocation = barcode.HumanReadableLocation;
		PdfSecurity = barcode.PdfSecurity;
		Ratio = barcode.Ratio;
		Rows = barcode.Rows;
		Template = barcode.Template;
		Truncated = barcode.Truncated;
		Value = barcode.Value;
		XYRatio = barcode.XYRatio;
		Height = ( (EntityBase)barcode ).Height;
		// IsUnique is assigned to the field, so no PropertyChanged is raised for it here;
		// IsDataBound is not read at all.
		isUnique = barcode.IsUnique;
	}

	/// <summary>Copies the current properties into a new one</summary>
	public BarcodeProperties Clone()
	{
		// The clone gets the settings but neither the PropertyChanged subscribers nor IsDataBound,
		// which keeps its default of false.
		return CopyTo( new BarcodeProperties() );
	}

	object ICloneable.Clone() => Clone();

	/// <summary>Copies the current properties into an existing one</summary>
	public BarcodeProperties CopyTo(
		BarcodeProperties properties )
	{
		// Fields are assigned directly, so the target raises no PropertyChanged events and the
		// Density range check is bypassed; the target is returned so calls can be chained.
		properties.barcodeType = barcodeType;
		properties.checkDigitAlgorithm = checkDigitAlgorithm;
		properties.columns = columns;
		properties.density = density;
		properties.dmxErrorCorrection = dmxErrorCorrection;
		properties.dmxShape = dmxShape;
		properties.isBearerBox = isBearerBox;
		properties.humanReadableLocation = humanReadableLocation;
		properties.pdfSecurity = pdfSecurity;
		properties.ratio = ratio;
		properties.rows = rows;
		properties.template = template;
		properties.truncated = truncated;
		properties.value = value;
		properties.xYRatio = xYRatio;
		properties.height = height;
		properties.isUnique = isUnique;
		return properties;
	}

	protected IEnumerable<BarcodeEntity> GetAllBarcodeEntities(
		IEnumerable<EntityBase> labelEntities )
	{
		// Top-level barcodes come first, then barcodes directly inside each group; a group nested
		// inside another group is not searched. The result is an array, so later changes to the
		// input collection do not alter it.
		var barcodeArrayList = labelEntities.OfType<BarcodeEntity>()
			.ToList();

		foreach ( var entity in labelEntities.Where( x => x is GroupEntity ) )
		{
			barcodeArrayList.AddRange( ( (GroupEntity)entity ).EntityList.OfType<BarcodeEntity>() );
		}

		var barcodeEntities = barcodeArrayList.ToArray();

		return barcodeEntities;
	}

	#region INotifyPropertyChanged

	///<summary>Event raised when a property is changed on a component.</summary>
	public event PropertyChangedEventHandler? PropertyChanged;

	public virtual void OnPropertyChanged( string propertyName )
	{
		// The null check keeps a raise with no subscribers from throwing.
		if ( PropertyChanged != null )
		{
			PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
		}
	}

	#endregion

	public override bool Equals( object? obj )
	{
		// IsDataBound is not compared, so a change to it alone does not make two instances
		// unequal.
		return obj is BarcodeProperties properties && properties.BarcodeType == BarcodeType && properties.CheckDigitAlgorithm == CheckDigitAlgorithm && properties.Columns == Columns && properties.Density == Density && properties.DmxErrorCorrection == DmxErrorCorrection && properties.DmxShape == DmxShape && properties.IsBearerBox == IsBearerBox && properties.HumanReadableLocation == HumanReadableLocation && properties.PdfSecurity == PdfSecurity && properties.Ratio == Ratio && properties.Rows == Rows && properties.Template == Template && properties.Truncated == Truncated && properties.Value == Value && properties.XYRatio == XYRatio && properties.IsUnique == IsUnique && properties.Height == Height;
	}

	/// <summary>
	/// Mixes each setting's hash by multiplying by 397 and XORing, with overflow wrapping in the
	/// default unchecked context; null nullables hash to 0 and null strings are guarded explicitly.
	/// Height and IsDataBound are left out, and since every hashed setting is also compared by
	/// Equals, equal instances still hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		var hashCode = BarcodeType.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ CheckDigitAlgorithm.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ Columns.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ Density.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ DmxErrorCorrection.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ DmxShape.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ IsBearerBox.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ HumanReadableLocation.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ PdfSecurity.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ Ratio.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ Rows.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ ( Template == null ? 0 : Template.GetHashCode() );
		hashCode = ( hashCode * 397 ) ^ Truncated.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ ( Value == null ? 0 : Value.GetHashCode() );
		hashCode = ( hashCode * 397 ) ^ XYRatio.GetHashCode();
		hashCode = ( hashCode * 397 ) ^ IsUnique.GetHashCode();
		return hashCode;
	}
}
