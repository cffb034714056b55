/*
 * Groups several barcode models into one, with a placement that defaults to Vertical. The
 * composite itself passes an empty human-readable text to BarcodeModel, and HibcEncoder builds one
 * from a primary and a secondary model.
 */
using System.Collections.Generic;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.Composite
{
	public class CompositeBarcodeModel : BarcodeModel
	{
        private IList<BarcodeModel> components;
        /// <summary>
        /// Stays Vertical unless the three-argument constructor supplies another placement.
        /// </summary>
        private Placement placement = Placement.Vertical;

        public CompositeBarcodeModel(BarcodeType barcodeType, IList<BarcodeModel> components) 
            : base(barcodeType, string.Empty)
        {
            // The list reference is stored as given, so later changes the caller makes to it show
            // through GetComponents.
            this.components = components;
        }

        public CompositeBarcodeModel(BarcodeType barcodeType, 
            IList<BarcodeModel> components, Placement placement)
            : base (barcodeType, string.Empty)
        {
            this.components = components;
            this.placement = placement;
        }

		public virtual Placement GetPlacement()
		{
			return placement;
		}

		public virtual IList<BarcodeModel>  GetComponents()
		{
            return components;
		}
	}
}
