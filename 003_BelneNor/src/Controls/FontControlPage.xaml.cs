/*
 * Runs a two-tab font settings page: one tab lists installed fonts and sets the default font and
 * size, the other lists font mappings and lets a substitute font be chosen for each. Each tab
 * switch records the tab in _currentTabType, swaps the bottom control, rebuilds the list through
 * InitListView, binds it to FontsViewModel and replaces OnTapCommand, which Handle_ItemTapped then
 * runs for a tapped row. Adding a font pushes a file picker whose callback copies the chosen file
 * into the app font directory, hydrates and caches it, and then refreshes the installed list on
 * the main thread. The tab-selection methods return early when their tab is already current, so a
 * rebuild happens only on a real change of tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Data;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.Pages;
using BelneNor.Pages.Settings;
using BelneNor.Services;
using BelneNor.Templates;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using PE.Fonts;
using FontFile = PE.Fonts.FontFile;
using CymeNia.Logging;
using Application = Microsoft.Maui.Controls.Application;
using Color = Microsoft.Maui.Graphics.Color;
using Grid = Microsoft.Maui.Controls.Grid;
using SyranexWebAPI.Models;
using Path = System.IO.Path;

namespace BelneNor.Controls;

public partial class FontControlPage : BaseContentPage
{
	public static readonly BindableProperty PageTitleProperty =
		BindableProperty.Create(nameof(PageTitle), typeof(string), typeof(FontControlPage), null, BindingMode.OneWay);

	public static readonly BindableProperty FabCommandProperty =
		BindableProperty.Create(nameof(FabCommand), typeof(Command), typeof(FontControlPage), null, BindingMode.OneWay);

	/// <summary>
	/// Replaced by every InitListView call, so a reference taken before a tab switch points at a
	/// list that is no longer shown.
	/// </summary>
	private CollectionView _collectionView;
	/// <summary>
	/// Starts as None, the enum default, so the first OnAppearing always builds the Installed tab.
	/// </summary>
	private TabType _currentTabType;
	private ICommand? _addFontCommand;

	private ICommand? _installedFontsCommand;
	private ICommand? _mappedFontsCommand;
	/// <summary>
	/// Created on first use; an exception from OnAddFont is logged here instead of being rethrown.
	/// </summary>
	public ICommand AddFontCommand => _addFontCommand ??= new AsyncCommand(OnAddFont, null, ex => ProxyLogger.Instance.Error(GetType(), ex,
		"Error when tapping to add a font.", "AddFontCommand"));
	public ICommand InstalledFontsCommand => _installedFontsCommand ??= new Command(OnInstalledFontsSelected);
	public ICommand MappedFontsCommand => _mappedFontsCommand ??= new Command(OnMappedFontsSelected);

	/// <summary>
	/// Null when the base view model is not a FontsViewModel; RefreshInstalledFonts checks for this
	/// before using it.
	/// </summary>
	public FontsViewModel ViewModel => base.ViewModel as FontsViewModel;

	/// <summary>
	/// Set anew by each tab build, so a tap runs the handler of whichever tab was built last.
	/// </summary>
	private Command<BaseSettingItemModel> OnTapCommand { get; set; }

	public string PageTitle
	{
		get => (string)GetValue(PageTitleProperty);
		set => SetValue(PageTitleProperty, value);
	}

	public ICommand FabCommand
	{
		get => (Command)GetValue(FabCommandProperty);
		set => SetValue(FabCommandProperty, value);
	}

	public ContentView BottomContainerLayout => BottomContainer;
	public CollectionView TabCollectionView => _collectionView;
	public ImageButton FabButton => AddFont;

	public FontControlPage(ViewModel viewModel) : base(viewModel)
	{
		InitializeComponent();

		// The page is its own binding context, so the markup binds to the tab colors, commands and
		// PageTitle declared here.
		BindingContext = this;
	}

	public void RefreshInstalledFonts()
	{
		if (ViewModel == null)
			return;

		ViewModel.UpdateInstalledFonts(true);

		// Only the Installed tab shows ItemsSource; the Mapped tab shows FontMappings and is left
		// alone.
		if (_currentTabType == TabType.Installed)
		{
			TabCollectionView.BindingContext = ViewModel;
			TabCollectionView.ItemsSource = ViewModel.ItemsSource;
		}
	}

	/// <summary>
	/// These colors are recomputed only when the tab-selection methods raise change notifications
	/// for them; each named resource key must be present in the application resources.
	/// </summary>
	public Color InstalledFontsTabTextColor => _currentTabType != TabType.Installed
		? (Color)Application.Current.Resources["DimButtonUnselectedColor"]
		: Colors.White;

	public Color MappedFontsTabTextColor => _currentTabType != TabType.Mapped
		? (Color)Application.Current.Resources["DimButtonUnselectedColor"]
		: Colors.White;

	public Color InstalledFontsTabHighlightColor => _currentTabType != TabType.Installed
		? (Color)Application.Current.Resources["AppBarColor"]
		: (Color)Application.Current.Resources["AccentColor"];

	public Color MappedFontsTabHighlightColor => _currentTabType != TabType.Mapped
		? (Color)Application.Current.Resources["AppBarColor"]
		: (Color)Application.Current.Resources["AccentColor"];

	public void OnMappedFontsSelected()
	{
		if (_currentTabType == TabType.Mapped)
			return;

		_currentTabType = TabType.Mapped;
		OnPropertyChanged(nameof(InstalledFontsTabTextColor));
		OnPropertyChanged(nameof(InstalledFontsTabHighlightColor));
		OnPropertyChanged(nameof(MappedFontsTabTextColor));
		OnPropertyChanged(nameof(MappedFontsTabHighlightColor));

		// Each toggle writes straight to AppSettings; nothing is saved later.
		var askSubstituteFontPicker = new SettingsSwitchView()
		{
			IsToggled = AppSettings.AlwaysAskForFontSubstitutes,
			Title = "AskForfontReplacementTitle".Localize(),
			LeftImageSource = ImageSource.FromFile("menu_btn_settings.png"),
			IsLeftImageVisible = true,
			IsRightImageVisible = false,
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.Fill,
			SwitchToggledCommand = new Command<ToggledEventArgs>(e =>
			{
				AppSettings.AlwaysAskForFontSubstitutes = e.Value;
			}),
			BackgroundColor = (Color)Application.Current.Resources["SettingsBottomTabColor"]
		};

		var substituteFontTemplate = new DataTemplate(typeof(SubstituteFontViewCell));
		substituteFontTemplate.SetBinding(SubstituteFontViewCell.FontNameAndStatusProperty, nameof(FontListItem.FontNameAndStatus));
		substituteFontTemplate.SetBinding(SubstituteFontViewCell.SubstituteTextProperty, nameof(FontListItem.SubstituteText));
		substituteFontTemplate.SetBinding(SubstituteFontViewCell.SubstitutedFontNameProperty, nameof(FontListItem.SubstitutedFontName));

		// Fonts can only be added from the Installed tab, so the button is hidden here.
		FabButton.IsVisible = false;

		BottomContainerLayout.Content = askSubstituteFontPicker;
		// InitListView creates a new list, so the template and source must be set after it or they
		// would land on the discarded list.
		InitListView();

		TabCollectionView.ItemTemplate = substituteFontTemplate;
		TabCollectionView.BindingContext = ViewModel;
		TabCollectionView.ItemsSource = ViewModel.FontMappings;

		// c1 is the tapped mapping row; a detail page lists the installed fonts so a substitute
		// can be picked for it.
		OnTapCommand = new Command<BaseSettingItemModel>(c1 =>
		{
			var detailPage = new SettingsDetailPage(ViewModel)
			{
				ItemsSource = ViewModel.ItemsSource,
				Title = "SelectFontsText".Localize()
			};

			detailPage.OnTapCommand = new Command<BaseSettingItemModel>(l =>
			{
				// Emulates single selection by clearing every selected item and then selecting the
				// tapped one by Index; First throws if no item has that Index.
				foreach (var item in detailPage.ItemsSource.Where(t => t.IsSelected))
				{
					item.IsSelected = false;
				}

				detailPage.ItemsSource.First(t => t.Index == l.Index).IsSelected = true;

				// Both rows are cast with as, so either argument is null when the row is not a
				// FontListItem.
				ViewModel.UpdateFontMappings(l as FontListItem, c1 as FontListItem);

				TabCollectionView.ItemsSource = ViewModel.FontMappings;
				OnPropertyChanged("ItemsSource");
			});

			// Navigation is not awaited; a failure is only logged.
			Common.CustomNavigation.PushAsync(detailPage).SafeFireAndForget(ex =>
			{
				ProxyLogger.Instance.Error(ex);
			});
		});

		ScrollToSelectedItem();
	}

	private async Task OnAddFont()
	{
		var fileLocationPage = new FileLocationPage(async t =>
		{
			// The spinner covers the copy and hydration; afterwards navigation returns to this
			// page whether or not the install succeeded.
			await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
			await OnFontFileSelected(t, () =>
			{
				ViewModel.UpdateInstalledFonts(true);
				TabCollectionView.BindingContext = ViewModel;
				TabCollectionView.ItemsSource = ViewModel.ItemsSource;
			});
			await Common.CustomNavigation.HideLoadingSpinner();
			
			//Return to Font Preferences
			await Common.CustomNavigation.PopToPageAsync(typeof(FontControlPage));
		}, FileTypeFamilies.Font)
			{
				// The picker opens in the same directory the font is later copied into.
				DefaultFilePath = AppSettings.ApplicationFontDirectoryPath
			};

		await Common.CustomNavigation.PushAsync(fileLocationPage);
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			Padding = 0;
		}

		// None and Installed both lead to the Installed tab; because the selection methods return
		// early on the current tab, reappearing on the same tab does not rebuild it.
		switch (_currentTabType)
		{
			case TabType.Installed:
			case TabType.None:
			default:
				OnInstalledFontsSelected();
				break;
			case TabType.Mapped:
				OnMappedFontsSelected();
				break;
		}
		// Fonts list can contain invisible spinner left to the installed fonts. This is both a temporary workaround and safeguard.
		Common.CustomNavigation.HideLoadingSpinner().SafeFireAndForget(ex => ProxyLogger.Instance.Error(ex));
	}
	private void OnInstalledFontsSelected()
	{
		if (_currentTabType == TabType.Installed)
			return;

		_currentTabType = TabType.Installed;
		// The spinner is shown at once and hidden at the end of the main-thread block after a 100
		// ms delay.
		Common.CustomNavigation.ShowLoadingSpinner("Loading").SafeFireAndForget(ex => ProxyLogger.Instance.Error(ex));

		// The continuation runs on a pool thread, so all UI work is moved to the main thread.
		Task.Delay(100).ContinueWith(a =>
		{
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				OnPropertyChanged(nameof(InstalledFontsTabTextColor));
				OnPropertyChanged(nameof(InstalledFontsTabHighlightColor));
				OnPropertyChanged(nameof(MappedFontsTabTextColor));
				OnPropertyChanged(nameof(MappedFontsTabHighlightColor));

				// The size is kept as an invariant-culture string, so "12.5" parses to 12.5
				// whatever the device locale; a non-numeric value throws here.
				var currentFontSize = double.Parse(AppSettings.SavedFontSize, CultureInfo.InvariantCulture);

				// The stepper ranges from the smallest to the largest listed size in steps of 1;
				// SelectedIndex is -1 when the saved size is not in the list.
				var fontSizePicker = new BaseStepperView(FontsViewModel.FontSizePickerList.Min(), FontsViewModel.FontSizePickerList.Max(), currentFontSize, 1)
				{
					PropertyIcon = "ic_format_size_black_24dp.png",
					IncrementIcon = "ic_keyboard_arrow_up_black_24dp.png",
					DecrementIcon = "ic_keyboard_arrow_down_black_24dp.png",
					ItemsSource = new ObservableCollection<double>(FontsViewModel.FontSizePickerList),
					PropertyTitle = "DefaultFontSizeText".Localize(),
					SelectedIndex = FontsViewModel.FontSizePickerList.IndexOf(currentFontSize),
					HeightRequest = 48,
					WidthRequest = Width
				};

				fontSizePicker.ValueChanged += (_, e) =>
				{
					AppSettings.SavedFontSize = e.NewValue.ToString(CultureInfo.InvariantCulture);
				};

				var fontTemplate = new DataTemplate(typeof(BaseSettingsCellTemplate));
				fontTemplate.SetBinding(BaseSettingsCellTemplate.LeftImageSourceProperty, nameof(BaseSettingItemModel.LeftImageSource));
				fontTemplate.SetBinding(BaseSettingsCellTemplate.TitleProperty, nameof(BaseSettingItemModel.DisplayTitle));
				fontTemplate.SetBinding(BaseSettingsCellTemplate.IsSelectedProperty, nameof(BaseSettingItemModel.IsSelected));


				BottomContainerLayout.Content = fontSizePicker;
				InitListView();

				TabCollectionView.ItemTemplate = fontTemplate;
				TabCollectionView.BindingContext = ViewModel;

				// Marks the current default font so its row shows the default text.
				var selectedFontItem = ViewModel.ItemsSource.FirstOrDefault(t => t.IsSelected);
				if (selectedFontItem != null)
				{
					selectedFontItem.ShowDefaultText = true;
				}

				TabCollectionView.ItemsSource = ViewModel.ItemsSource;
				FabButton.IsVisible = true;

				OnTapCommand = new Command<BaseSettingItemModel>(c1 =>
				{
					var selectedFontListItem = c1 as FontListItem;
					// When no cached file is found, the settings stay unchanged but the selection
					// below still moves to the tapped row.
					var fontFile = ViewModel.GetCachedFontFile(selectedFontListItem);
					if (fontFile != null)
					{
						fontFile.IsDefault = true;
						AppSettings.DefaultFontSetting = fontFile;
						// iOS stores the font family name, other platforms the full font name.
						AppSettings.SavedFontName = DeviceInfo.Platform == DevicePlatform.iOS ? fontFile.FontFamily : fontFile.FullFontName;

						AnalyticsHelper.TryLogAnalytics(() =>
						{
							var eventValue = $"Default: {AppSettings.SavedFontName} {AppSettings.SavedFontSize}";
							Common.Analytics?.LogEvent("Environment", "Default Font", eventValue);
						});
					}

					// This expects at most one selected item in ItemsSource. The default-text flag
					// moves from the old selection, if there is one, to the tapped item.
					var previousFontItem = ViewModel.ItemsSource.FirstOrDefault(t => t.IsSelected);
					if (previousFontItem != null)
					{
						previousFontItem.ShowDefaultText = false;
						previousFontItem.IsSelected = false;
					}
					ViewModel.ItemsSource.First(t => t.Index == c1.Index).IsSelected = true;

					// After the previous line the tapped row is the only selected item, so this
					// finds it.
					ViewModel.ItemsSource.First(t => t.IsSelected).ShowDefaultText = true;
					TabCollectionView.ItemsSource = ViewModel.ItemsSource;
				});

				ScrollToSelectedItem();
				await Common.CustomNavigation.HideLoadingSpinner();
			});
		});
	}

	private void Handle_ItemTapped(object sender, SelectionChangedEventArgs e)
	{
		if (sender is CollectionView cv && e.CurrentSelection.FirstOrDefault() != null)
		{
			// Clearing the selection lets the same row be tapped again; it raises SelectionChanged
			// once more with an empty selection, which the null check above ignores.
			cv.SelectedItem = null;
			OnTapCommand?.Execute(e.CurrentSelection.First());
		}
	}

	/// <summary>
	/// Each call builds a fresh list with its own handler and puts it in TabContainer; iOS also
	/// gets the app background color.
	/// </summary>
	public void InitListView()
	{
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			_collectionView = new CollectionView
			{
				SelectionMode = SelectionMode.Single,
				BackgroundColor = (Color)Application.Current.Resources["AppBackgroundColor"]
			};
		}
		else
		{
			_collectionView = new CollectionView
			{
				SelectionMode = SelectionMode.Single
			};
		}

		_collectionView.SelectionChanged += Handle_ItemTapped;
		TabContainer.Content = _collectionView;
	}

	private void ScrollToSelectedItem()
	{
		// Only scrolls when the list's binding context is a ViewModel with a selected item, and
		// does so without animation.
		BaseSettingItemModel selectedItem = (TabCollectionView?.BindingContext as ViewModel)?.ItemsSource.FirstOrDefault(t => t.IsSelected);
		if (selectedItem == null)
			return;

		TabCollectionView?.ScrollTo(selectedItem, null, ScrollToPosition.MakeVisible, false);
	}

	private async Task OnFontFileSelected(FileModel fileModel, Action? action)
	{
		// A cloud file modelled as CloudFileModel gets its own picker service, other cloud files
		// the registered cloud service, and local files the local service.
		IFileService fileService;
		if (fileModel.IsCloudFile)
		{
			if (fileModel is CloudFileModel model)
			{
				fileService = new CloudFilePickerService(model);
			}
			else
			{
				fileService = Common.GetInstance<ICloudFileService>();
			}
		}
		else
		{
			fileService = Common.GetInstance<ILocalFileService>();
		}

		// The file keeps its name under the font directory, e.g. "/x/Downloads/Foo.ttf" becomes
		// "<font directory>/Foo.ttf".
		var destinationPath = Path.Combine(AppSettings.ApplicationFontDirectoryPath, Path.GetFileName(fileModel.Path));

		var request = new PathRequest
		{
			Path = fileModel.Path
		};

		Stream? stream = null;
		try
		{
			// ConfigureAwait(false) lets the rest of this method run off the UI thread, which is
			// why the refresh action is posted to the main thread later.
			if (await fileService.FileExists(request).ConfigureAwait(false))
			{
				stream = await fileService.OpenFile(request);

				// Cloud files are always saved to the destination, overwriting any copy there.
				if (fileModel.IsCloudFile)
				{
					var localFileService = Common.GetInstance<ILocalFileService>();
					await localFileService.SaveFileAsync(destinationPath, stream);
					stream.Seek(0, SeekOrigin.Begin);
					stream.Close();
				}
				else if (!await fileService.FileExists(new PathRequest { Path = destinationPath }))
				{
					// Local files are copied only when no file exists yet at the destination;
					// await using disposes the new file after the copy.
					await using var localFile = File.Create(destinationPath);
					stream.CopyTo(localFile);
					stream.Seek(0, SeekOrigin.Begin);
					stream.Close();
				}

			}
			//If the file doesn't exist in storage, but it is a font saved in the resources, use that asset
			else if (fileService is ILocalFileService)
			{
				// The fallback takes the embedded resource named assembly name + "." + file name
				// and saves it at the original path, which then becomes the font path.
				destinationPath = fileModel.Path;
				var assembly = GetType().GetTypeInfo().Assembly;
				stream = assembly.GetManifestResourceStream(assembly.GetName().Name + "." + Path.GetFileName(destinationPath));

				await ((ILocalFileService)fileService).SaveFileAsync(destinationPath, stream);
				stream.Seek(0, SeekOrigin.Begin);
				stream.Close();
			}

			var fontFile = new FontFile
			{
				IsEmbedded = false,
				IsDefault = false,
				Path = destinationPath
			};

			// The font file is filled in from the file at Path and then added to the font cache
			// used for lookups.
			await Common.GetInstance<IFontServices>().HydrateFontFileFromPath(fontFile);

			FontMapper.AddFontToFontCache(fontFile);

			AnalyticsHelper.TryLogAnalytics(() =>
			{
				var eventValue = $"Installed Font: {fontFile.FontFamily}";
				Common.Analytics?.LogEvent("Editing", "Font Installed", eventValue);
			});


			// Runs only after a successful install, so a failure leaves the list as it was.
			if (action != null)
				MainThread.BeginInvokeOnMainThread(action);
		}
		catch (Exception ex)
		{
			// Any failure in copying, saving or hydrating is logged and not rethrown, so the
			// caller continues with hiding the spinner and navigating back.
			ProxyLogger.Instance.Error(GetType(), ex, $"Error Hydrating font file {fileModel.Path}");
		}
		finally
		{
			// Disposes the stream on every path, including when an exception came before it was
			// closed.
			stream?.Dispose();
		}
	}

	private enum TabType
	{
		None,
		Installed,
		Mapped
	}
}
