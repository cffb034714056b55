/*
 * Tracks the barcodes in a label selection and edits them as one. ReloadNewValues collects the
 * barcodes and fills the inherited settings with values combined across them, and LoadFromEntities
 * also snapshots those settings into original as the baseline. Edits made through the inherited
 * setters are compared against that baseline by IsChanged, and ApplyChangesToEntities writes the
 * settings back to every collected barcode only when they differ. ResetOriginal moves the baseline
 * to the current settings.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PE.LabelProperties.Extension_Methods;
using CymeNia.UDF;

namespace PE.LabelProperties.PropertyHolders;

[ SuppressMessage( "Design", "CA1034:Nested types should not be visible", Justification = "Inner class does not need to inherit <T>" ) ]
[ SuppressMessage( "Usage", "CA2227:Collection properties should be read only", Justification = "We want to set the values of these properties without replacing the collection itself" ) ]
public class BarcodePropertyHolder : BarcodeProperties, IPropertyHolder
{
	/// <summary>
	/// Replaced wholesale by ReloadNewValues with an array of the selected barcodes; empty until a
	/// load.
	/// </summary>
	private IEnumerable<BarcodeEntity> barcodes = new List<BarcodeEntity>();
	/// <summary>
	/// Baseline used by IsChanged; it is overwritten in place through CopyTo by LoadFromEntities,
	/// Clear and ResetOriginal.
	/// </summary>
	private readonly BarcodeProperties original;

	public IEnumerable<BarcodeEntity> Barcodes => barcodes;
	public BarcodeProperties Original => original;

	public BarcodePropertyHolder()
	{
		barcodes = new List<BarcodeEntity>();
		original = new BarcodeProperties();
	}

	public BarcodePropertyHolder( BarcodePropertyHolder properties )
	{
		// The copy shares the same barcode collection but gets its own clone of the baseline, so
		// moving one holder's baseline does not affect the other; CopyTo then copies the current
		// settings, though not IsDataBound.
		barcodes = properties.barcodes;
		original = properties.original.Clone();

		properties.CopyTo( this );
	}

	public void LoadFromEntities( IEnumerable<EntityBase> labelEntities )
	{
		ReloadNewValues( labelEntities );
		// Copying after the reload makes the baseline equal the loaded settings, so IsChanged
		// returns false right after a load.
		CopyTo( original );
	}

	public void ReloadNewValues( IEnumerable<EntityBase> labelEntities )
	{
		barcodes = GetAllBarcodeEntities( labelEntities );

		// Each setting gets one value combined across all barcodes, and a null result makes
		// ApplyTo leave that setting alone. BarcodeType comes before Density so the density range
		// check uses the combined type.
		BarcodeType = barcodes.GetDistinctValue( barcode => barcode.BarcodeType );
		CheckDigitAlgorithm = barcodes.GetDistinctValue( barcode => barcode.CheckDigitAlgorithm );
		Columns = barcodes.GetDistinctValue( barcode => barcode.Columns );
		Density = barcodes.GetDistinctValue( barcode => barcode.Density );
		DmxErrorCorrection = barcodes.GetDistinctValue( barcode => barcode.DmxErrorCorrection );
		DmxShape = barcodes.GetDistinctValue( barcode => barcode.DmxShape );
		IsBearerBox = barcodes.GetDistinctValue( barcode => barcode.IsBearerBox );
		HumanReadableLocation = barcodes.GetDistinctValue( barcode => barcode.HumanReadableLocation );
		// True when any barcode is data-bound; ApplyTo still writes Value to those barcodes that
		// are not.
		IsDataBound = CheckIsLinkedBound();
		PdfSecurity = barcodes.GetDistinctValue( barcode => barcode.PdfSecurity );
		Ratio = barcodes.GetDistinctValue( barcode => barcode.Ratio );
		Rows = barcodes.GetDistinctValue( barcode => barcode.Rows );
		Template = barcodes.GetDistinctObject( barcode => barcode.Template );
		Truncated = barcodes.GetDistinctValue( barcode => barcode.Truncated );
		Value = barcodes.GetDistinctObject( barcode => barcode.Value );
		XYRatio = barcodes.GetDistinctValue( barcode => barcode.XYRatio );
		Height = barcodes.GetDistinctValue( barcode => ( (EntityBase)barcode ).Height );
		IsUnique = barcodes.GetDistinctValue( barcode => barcode.IsUnique );
	}

	public void Clear()
	{
		// Loading an empty list empties the barcode collection and resets the baseline to whatever
		// settings the empty load produces.
		LoadFromEntities( new List<EntityBase>() );
	}

	public IEntityProperties CloneOriginalState()
	{
		return original.Clone();
	}

	public IEntityProperties CloneNewState()
	{
		return Clone();
	}

	public bool IsChanged()
	{
		return !this.Equals( original );
	}

	public void ApplyChangesToEntities()
	{
		// Nothing is written when the values match the baseline; an IsDataBound edit alone does
		// not count as a change.
		if ( !IsChanged() )
			return;

		ApplyPropertiesToEntities();
	}

	public void ResetOriginal()
	{
		CopyTo( original );
	}

	public void ApplyPropertiesToEntities()
	{
		// Unlike ApplyChangesToEntities, this writes whether or not anything changed; each ApplyTo
		// call receives a single barcode, so it touches only that barcode.
		foreach ( var barcode in barcodes )
		{
			ApplyTo( barcode );
		}
	}

	public bool ContainsBarcodeType( BarcodeType type )
	{
		return barcodes.Any( b => b.BarcodeType == type );
	}

	public bool ContainsBarcodeTypes( IEnumerable<BarcodeType> types )
	{
		// Returns false when there are no barcodes; types is searched once per barcode.
		return barcodes.Any( b => types.Contains( b.BarcodeType ) );
	}

	private bool CheckIsLinkedBound()
	{
		var linkedAndHasLinkedBarcodes = barcodes.Any( barcode => barcode.IsDataBound );
		return linkedAndHasLinkedBarcodes;
	}
}
