/*
 * Supplies a horizontal breaker-pole control with the image for each pole count from half to six,
 * in a standard and a European style, by overriding fourteen image properties of
 * BreakerPoleBaseControl. Each property fills a static Lazy field on first read and returns the
 * same ImageSource afterwards, so every instance of this control shares one image object per file.
 * The constructor loads the compiled XAML and then makes the control its own binding source.
 */
namespace BelneNor.Controls
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class BreakerPoleHorizontalControl : global::BelneNor.Controls.BreakerPoleBaseControl
    {
        /// <summary>
        /// The fields are static, so they outlive any one control and are filled by whichever
        /// instance first reads the matching property; a later instance gets the already loaded
        /// ImageSource. Each pole count has one plain field and one European field, fourteen in
        /// all.
        /// </summary>
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _halfPoleImage;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _singlePoleImage;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _doublePoleImage;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _triplePoleImage;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _quadPoleImage;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _quintPoleImage;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _sextPoleImage;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _halfPoleImageEuropean;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _singlePoleImageEuropean;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _doublePoleImageEuropean;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _triplePoleImageEuropean;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _quadPoleImageEuropean;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _quintPoleImageEuropean;
        private static global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource> _sextPoleImageEuropean;
        /// <summary>
        /// The getter builds a new Lazy whenever the field is null or the current Lazy has no value
        /// yet, and then reads Value at once. After a successful first read IsValueCreated is true,
        /// so later reads skip creation and return the cached image. The Lazy is built with
        /// isThreadSafe true, so a throwing factory caches its exception inside that Lazy. Because
        /// such a Lazy still reports no value, the next read replaces it and calls FromFile again.
        /// Two threads that both find the field null each build their own Lazy, and the field keeps
        /// the one stored last.
        /// </summary>
        protected override global::Microsoft.Maui.Controls.ImageSource HalfPoleImage { get { if(_halfPoleImage == null || !_halfPoleImage.IsValueCreated) { _halfPoleImage = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_0_5_pole.png"), true); } return _halfPoleImage.Value; } }


        /// <summary>
        /// Same caching pattern as the plain half-pole image, using the file whose name adds the
        /// _european suffix. The two cache fields are separate, so loading one style never fills
        /// the other.
        /// </summary>
        protected override global::Microsoft.Maui.Controls.ImageSource HalfPoleImageEuropean { get { if(_halfPoleImageEuropean == null || !_halfPoleImageEuropean.IsValueCreated) { _halfPoleImageEuropean = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_0_5_pole_european.png"), true); } return _halfPoleImageEuropean.Value; } }


        /// <summary>
        /// The file names follow breaker_switch_&lt;count&gt;_pole.png, where the half pole uses
        /// 0_5 and the others use 1 to 6. Adding a pole size means a new static field, a matching
        /// override and a file that follows this naming.
        /// </summary>
        protected override global::Microsoft.Maui.Controls.ImageSource SinglePoleImage { get { if(_singlePoleImage == null || !_singlePoleImage.IsValueCreated) { _singlePoleImage = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_1_pole.png"), true); } return _singlePoleImage.Value; } }


        protected override global::Microsoft.Maui.Controls.ImageSource SinglePoleImageEuropean { get { if(_singlePoleImageEuropean == null || !_singlePoleImageEuropean.IsValueCreated) { _singlePoleImageEuropean = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_1_pole_european.png"), true); } return _singlePoleImageEuropean.Value; } }


        protected override global::Microsoft.Maui.Controls.ImageSource DoublePoleImage { get { if(_doublePoleImage == null || !_doublePoleImage.IsValueCreated) { _doublePoleImage = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_2_pole.png"), true); } return _doublePoleImage.Value; } }


        protected override global::Microsoft.Maui.Controls.ImageSource DoublePoleImageEuropean { get { if(_doublePoleImageEuropean == null || !_doublePoleImageEuropean.IsValueCreated) { _doublePoleImageEuropean = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_2_pole_european.png"), true); } return _doublePoleImageEuropean.Value; } }


        protected override global::Microsoft.Maui.Controls.ImageSource TriplePoleImage { get { if(_triplePoleImage == null || !_triplePoleImage.IsValueCreated) { _triplePoleImage = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_3_pole.png"), true); } return _triplePoleImage.Value; } }


        protected override global::Microsoft.Maui.Controls.ImageSource TriplePoleImageEuropean { get { if(_triplePoleImageEuropean == null || !_triplePoleImageEuropean.IsValueCreated) { _triplePoleImageEuropean = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_3_pole_european.png"), true); } return _triplePoleImageEuropean.Value; } }


        /// <summary>
        /// For the four-pole image, a misspelled or missing file name is not caught here; FromFile
        /// only builds the source, and the property returns whatever it yields.
        /// </summary>
        protected override global::Microsoft.Maui.Controls.ImageSource QuadPoleImage { get { if(_quadPoleImage == null || !_quadPoleImage.IsValueCreated) { _quadPoleImage = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_4_pole.png"), true); } return _quadPoleImage.Value; } }


        protected override global::Microsoft.Maui.Controls.ImageSource QuadPoleImageEuropean { get { if(_quadPoleImageEuropean == null || !_quadPoleImageEuropean.IsValueCreated) { _quadPoleImageEuropean = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_4_pole_european.png"), true); } return _quadPoleImageEuropean.Value; } }


        protected override global::Microsoft.Maui.Controls.ImageSource QuintPoleImage { get { if(_quintPoleImage == null || !_quintPoleImage.IsValueCreated) { _quintPoleImage = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_5_pole.png"), true); } return _quintPoleImage.Value; } }


        protected override global::Microsoft.Maui.Controls.ImageSource QuintPoleImageEuropean { get { if(_quintPoleImageEuropean == null || !_quintPoleImageEuropean.IsValueCreated) { _quintPoleImageEuropean = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_5_pole_european.png"), true); } return _quintPoleImageEuropean.Value; } }


        protected override global::Microsoft.Maui.Controls.ImageSource SextPoleImage { get { if(_sextPoleImage == null || !_sextPoleImage.IsValueCreated) { _sextPoleImage = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_6_pole.png"), true); } return _sextPoleImage.Value; } }


        /// <summary>
        /// Last of the fourteen overrides: six poles in the European style, cached in its own
        /// static field like the rest.
        /// </summary>
        protected override global::Microsoft.Maui.Controls.ImageSource SextPoleImageEuropean { get { if(_sextPoleImageEuropean == null || !_sextPoleImageEuropean.IsValueCreated) { _sextPoleImageEuropean = new global::System.Lazy<global::Microsoft.Maui.Controls.ImageSource>(() => global::Microsoft.Maui.Controls.ImageSource.FromFile("breaker_switch_6_pole_european.png"), true); } return _sextPoleImageEuropean.Value; } }


        /// <summary>
        /// Builds the control; no image is loaded here, only when a property is first read.
        /// </summary>
        public BreakerPoleHorizontalControl()
        {
            // InitializeComponent builds the elements declared in the XAML, which the class
            // attribute marks for compile-time processing. It must run before BindingContext is
            // set so the new child elements exist and inherit that context.
            InitializeComponent();
            // Setting the control as its own BindingContext lets the XAML bind directly to its
            // properties, such as the image overrides above. The context is set on the control
            // itself rather than inherited from its parent. As a result, a binding a page puts on
            // this control's own properties resolves against the control, not against the page's
            // data, unless that binding names a Source.
            BindingContext = this;
        }
    }
}
