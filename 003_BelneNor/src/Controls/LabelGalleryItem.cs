/*
 * Defines a tappable gallery tile that shows an image and a text label, with its content and sizes
 * exposed as two-way bindable properties. The view is its own binding context, so its markup reads
 * these properties directly. A tap runs the lazily built TappedCommand, which passes this item to
 * the action given at construction. The text margin depends on the selected language; a handler
 * added in the constructor refreshes it on language changes until Cleanup removes that handler.
 */
using System.Windows.Input;
using BelneNor.BaseClasses;

namespace BelneNor.Controls
{
	public partial class LabelGalleryItem : BaseContentView
	{
		/// <summary>
		/// Callback from the creator; it may be null, and then a tap does nothing because of the
		/// null-conditional invoke.
		/// </summary>
		private readonly Action<LabelGalleryItem> _tappedAction;
		/// <summary>
		/// Backing field for the selection state: a plain field, not a bindable property, so it
		/// cannot be the target of a binding.
		/// </summary>
		private bool _selectionImageIsVisible;
		private ICommand _tappedCommand;

		/// <summary>
		/// Changing the image, the image height or the text invalidates layout so the tile is
		/// measured again; width and text height changes do not.
		/// </summary>
		public static readonly BindableProperty GalleryImageProperty = BindableProperty.Create(nameof(GalleryImage),
			typeof(ImageSource), typeof(LabelGalleryItem), null, BindingMode.TwoWay, null, (bindable, oldvalue, newvalue) =>
			{
				((LabelGalleryItem)bindable).InvalidateLayout();
			});

		public static readonly BindableProperty GalleryTextHeightProperty =
			BindableProperty.Create(nameof(GalleryTextHeight), typeof(double), typeof(LabelGalleryItem), 0.0, BindingMode.TwoWay);

		public static readonly BindableProperty GalleryImageWidthProperty =
			BindableProperty.Create(nameof(GalleryImageWidth), typeof(double), typeof(LabelGalleryItem), 0.0, BindingMode.TwoWay);

		public static readonly BindableProperty GalleryImageHeightProperty = BindableProperty.Create(nameof(GalleryImageHeight),
			typeof(double), typeof(LabelGalleryItem), 0.0, BindingMode.TwoWay, null, (bindable, oldvalue, newvalue) =>
			{
				((LabelGalleryItem)bindable).InvalidateLayout();
			});

		public static readonly BindableProperty GalleryTextProperty = BindableProperty.Create(nameof(GalleryText), typeof(string),
			typeof(LabelGalleryItem), null, BindingMode.TwoWay, null, (bindable, oldvalue, newvalue) =>
			{
				((LabelGalleryItem)bindable).InvalidateLayout();
			});

		public static readonly BindableProperty AppTypeIdProperty = BindableProperty.Create(nameof(AppTypeId), typeof(string),
			typeof(LabelGalleryItem), null, BindingMode.TwoWay);

		/// <summary>
		/// The ImageSource for the Gallery Image bound Image
		/// </summary>
		public ImageSource GalleryImage
		{
			get => (ImageSource)GetValue(GalleryImageProperty);

			set
			{
				SetValue(GalleryImageProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Returns if the gallery item is selected or not
		/// </summary>
		public bool SelectionImageIsVisible
		{
			get => _selectionImageIsVisible;

			set
			{
				// Raises PropertyChanged only on a real change, so assigning the same value again
				// triggers no update.
				if(_selectionImageIsVisible != value)
				{
					_selectionImageIsVisible = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// GalleryTextHeight bound to Gallery Text Height
		/// </summary>
		public double GalleryTextHeight
		{
			get => (double)GetValue(GalleryTextHeightProperty);

			set
			{
				SetValue(GalleryTextHeightProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// GalleryImageWidth bound to Gallery Image Width
		/// </summary>
		public double GalleryImageWidth
		{
			get => (double)GetValue(GalleryImageWidthProperty);

			set
			{
				SetValue(GalleryImageWidthProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// GalleryImageHeight bound to Gallery Image Height
		/// </summary>
		public double GalleryImageHeight
		{
			get => (double)GetValue(GalleryImageHeightProperty);

			set
			{
				SetValue(GalleryImageHeightProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The string for the Text bound Text
		/// </summary>
		public string GalleryText
		{
			get => (string)GetValue(GalleryTextProperty);

			set
			{
				SetValue(GalleryTextProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Image app type E.g Preset, EDF or BBP Preset Gallery Item
		/// </summary>
		public string AppTypeId
		{
			get => (string)GetValue(AppTypeIdProperty);

			set
			{
				SetValue(AppTypeIdProperty, value);
			}
		}

		/// <summary>
		/// The tapped command
		/// </summary>
		public ICommand TappedCommand => _tappedCommand ?? (_tappedCommand = new Command(() =>
		{
			// The command is built on first access and cached, so every binding shares one
			// instance; the item passes itself, which lets one handler serve many tiles.
			_tappedAction?.Invoke(this);
		}));

		public static readonly BindableProperty AddedSpacingProperty = BindableProperty.Create(nameof(AddedSpacing),
			typeof(int), typeof(LabelGalleryItem), null, BindingMode.TwoWay);

		public int AddedSpacing
		{
			get => (int)GetValue(AddedSpacingProperty);
			set => SetValue(AddedSpacingProperty, value);
		}

		/// <summary>
		/// Hebrew ("he-IL") and Arabic ("ar") get a left inset of -4, and every other culture gets
		/// 7; right and bottom stay 4 and 1. Only exact codes match, so "he" falls to the default.
		/// A null language gives a null code, which also takes the default arm.
		/// </summary>
		public Thickness TextMargin => AppSettings.SelectedLanguage?.CultureCode switch
		{
			"he-IL" or "ar" => new Thickness(-4, 0, 4, 1),
			_ => new Thickness(7, 0, 4, 1)
		};

		public LabelGalleryItem(Action<LabelGalleryItem> tappedAction)
		{
			_tappedAction = tappedAction;
			InitializeComponent();

			// Binding to itself lets the markup bind straight to the properties above.
			BindingContext = this;

			Translator.LanguageChangedEvent += OnLanguageChanged;
		}

		public override void Cleanup()
		{
			base.Cleanup();
			Translator.LanguageChangedEvent -= OnLanguageChanged;
		}

		/// <summary>
		/// TextMargin is computed on each read and raises no change notice of its own, so this
		/// makes bindings fetch the new margin.
		/// </summary>
		private void OnLanguageChanged(object sender, EventArgs e) =>
			OnPropertyChanged(nameof(TextMargin));
	}
}
