/*
 * Captures the screen's pixel size, density and DPI once at construction, and converts physical
 * inches into density-independent units.
 */
using SharedCommonUtilities;

namespace BelneNor.Droid.PlatformDependencies.DeviceInformation
{
	public class Display: IDisplay
	{
		double _height;
		double _width;
		double _xdpi;
		double _ydpi;
		double _scale;

        public Display()
        {
			global::Android.Util.DisplayMetrics metrics = global::Android.App.Application.Context.Resources.DisplayMetrics;

			// Values are set only here, so a later rotation does not update them.
			_height = (long)metrics.HeightPixels;
			_width = (long)metrics.WidthPixels;
			_xdpi = metrics.Xdpi;
			_ydpi = metrics.Ydpi;
			_scale = metrics.Density;
       }

        #region IDisplay implementation
		public double Height
		{
			get { return _height; }
		}

		public double Width
		{
			get { return _width; }
		}

		public double Xdpi
		{
			get { return _xdpi; }
		}

		public double Ydpi
		{
			get { return _ydpi; }
		}

		public double Scale
		{
			get { return _scale; }
		}

		public double HeightRequestInInches(double inches)
		{
			// Dividing DPI by density gives units per inch: Ydpi 320 and Scale 2 give 160, so 0.5
			// inch returns 80.
			return inches * (Ydpi / Scale);
		}

		public double WidthRequestInInches(double inches)
		{
			return inches * (Xdpi / Scale);
		}
		#endregion
	}
}
