/*
 * Abstract base view that holds a breaker pole count and maps it to one of fourteen images
 * supplied by subclasses, choosing the inches or European variant from AppSettings. Up and down
 * commands step the count through 0.5, 1, 2 and so on up to 6, and raise separate events when a
 * tap would pass either end. Each change to PoleCount first raises PropertyChanged for PoleImage
 * and then NumberOfPolesChangedEvent. The images and TextColor depend on AppSettings, and nothing
 * here re-raises them when that setting changes, so RefreshImageBasedOnCurrentUnitOfMeasure must
 * be called after a unit switch.
 */
using System.Windows.Input;

namespace BelneNor.Controls
{
    public abstract class BreakerPoleBaseControl : ContentView
    {
        /// <summary>
        /// These bounds are shared by the coercion and both commands; 0.5 is the one fractional
        /// count they handle.
        /// </summary>
        public const double MinimumPoleCount = 0.5;
        public const double MaximumPoleCount = 6;

        /// <summary>
        /// Defaults to 1 and is one-way. The changed callback runs after coercion, so listeners see
        /// the stored value.
        /// </summary>
        public static readonly BindableProperty PoleCountProperty
                    = BindableProperty.Create(nameof(PoleCount), typeof(double), typeof(BreakerPoleBaseControl), 1d, BindingMode.OneWay, null,
                (bindable, oldValue, newValue) => {
                    ((BreakerPoleBaseControl)bindable).OnPropertyChanged(nameof(PoleImage));
                    

                    ((BreakerPoleBaseControl)bindable).NumberOfPolesChangedEvent?.Invoke(bindable, new NumberOfPolesChangedEventArgs((double)oldValue, (double)newValue));
                },
                null,
                (bindable, newValue) => {
                    // Coercion rules: anything below 0.5 becomes 0.5, exactly 0.5 is kept, and
                    // anything else is floored and capped at 6. For example, 0.2 becomes 0.5, 2.9
                    // becomes 2 and 9 becomes 6.
                    return ((double)newValue < BreakerPoleBaseControl.MinimumPoleCount)
                       ? BreakerPoleBaseControl.MinimumPoleCount
                       : ((double)newValue == BreakerPoleBaseControl.MinimumPoleCount)
                       ? newValue
                       : Math.Min(Math.Floor((double)newValue), BreakerPoleBaseControl.MaximumPoleCount);
                });

        /// <summary>
        /// Both values are coerced ones: the old value was stored by an earlier coercion and the
        /// new one has just passed through it.
        /// </summary>
        public class NumberOfPolesChangedEventArgs
        {
            public double OldValue { get; }
            public double NewValue { get; }
            public NumberOfPolesChangedEventArgs(double oldValue, double newValue)
            {
                OldValue = oldValue;
                NewValue = newValue;

            }
        }

        #region BackingFields
        private ICommand _upTappedCommand;
        private ICommand _downTappedCommand;
        private bool _isMultiPole;
        #endregion BackingFields

        #region AbstractProperties
        protected abstract ImageSource HalfPoleImage { get; }
        protected abstract ImageSource HalfPoleImageEuropean { get; }
        protected abstract ImageSource SinglePoleImage { get; }
        protected abstract ImageSource SinglePoleImageEuropean { get; }
        protected abstract ImageSource DoublePoleImage { get; }
        protected abstract ImageSource DoublePoleImageEuropean { get; }
        protected abstract ImageSource TriplePoleImage { get; }
        protected abstract ImageSource TriplePoleImageEuropean { get; }
        protected abstract ImageSource QuadPoleImage { get; }
        protected abstract ImageSource QuadPoleImageEuropean { get; }
        protected abstract ImageSource QuintPoleImage { get; }
        protected abstract ImageSource QuintPoleImageEuropean { get; }
        protected abstract ImageSource SextPoleImage { get; }
        protected abstract ImageSource SextPoleImageEuropean { get; }

        #endregion AbstractProperties

        #region Public Events

        public event EventHandler<NumberOfPolesChangedEventArgs> NumberOfPolesChangedEvent;

        /// <summary>
        /// Raised instead of changing the count when a down tap arrives while the count is already
        /// 0.5.
        /// </summary>
        public event EventHandler DownTappedOnMinimumPoleCountEvent;

        /// <summary>
        /// Raised instead of changing the count when an up tap arrives while the count is already
        /// 6.
        /// </summary>
        public event EventHandler UpTappedOnMaximumPoleCountEvent;



        #endregion Public Events

        #region PublicProperties
        public ICommand UpTappedCommand
        {
            get
            {
                // A count below 1 jumps straight to 1, a count of 6 stays put and raises the
                // maximum event, and any other count goes up by one (3 becomes 4).
                return _upTappedCommand ?? (_upTappedCommand = new Command(() => 
                {
                    if (PoleCount < 1)
                    {
                        PoleCount = 1;
                    }
                    else if (PoleCount == BreakerPoleBaseControl.MaximumPoleCount)
                    {
                        UpTappedOnMaximumPoleCountEvent?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        PoleCount += 1;
                    }

                }));
            }
        }

        public ICommand DownTappedCommand
        {
            get
            {
                // At 0.5 only the minimum event fires. From 1 the count drops to 0.5 rather than
                // 0, and otherwise it falls by one (3 becomes 2).
                return _downTappedCommand ?? (_downTappedCommand = new Command(() =>
                {
                    if (PoleCount == BreakerPoleBaseControl.MinimumPoleCount )
                    {
                        DownTappedOnMinimumPoleCountEvent?.Invoke(this, EventArgs.Empty);
                    }
                    else if (PoleCount == 1)
                    {
                        PoleCount = BreakerPoleBaseControl.MinimumPoleCount;
                    }
                    else
                    {
                        PoleCount -= 1;
                    }
                }));
            }
        }

        /// <summary>
        /// Setting the same value returns before any notification. Turning the flag off forces
        /// PoleCount back to 1, which fires the pole-count callbacks if the count differed. Turning
        /// it on leaves the count unchanged.
        /// </summary>
        public bool IsMultiPole
        {
            get { return _isMultiPole; }
            set
            {
                if (_isMultiPole == value)
                    return;
                _isMultiPole = value;

                if (!IsMultiPole)
                {
                    PoleCount = 1;
                }

                OnPropertyChanged(nameof(IsMultiPole));
            }
        }

        public ImageSource PoleImage
        {
            get
            {
                // Exact double matching works because coercion stores these exact values. Any
                // other stored value falls through and yields null.
                switch (PoleCount)
                {
                    case BreakerPoleBaseControl.MinimumPoleCount:
                        return AppSettings.IsUnitOfMeasureInInches ? HalfPoleImage : HalfPoleImageEuropean;
                    case 1:
                        return AppSettings.IsUnitOfMeasureInInches ? SinglePoleImage : SinglePoleImageEuropean;
                    case 2:
                        return AppSettings.IsUnitOfMeasureInInches ? DoublePoleImage : DoublePoleImageEuropean;
                    case 3:
                        return AppSettings.IsUnitOfMeasureInInches ? TriplePoleImage : TriplePoleImageEuropean;
                    case 4:
                        return AppSettings.IsUnitOfMeasureInInches ? QuadPoleImage : QuadPoleImageEuropean;
                    case 5:
                        return AppSettings.IsUnitOfMeasureInInches ? QuintPoleImage : QuintPoleImageEuropean;
                    case 6:
                        return AppSettings.IsUnitOfMeasureInInches ? SextPoleImage : SextPoleImageEuropean;
                }
                return null;
            }
            
        }

        /// <summary>
        /// A static field shared by every instance and subclass. The getter swaps in a new Lazy
        /// only while no value has been created, so after the first read all controls reuse the
        /// same ImageSource.
        /// </summary>
        private static Lazy<ImageSource> _upArrowImageInches = null;
        protected ImageSource UpArrowImageInches
        {
            get
            {
                if (_upArrowImageInches == null || !_upArrowImageInches.IsValueCreated)
                {
                    _upArrowImageInches = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("expand_more_yellow.png"); ;
                    });
                }
                return _upArrowImageInches.Value;
            }
        }

        private static Lazy<ImageSource> _upArrowImageEuropean = null;
        protected ImageSource UpArrowImageEuropean
        {
            get
            {
                if (_upArrowImageEuropean == null || !_upArrowImageEuropean.IsValueCreated)
                {
                    _upArrowImageEuropean = new Lazy<ImageSource>(() =>
                    {
                        return ImageSource.FromFile("ic_keyboard_arrow_up_black_24dp.png"); 
                    });
                }
                return _upArrowImageEuropean.Value;
            }
        }

        /// <summary>
        /// Selected on every read from AppSettings, so bindings only update when Refresh raises
        /// this property.
        /// </summary>
        public ImageSource UpArrowImage
        {
            get
            {
                return AppSettings.IsUnitOfMeasureInInches ? UpArrowImageInches : UpArrowImageEuropean;
            }
            
        }

        public double PoleCount
        {
            get => (double)GetValue(PoleCountProperty);
            set
            {
                SetValue(PoleCountProperty, value);
            }
        }

        public Color TextColor
        {
            get 
            {
                // Both colors come from the application resources, so the two keys must exist
                // there.
                return AppSettings.IsUnitOfMeasureInInches ? (Color)Application.Current.Resources["AccentColor"] : (Color)Application.Current.Resources["BlackTextColor"];
            }
        }

        #endregion PublicProperties
        /// <summary>
        /// Re-raises every property that depends on AppSettings so that bound views re-read them
        /// after the unit of measure changes.
        /// </summary>
        public void RefreshImageBasedOnCurrentUnitOfMeasure()
        {
            OnPropertyChanged(nameof(PoleImage));
            OnPropertyChanged(nameof(UpArrowImage));
            OnPropertyChanged(nameof(TextColor));
        }


    }
}
