/*
 * Sets up cable flag labels by editing a private clone of the supplied
 * DefaultSettingsCableFlagModel through commands and computed properties that the XAML binds to,
 * since the view is its own BindingContext. The constructor clones the model, builds a
 * PartSelectionViewModel over a second clone and sets the starting supply text. Initialize must
 * run afterwards: it loads the parts database once per flag type to hide the types that have no
 * parts, then selects the model's current type. Choosing a supply pushes a part selection page,
 * and its PartSelectedEvent copies the part number, orientation, supply text and a clamped flag
 * length back into FlagModel. The edit button is placed by hand after each layout pass, and
 * BeginEditingTappedEvent hands FlagModel to the listener.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.Printing;
using CymeNia.Logging;
using PE.UDF;
using LabelPartsDB = CymeNia.LabelPartsDB;

namespace BelneNor.PartialViews.LabelSetupViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FlagSetupView : LabelSetupViewBase
    {
	    /// <summary>
	    /// Largest MaxLength over all printer lengths, read once per view instance; Linq Max throws
	    /// if the list is empty.
	    /// </summary>
	    private readonly double _labelLengthMax = Common.GetLabelLengthsDb().PrinterLengths.Max(p => p.MaxLength);

		/// <summary>
		/// Raised by OnBeginEditing with this view's own FlagModel instance as the argument.
		/// </summary>
		public event EventHandler<DefaultSettingsCableFlagModel> BeginEditingTappedEvent;

		private string _labelSize;
		private PartSelectionViewModel _partSelectionViewModel;
		private CustomLengthViewModel _customFlagLengthView;
	    /// <summary>
	    /// Command backing fields are filled lazily by the ??= getters below, so each property
	    /// returns the same command instance on every later read.
	    /// </summary>
	    private ICommand _beginEditingCommand;
	    private ICommand _supplyTapped;
	    private ICommand _flagLayoutTypeTapped;
	    private ICommand _cableDiameterTappedCommand;
	    private ICommand _cableDiameterUpCommand;
	    private ICommand _cableDiameterDownCommand;
	    private ICommand _flagLengthTappedCommand;
	    private ICommand _flagLengthUpCommand;
	    private ICommand _flagLengthDownCommand;
	    private ICommand _duplicateEndsNotRotatedCommand;
	    private ICommand _duplicateEndsRotatedCommand;
	    private ICommand _differentEndsNotRotatedCommand;
	    private ICommand _differentEndsRotatedCommand;

	    public ICommand BeginEditingCommand => _beginEditingCommand ??= new Command(OnBeginEditing);
	    /// <summary>
	    /// Async commands log any exception through onException, so a failed tap is written to the
	    /// log instead of reaching the caller.
	    /// </summary>
	    public ICommand SupplyTapped => _supplyTapped ??= new AsyncCommand(OnChooseSupply, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change supply."));
	    public ICommand FlagLayoutTypeTapped => _flagLayoutTypeTapped ??= new AsyncCommand<SetupPageItemControl>(OnFlagLayoutTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on a flag type."));
	    public ICommand CableDiameterTappedCommand => _cableDiameterTappedCommand ??= new AsyncCommand(OnCableDiameterTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change cable diameter."));
	    public ICommand CableDiameterUpCommand => _cableDiameterUpCommand ??= new Command(OnCableDiameterUp);
	    public ICommand CableDiameterDownCommand => _cableDiameterDownCommand ??= new Command(OnCableDiameterDown);
	    public ICommand FlagLengthTappedCommand => _flagLengthTappedCommand ??= new AsyncCommand(OnFlagLengthTapped, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change flag length."));
	    public ICommand FlagLengthUpCommand => _flagLengthUpCommand ??= new Command(OnFlagLengthUp);
	    public ICommand FlagLengthDownCommand => _flagLengthDownCommand ??= new Command(OnFlagLengthDown);
	    /// <summary>
	    /// Each of these four commands sets one of the four duplicate/rotate combinations, which
	    /// the Is… properties further down read back.
	    /// </summary>
	    public ICommand DuplicateEndsNotRotatedCommand => _duplicateEndsNotRotatedCommand ??= new Command(() => SetDuplicateRotate(doDuplicate: true, doRotate: false));
		public ICommand DuplicateEndsRotatedCommand => _duplicateEndsRotatedCommand ??= new Command(() => SetDuplicateRotate(doDuplicate: true, doRotate: true));
		public ICommand DifferentEndsNotRotatedCommand => _differentEndsNotRotatedCommand ??= new Command(() => SetDuplicateRotate(doDuplicate: false, doRotate: false));
		public ICommand DifferentEndsRotatedCommand => _differentEndsRotatedCommand ??= new Command(() => SetDuplicateRotate(doDuplicate: false, doRotate: true));
		protected override ContentView BottomContentView => BottomView;
		public DefaultSettingsCableFlagModel FlagModel { get; }
		/// <summary>
		/// Cable diameter and flag length options are shown for every flag type except the
		/// pre-sized flag.
		/// </summary>
		public bool DoShowCableDiameterFlagLengthOptions => FlagModel.FlagType != DefaultSettingsCableFlagModel.FlagTypes.PreSizedFlag;

		public string LabelSize
		{
			// The getter adds a trailing space, but the setter compares the raw value, so setting
			// "A" twice raises one notification and reads back "A ".
			get => _labelSize + " ";
			set
			{
				if (_labelSize == value)
				{
					return;
				}

				_labelSize = value;
				OnPropertyChanged(nameof(LabelSize));
			}
		}

		/// <summary>
		/// Creates the view model lazily with the same wiring as the constructor: a pop-page
		/// callback, a clone of FlagModel and the part-selected handler. Because the view model
		/// works on a clone, its changes reach FlagModel only through OnPartSelectedEvent.
		/// </summary>
		private PartSelectionViewModel PartSelectionViewModel
		{
			get
			{
				if (_partSelectionViewModel == null)
				{
					_partSelectionViewModel = new PartSelectionViewModel(() =>
						Common.CustomNavigation.PopAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when popping page.")), FlagModel.Clone());
					_partSelectionViewModel.PartSelectedEvent += OnPartSelectedEvent;
					_partSelectionViewModel.IncompatibleSupplyMessageText = FlagModel.IncompatibleSupplyMessage;
				}

				return _partSelectionViewModel;
			}
		}

		/// <summary>
		/// These four flags cover every combination of DoDuplicateEnds and DoRotateEnds, so exactly
		/// one of them is true at any time.
		/// </summary>
		public bool IsDuplicateEndsNotRotated => FlagModel.DoDuplicateEnds && !FlagModel.DoRotateEnds;
		public bool IsDuplicateEndsRotated => FlagModel.DoDuplicateEnds && FlagModel.DoRotateEnds;
		public bool IsDifferentEndsNotRotated => !FlagModel.DoDuplicateEnds && !FlagModel.DoRotateEnds;
		public bool IsDifferentEndsRotated => !FlagModel.DoDuplicateEnds && FlagModel.DoRotateEnds;

		private double MinimumCableDiameter => 0;

		/// <summary>
		/// Capped at 8; otherwise it is the maximum label length left after two flag lengths,
		/// divided by pi to turn a wrap length into a diameter. With a max of 40 and a flag length
		/// of 3, (40 - 6) / π ≈ 10.8 is capped to 8; with a flag length of 15, (40 - 30) / π ≈
		/// 3.18.
		/// </summary>
		private double MaximumCableDiameter => Math.Min(8, (_labelLengthMax - 2 * FlagModel.FlagLengthInInches) / Math.PI);

	    public bool CanChangeOrientation
	    {
		    get
		    {
			    // Without a part number there is no part to check, so orientation stays locked.
			    if (FlagModel.YNumber == null)
			    {
				    return false;
			    }

				var partInfo = Common.GetPartsDb().GetLabelPartByYNumber(FlagModel.YNumber);
			    // An unknown part, a pre-printed part or a self-laminating wrap part all lock
			    // orientation; OnPartSelectedEvent forces portrait for the last two.
			    return partInfo != null && !partInfo.IsPrePrinted && !partInfo.IsSelfLamWrapPart();
		    }
	    }

	    public string LabelOrientationString => IsOrientationPortrait ? StringExtensions.Localize("LabelSetupPage_Portrait") : StringExtensions.Localize("LabelSetupPage_Landscape");

	    /// <summary>
	    /// Picks one of 24 embedded SVG names from 3 flag types × 4 end layouts × 2 orientations.
	    /// An unrecognised flag type falls into the pre-sized blank case, and the different-ends,
	    /// not-rotated layout is the final fall-through return in each case.
	    /// </summary>
	    public ImageSource PreviewSvgImage
		{
			get
			{
				var isPortrait = FlagModel.Orientation == LabelPartsDB.LabelOutputOrientation.Portrait;

				switch (FlagModel.FlagType)
				{
					case DefaultSettingsCableFlagModel.FlagTypes.Continuous:
						if (IsDuplicateEndsNotRotated)
						{
							return isPortrait ? (ImageSource)"SVG.UI.ic_flag_preview_continuous_AA_port.svg" : "SVG.UI.ic_flag_preview_continuous_AA_land.svg";
						}

						if (IsDuplicateEndsRotated)
						{
							return isPortrait ? (ImageSource)"SVG.UI.ic_flag_preview_continuous_AA_rot_port.svg" : "SVG.UI.ic_flag_preview_continuous_AA_rot_land.svg";
						}

						if (IsDifferentEndsRotated)
						{
							return isPortrait ? (ImageSource)"SVG.UI.ic_flag_preview_continuous_AB_rot_port.svg" : "SVG.UI.ic_flag_preview_continuous_AB_rot_land.svg";
						}
						return isPortrait ? (ImageSource)"SVG.UI.ic_flag_preview_continuous_AB_port.svg" : "SVG.UI.ic_flag_preview_continuous_AB_land.svg";


					case DefaultSettingsCableFlagModel.FlagTypes.PreSizedFlag:
						if (IsDuplicateEndsNotRotated)
						{
							return isPortrait ? "SVG.UI.ic_flag_preview_pre_sized_flag_AA_port.svg" : "SVG.UI.ic_flag_preview_pre_sized_flag_AA_land.svg";
						}

						if (IsDuplicateEndsRotated)
						{
							return isPortrait ? "SVG.UI.ic_flag_preview_pre_sized_flag_AA_rot_port.svg" : "SVG.UI.ic_flag_preview_pre_sized_flag_AA_rot_land.svg";
						}

						if (IsDifferentEndsRotated)
						{
							return isPortrait ? "SVG.UI.ic_flag_preview_pre_sized_flag_AB_rot_port.svg" : "SVG.UI.ic_flag_preview_pre_sized_flag_AB_rot_land.svg";
						}
						return isPortrait ? "SVG.UI.ic_flag_preview_pre_sized_flag_AB_port.svg" : "SVG.UI.ic_flag_preview_pre_sized_flag_AB_land.svg";

					case DefaultSettingsCableFlagModel.FlagTypes.PreSizedBlank:
					default:
						if (IsDuplicateEndsNotRotated)
						{
							return isPortrait ? "SVG.UI.ic_flag_preview_pre_sized_AA_port.svg" : "SVG.UI.ic_flag_preview_pre_sized_AA_land.svg";
						}

						if (IsDuplicateEndsRotated)
						{
							return isPortrait ? "SVG.UI.ic_flag_preview_pre_sized_AA_rot_port.svg" : "SVG.UI.ic_flag_preview_pre_sized_AA_rot_land.svg";
						}

						if (IsDifferentEndsRotated)
						{
							return isPortrait ? "SVG.UI.ic_flag_preview_pre_sized_AB_rot_port.svg" : "SVG.UI.ic_flag_preview_pre_sized_AB_rot_land.svg";
						}
						return isPortrait ? "SVG.UI.ic_flag_preview_pre_sized_AB_port.svg" : "SVG.UI.ic_flag_preview_pre_sized_AB_land.svg";
				}
			}
		}

		public GridLength BottomDrawerHeight
		{
			get
			{
				// Reads the top page of the navigation stack, which must not be empty for Last()
				// to succeed. A pre-sized flag or a page taller than it is wide gets an Auto
				// height; any other case gets a fixed 320.
				var currentPage = Common.CustomNavigation.NavigationStack.Last();
				return FlagModel.FlagType == DefaultSettingsCableFlagModel.FlagTypes.PreSizedFlag
						|| currentPage.Height > currentPage.Width
					? GridLength.Auto
					: 320;
			}
		}

		/// <summary>
		/// Set by OnSizeAllocated from the allocated height.
		/// </summary>
		public bool ShowGraphicalFlagTypeView { get; private set; }

		public bool IsOrientationPortrait
		{
			get => FlagModel.Orientation == LabelPartsDB.LabelOutputOrientation.Portrait;
			set
			{
				// Returns early when the requested orientation is already set, so no notifications
				// are raised.
				if(value && FlagModel.Orientation == LabelPartsDB.LabelOutputOrientation.Portrait ||
					!value && FlagModel.Orientation == LabelPartsDB.LabelOutputOrientation.Landscape)
				{
					return;
				}

				FlagModel.Orientation = value ? LabelPartsDB.LabelOutputOrientation.Portrait : LabelPartsDB.LabelOutputOrientation.Landscape;
				OnPropertyChanged(nameof(IsOrientationPortrait));


				// A change of orientation can lower MaxNumberOfRows, so NumberOfRows is clamped
				// before the derived text and preview are refreshed.
				if(FlagModel.NumberOfRows > FlagModel.MaxNumberOfRows)
				{
					FlagModel.NumberOfRows = FlagModel.MaxNumberOfRows;
				}
				OnPropertyChanged(nameof(LabelOrientationString));
				OnPropertyChanged(nameof(PreviewSvgImage));
			}
		}

		/// <summary>
		/// Throws on a null model. FlagModel is a clone, so the caller's model stays as it was
		/// until a listener takes FlagModel from BeginEditingTappedEvent.
		/// </summary>
		public FlagSetupView(DefaultSettingsCableFlagModel defaultSettingsModel, bool partIsLoaded)
        {
            if (defaultSettingsModel == null)
            {
                throw new ArgumentNullException(nameof(defaultSettingsModel));
            }

            InitializeComponent();
            BottomView.LayoutChanged += BottomView_LayoutChanged;

            FlagModel = (DefaultSettingsCableFlagModel)defaultSettingsModel.Clone();
            _partSelectionViewModel = new PartSelectionViewModel(() =>
					Common.CustomNavigation.PopAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when popping page.")), FlagModel.Clone());
			_partSelectionViewModel.PartSelectedEvent += OnPartSelectedEvent;
			_partSelectionViewModel.IncompatibleSupplyMessageText = FlagModel.IncompatibleSupplyMessage;

	        // Supply text priority: the installed supply if one is loaded, otherwise "recently
	        // used" when a saved setting exists for this application type and part number,
	        // otherwise the default.
	        if (partIsLoaded)
	        {
		        LabelSize = StringExtensions.Localize("PrinterSupply_UseInstalled");
	        }
	        else
	        {
		        LabelSize = AppSettings.HasSavedPartSetting(FlagModel.ApplicationType, FlagModel.YNumber) ? StringExtensions.Localize("PrinterSupply_RecentlyUsed") : StringExtensions.Localize("PrinterSupply_UseDefault");
	        }

	        // The binding context is set last, after FlagModel and LabelSize are ready.
	        BindingContext = this;
        }

		/// <summary>
		/// Switches the view model's own model clone through the three flag types, reloading the
		/// parts database each time, and shows a type's tile only if family filtering leaves at
		/// least one part. The view model's clone ends on PreSizedBlank, but FlagModel.FlagType is
		/// left as it was.
		/// </summary>
		public async Task Initialize()
		{
			var model = (DefaultSettingsCableFlagModel)_partSelectionViewModel.AppSettingsModel;
			model.FlagType = DefaultSettingsCableFlagModel.FlagTypes.Continuous;
			await _partSelectionViewModel.LoadPartsDatabase();
			FlagContinuous.IsVisible = DefaultSettingsCableFlagModel
				.ExtraFamilyFiltering(_partSelectionViewModel.FullPartInfos, DefaultSettingsCableFlagModel.FlagTypes.Continuous).Any();

			model.FlagType = DefaultSettingsCableFlagModel.FlagTypes.PreSizedFlag;
			await _partSelectionViewModel.LoadPartsDatabase();
			FlagPreSizedFlag.IsVisible = DefaultSettingsCableFlagModel
				.ExtraFamilyFiltering(_partSelectionViewModel.FullPartInfos, DefaultSettingsCableFlagModel.FlagTypes.PreSizedFlag).Any();

			model.FlagType = DefaultSettingsCableFlagModel.FlagTypes.PreSizedBlank;
			await _partSelectionViewModel.LoadPartsDatabase();
			FlagPreSizedBlank.IsVisible = DefaultSettingsCableFlagModel
				.ExtraFamilyFiltering(_partSelectionViewModel.FullPartInfos, DefaultSettingsCableFlagModel.FlagTypes.PreSizedBlank).Any();

			// Selects the tile whose Data, cast to FlagTypes, matches FlagModel's type; First
			// throws if no tile matches.
			await OnFlagLayoutTapped(FlagTypeLayout.Children.OfType<SetupPageItemControl>().First(c => (DefaultSettingsCableFlagModel.FlagTypes)c.Data == FlagModel.FlagType));
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			// Zero sizes from early layout passes are skipped. Only a height above 568 turns on
			// the graphical flag type view.
			if (width > 0 && height > 0)
			{
				ShowGraphicalFlagTypeView = height > 568;
				OnPropertyChanged(nameof(ShowGraphicalFlagTypeView));
			}
			base.OnSizeAllocated(width, height);
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			base.LayoutChildren(x, y, width, height);
			// Both a full layout pass and a layout change of the bottom drawer place the edit
			// button again.
			LayoutEditButton();
		}

		private void BottomView_LayoutChanged(object sender, EventArgs e)
		{
			LayoutEditButton();
		}

		/// <summary>
		/// Places the button after a 10 ms delay, so the drawer's final size is known first.
		/// </summary>
		private void LayoutEditButton()
		{
			// Give the UI time to know if the drawer is going to somehow change size. We need to know its height to correctly position the button. 
			Task.Delay(10).ContinueWith(t =>
			{
				MainThread.BeginInvokeOnMainThread(() => // Needed as ContinueWith() runs code on another thread
				{
					// Need to position controls manually due to MauiControls 8 bug - app layouts get confused by the 
					// CarouselView with a GraphicsView child. So can't use a grid
					var relativePos = BottomView.GetPositionRelativeToAncestor(this);
					// The right edge sits 20 units in from the view's right edge, and the button
					// is centred on the drawer's top edge. With a Width of 400, a 60×40 button and
					// the drawer at Y 500, the bounds are (320, 480, 60, 40).
					var editButtonBounds = new Rect(
						Width - EditButton.Width - 20,
						relativePos.Y - EditButton.Height / 2,
						EditButton.Width, EditButton.Height);
					// Flags None makes the bounds absolute units, not proportions.
					AbsoluteLayout.SetLayoutFlags(EditButton, AbsoluteLayoutFlags.None);
					AbsoluteLayout.SetLayoutBounds(EditButton, editButtonBounds);
				});
			});
		}

		private void OnBeginEditing()
		{
			// Passes the live FlagModel, not a copy, to the listener.
			BeginEditingTappedEvent?.Invoke(this, FlagModel);
		}

		public async Task OnChooseSupply()
		{
			// A new page is pushed on each tap, but it reuses the same PartSelectionViewModel and
			// its selection state.
			var partSelectionPage = new PartSelectionPage(PartSelectionViewModel);
				await Common.CustomNavigation.PushAsync(partSelectionPage);
		}

		/// <summary>
		/// Copies the part's DefaultYNumber only when it is non-blank and differs from the current
		/// one. Pre-printed and self-laminating wrap parts force portrait through
		/// IsOrientationPortrait, which also clamps rows and raises notifications.
		/// </summary>
		private void OnPartSelectedEvent(object sender, PartListItemModel e)
		{
			// Save default orientation whenever we load the default cable diameter/flag length
			if (!string.IsNullOrWhiteSpace(e.LabelPartInfo?.DefaultYNumber) && FlagModel.YNumber != e.LabelPartInfo.DefaultYNumber)
			{
				FlagModel.YNumber = e.LabelPartInfo.DefaultYNumber;
				if (e.LabelPartInfo.IsPrePrinted || e.LabelPartInfo.IsSelfLamWrapPart())
				{
					IsOrientationPortrait = true;
				}
			}

			// Supply text priority: installed, then recent; otherwise the two-line label is shown
			// and the text is built from the part's dimensions.
			if (e.IsLoaded)
			{
				LabelSize = StringExtensions.Localize("PrinterSupply_UseInstalled");
			}
			else if (e.IsRecent)
			{
				LabelSize = StringExtensions.Localize("PrinterSupply_RecentlyUsed");
			}
			else
			{
				SupplyTwoLines.IsVisible = true;
				UpdateLabelSizeStringBasedOnPart();
			}

			// A new part can allow a shorter maximum, so the flag length is clamped down to
			// MaximumFlagLength().
			if (FlagModel.FlagLengthInInches > MaximumFlagLength())
			{
				FlagModel.FlagLengthInInches = MaximumFlagLength();
			}

			// The part number may have changed, so the orientation lock is evaluated again.
			OnPropertyChanged(nameof(CanChangeOrientation));
		}

	    private void UpdateLabelSizeStringBasedOnPart()
	    {
		    // With no model or part number, the size text is cleared.
		    if (FlagModel?.YNumber == null)
		    {
			    LabelSize = string.Empty;
			    return;
		    }

		    var partDef = Common.GetPartsDb().GetLabelPartByYNumber(FlagModel.YNumber).Clone();
		    
		    // For continuous parts with a set LabelLength, that length overrides the part height,
		    // scaled by 10000, so 1.5 becomes 15000.
		    if (partDef.IsContinuous && FlagModel.LabelLength != 0)
		    {
			    partDef.Height = (int)(FlagModel.LabelLength * 10000);
		    }

		    // Continuous parts show width × "continuous" when fitting to content, else width ×
		    // printable length; other parts use their own dimension string.
		    if (partDef.IsContinuous)
		    {
			    if (FlagModel.FitToContent)
			    {
					LabelSize = $"{partDef.LabelPagePrintableWidth.InchesToUnitOfMeasurementString(3)} x {StringExtensions.Localize("PartFamily_Continuous")}";
			    }
			    else
			    {
					LabelSize = $"{partDef.LabelPagePrintableWidth.InchesToUnitOfMeasurementString(3)} x {partDef.LabelPagePrintableLength.InchesToUnitOfMeasurementString(3)}";
			    }
		    }
		    else
		    {
				LabelSize = partDef.ToPartDimensionsString();
		    }
	    }
    }
}
