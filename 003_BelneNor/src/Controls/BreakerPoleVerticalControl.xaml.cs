/*
 * Supplies a breaker control's pole images for the vertical orientation, overriding fourteen image
 * properties of BreakerPoleBaseControl, two for each of seven pole sizes. Each size has a plain
 * image and a European image, and each file name carries the pole count from 0_5 through 6. Every
 * getter follows the same pattern: it fills a static Lazy field on first use and reuses it
 * afterwards. Because the fields are static, all instances of this control share one ImageSource
 * per file. The constructor loads the compiled XAML and then binds the control to itself.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.Controls
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BreakerPoleVerticalControl : BreakerPoleBaseControl
    {        
        /// <summary>
        /// These fields are static, so one cache is shared by every BreakerPoleVerticalControl
        /// instance. Each field stays null until its property is first read.
        /// </summary>
        private static Lazy<ImageSource> _halfPoleImage;
        private static Lazy<ImageSource> _singlePoleImage;
        private static Lazy<ImageSource> _doublePoleImage;
        private static Lazy<ImageSource> _triplePoleImage;
        private static Lazy<ImageSource> _quadPoleImage;
        private static Lazy<ImageSource> _quintPoleImage;
        private static Lazy<ImageSource> _sextPoleImage;
        /// <summary>
        /// This is the European set, kept in separate fields so that both variants of a size can be
        /// cached at the same time without replacing each other.
        /// </summary>
        private static Lazy<ImageSource> _halfPoleImageEuropean;
        private static Lazy<ImageSource> _singlePoleImageEuropean;
        private static Lazy<ImageSource> _doublePoleImageEuropean;
        private static Lazy<ImageSource> _triplePoleImageEuropean;
        private static Lazy<ImageSource> _quadPoleImageEuropean;
        private static Lazy<ImageSource> _quintPoleImageEuropean;
        private static Lazy<ImageSource> _sextPoleImageEuropean;

        /// <summary>
        /// The getter pattern used by all fourteen properties: build a Lazy when the field has none
        /// with a created value, then return its Value. A new Lazy is built only while the field is
        /// null or unread. Because Value is read at once, the field holds a created image after the
        /// first successful get, and every later get skips the rebuild.
        /// </summary>
        protected override ImageSource HalfPoleImage {
            get
            {
                // IsValueCreated stays false when the factory throws. With isThreadSafe set to
                // true, the Lazy caches that exception, so this check makes the next get replace
                // the Lazy and try the load again.
                if (_halfPoleImage == null || !_halfPoleImage.IsValueCreated)
                {
                    // Passing true selects LazyThreadSafetyMode.ExecutionAndPublication, so any
                    // threads that share the same Lazy instance run the factory at most once.
                    _halfPoleImage = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_0_5_pole_vertical.png");
                    }, true);
                }
                // Reading Value runs the factory on first access, and the result is what the base
                // class receives for the half-pole case.
                return _halfPoleImage.Value;
            }
        }
        /// <summary>
        /// The same pattern as above, but it keeps its own field and file, so requesting the
        /// European image never evicts the plain half-pole image.
        /// </summary>
        protected override ImageSource HalfPoleImageEuropean {
            get
            {
                if (_halfPoleImageEuropean == null || !_halfPoleImageEuropean.IsValueCreated)
                {
                    _halfPoleImageEuropean = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_0_5_pole_european_vertical.png");
                    }, true);
                }
                return _halfPoleImageEuropean.Value;
            }
        }

        /// <summary>
        /// Single pole: the file name carries 1. From here on, each size pairs its plain property
        /// with a European one.
        /// </summary>
        protected override ImageSource SinglePoleImage {
            get
            {
                if (_singlePoleImage == null || !_singlePoleImage.IsValueCreated)
                {
                    _singlePoleImage = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_1_pole_vertical.png");
                    }, true);
                }
                return _singlePoleImage.Value;
            }
        }
        protected override ImageSource SinglePoleImageEuropean {
            get
            {
                if (_singlePoleImageEuropean == null || !_singlePoleImageEuropean.IsValueCreated)
                {
                    _singlePoleImageEuropean = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_1_pole_european_vertical.png");
                    }, true);
                }
                return _singlePoleImageEuropean.Value;
            }
        }

        protected override ImageSource DoublePoleImage {
            get
            {
                if (_doublePoleImage == null || !_doublePoleImage.IsValueCreated)
                {
                    _doublePoleImage = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_2_pole_vertical.png");
                    }, true);
                }
                return _doublePoleImage.Value;
            }
        }
        protected override ImageSource DoublePoleImageEuropean {
            get
            {
                if (_doublePoleImageEuropean == null || !_doublePoleImageEuropean.IsValueCreated)
                {
                    _doublePoleImageEuropean = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_2_pole_european_vertical.png");
                    }, true);
                }
                return _doublePoleImageEuropean.Value;
            }
        }

        /// <summary>
        /// Triple pole uses the files with 3 in their names, cached through _triplePoleImage and
        /// _triplePoleImageEuropean.
        /// </summary>
        protected override ImageSource TriplePoleImage {
            get
            {
                if (_triplePoleImage == null || !_triplePoleImage.IsValueCreated)
                {
                    _triplePoleImage = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_3_pole_vertical.png");
                    }, true);
                }
                return _triplePoleImage.Value;
            }
        }
        protected override ImageSource TriplePoleImageEuropean {
            get
            {
                if (_triplePoleImageEuropean == null || !_triplePoleImageEuropean.IsValueCreated)
                {
                    _triplePoleImageEuropean = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_3_pole_european_vertical.png");
                    }, true);
                }
                return _triplePoleImageEuropean.Value;
            }
        }

        protected override ImageSource QuadPoleImage {
            get
            {
                if (_quadPoleImage == null || !_quadPoleImage.IsValueCreated)
                {
                    _quadPoleImage = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_4_pole_vertical.png");
                    }, true);
                }
                return _quadPoleImage.Value;
            }
        }
        protected override ImageSource QuadPoleImageEuropean {
            get
            {
                if (_quadPoleImageEuropean == null || !_quadPoleImageEuropean.IsValueCreated)
                {
                    _quadPoleImageEuropean = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_4_pole_european_vertical.png");
                    }, true);
                }
                return _quadPoleImageEuropean.Value;
            }
        }

        /// <summary>
        /// Quint pole maps to the files with 5 in their names. The naming and the caching match the
        /// sizes above.
        /// </summary>
        protected override ImageSource QuintPoleImage {
            get
            {
                if (_quintPoleImage == null || !_quintPoleImage.IsValueCreated)
                {
                    _quintPoleImage = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_5_pole_vertical.png");
                    }, true);
                }
                return _quintPoleImage.Value;
            }
        }
        protected override ImageSource QuintPoleImageEuropean {
            get
            {
                if (_quintPoleImageEuropean == null || !_quintPoleImageEuropean.IsValueCreated)
                {
                    _quintPoleImageEuropean = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_5_pole_european_vertical.png");
                    }, true);
                }
                return _quintPoleImageEuropean.Value;
            }
        }

        protected override ImageSource SextPoleImage {
            get
            {
                if (_sextPoleImage == null || !_sextPoleImage.IsValueCreated)
                {
                    _sextPoleImage = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_6_pole_vertical.png");
                    }, true);
                }
                return _sextPoleImage.Value;
            }
        }
        /// <summary>
        /// The last European variant. Adding a new size means adding a field pair and a property
        /// pair built the same way.
        /// </summary>
        protected override ImageSource SextPoleImageEuropean {
            get
            {
                if (_sextPoleImageEuropean == null || !_sextPoleImageEuropean.IsValueCreated)
                {
                    _sextPoleImageEuropean = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("breaker_switch_6_pole_european_vertical.png");
                    }, true);
                }
                return _sextPoleImageEuropean.Value;
            }
        }

        /// <summary>
        /// Each instance creates its own visual tree, but the pole images it shows come from the
        /// shared static caches above.
        /// </summary>
        public BreakerPoleVerticalControl() 
        {
            // This builds the elements declared in the compiled XAML, so it must run before
            // anything touches them.
            InitializeComponent();
            // Setting BindingContext after the elements exist lets XAML bindings resolve against
            // this control's own properties. Without it, those bindings would have no source to
            // read from.
            BindingContext = this;
        }
    }
}
