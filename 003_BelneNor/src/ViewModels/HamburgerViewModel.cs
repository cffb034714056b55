/*
 * Drives the app's slide-out settings menu by exposing localized labels, current setting values
 * and one command per menu entry. Each command dismisses the menu through Common.CustomNavigation
 * and then pushes a page. Several entries build a SettingsDetailPage on the spot, filled with
 * checkmark rows and a tap command. That command writes the choice into AppSettings, moves the
 * checkmark, logs analytics and raises a change notification so the menu's summary text updates.
 * Language, unit of measure, save behaviour and insert panel display are all stored in
 * AppSettings, so each binding reads them fresh, and RefreshItemsSource re-raises every localized
 * label after a language change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Pages;
using BelneNor.Pages.Settings;
using BelneNor.PlatformDependencies;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using PE.UDF.Extension_Methods;
using CymeNia.Common;
using CymeNia.Logging;

namespace BelneNor.ViewModels
{
	/// <summary>
	/// Each settings row the detail pages show is a BaseSettingItemModel, and its Index is what the
	/// tap handlers below use to decide which value to store.
	/// </summary>
	public class HamburgerViewModel : ViewModel
	{
		/// <summary>
		/// This string is itself the message: WeakReferenceMessenger.Default sends it each time a
		/// unit is tapped on the UOM page.
		/// </summary>
		public const string UnitOfMeasurementChanged = "UnitOfMeasurementChanged";
		private ObservableCollection<LanguageViewModel> _languages;
		/// <summary>
		/// Holds the language that was in AppSettings just before the last SelectedLanguage
		/// assignment; LanguageChangedCommand reads it to log the old culture code.
		/// </summary>
		private LanguageViewModel _previousLanguage;

		/// <summary>
		/// Each command getter builds a new AsyncCommand on every access; the third argument
		/// receives any exception thrown by the handler and logs it under this type.
		/// </summary>
		public ICommand PrinterStatusTappedCommand =>
			new AsyncCommand(OnPrinterStatus, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping printer status page."));

		public ICommand PrintersTappedCommand =>
			new AsyncCommand(OnShowPrinters, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping printers page."));

		public ICommand CustomSuppliesTappedCommand =>
			new AsyncCommand(OnCustomSuppliesTapped, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping custom supplies."));

		public ICommand EditorTappedCommand =>
			new AsyncCommand(OnEditorTapped, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping editor."));

		public ICommand SaveSettingsTappedCommand =>
			new AsyncCommand(OnSaveSettingsTapped, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping save settings"));

		public ICommand InsertPanelSettingsTappedCommand =>
			new AsyncCommand(OnInsertPanelSettingsTapped, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to set insert panel display setting."));

		public ICommand FontsTappedCommand =>
			new AsyncCommand(
				async () => await OnFontsTapped(),
				null,
				ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping fonts."));

		/// <summary>
		/// Its can-execute check passes only while SelectedLanguage is not null.
		/// </summary>
		public ICommand SetLanguageCommand => new Command(
			async () => await DoSetLanguageCommand(),
			() => SelectedLanguage is not null);

		public ICommand UOMTappedCommand =>
			new AsyncCommand(OnShowUOM, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to show UOM page."));

		public ICommand CloudStorageTappedCommand =>
			new AsyncCommand(OnShowCloud, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to show cloud storage."));

		public ICommand PresetsTappedCommand =>
			new AsyncCommand(OnPresetsTapped, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to show presets."));

		public string AppVersion => AppSettings.AppVersion;

		/// <summary>
		/// Hidden on phones and shown on any idiom that is neither phone nor tablet, such as
		/// desktop. Tablets show it only when IsELMLite is false.
		/// </summary>
		public bool IsInsertPanelVisible =>
			(DeviceInfo.Idiom != DeviceIdiom.Phone) &&
			(DeviceInfo.Idiom != DeviceIdiom.Tablet || !Common.IsELMLite);

		public ICommand OnHelpTappedCommand =>
			new AsyncCommand(HelpTapped, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on the help & feedback option."));

		public ICommand OnRateThisAppCommand =>
			new AsyncCommand(RateThisApp, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to rate the app."));

		public ICommand OnAboutTappedCommand =>
			new AsyncCommand(AboutTapped, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping 'about'."));

		public ICommand OnVoiceOptionsTappedCommand =>
			new AsyncCommand(VoiceOptionsTapped, null, ex =>
				ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping voice options."));

		public ObservableDictionary<string, string> LocalizedStrings { get; }

		public ObservableCollection<LanguageViewModel> Languages
		{
			get { return _languages; }
			private set { SetProperty(ref _languages, value); }
		}

		/// <summary>
		/// Backed by AppSettings rather than a field. The setter records the outgoing language in
		/// _previousLanguage, stores the new one, and asks for SetLanguageCommand's can-execute to
		/// be re-evaluated.
		/// </summary>
		public LanguageViewModel SelectedLanguage
		{
			get { return AppSettings.SelectedLanguage; }
			set
			{
				_previousLanguage = AppSettings.SelectedLanguage;
				AppSettings.SelectedLanguage = value;
				((Command)SetLanguageCommand).ChangeCanExecute();
				OnPropertyChanged();
			}
		}

		public string SaveSetting
		{
			// Turns the stored enum value back into its member name and localizes that name, so
			// the enum member names double as translation keys.
			get { return Enum.GetName(typeof(SaveSettingEnum), AppSettings.LabelSaveSetting).Localize(); }
		}

		public string InsertPanelDisplaySetting
		{
			get
			{
				return Enum.GetName(typeof(InsertPanelDisplaySettingEnum), AppSettings.InsertPanelDisplaySetting).Localize();
			}
		}

		public bool LoggedIntoCloud
		{
			get
			{
				try
				{
					// Logged in means at least one cloud provider token is stored. Any exception
					// while reading the tokens is logged and reported as not logged in.
					return CloudProviderTokenManager.CloudProviderTokens.Any();
				}
				catch (Exception ex)
				{
					ProxyLogger.Instance.Error(GetType(), ex, "Error while checking for cloud provider token.");
					return false;
				}
			}
		}

		public bool IsVoiceEnabled => Common.ShouldVoiceIconBeVisible;

		/// <summary>
		/// Passes straight through to AppSettings, and the setter raises no change notification.
		/// </summary>
		public bool CheckForLabelErrorsBeforePrinting
		{
			get
			{
				return AppSettings.CheckForErrorsPrePrinting;
			}
			set
			{
				AppSettings.CheckForErrorsPrePrinting = value;
			}
		}

		/// <summary>
		/// Each localized label is re-read on every get, which lets NotifyPropertyChanges refresh
		/// them after Translator switches language.
		/// </summary>
		public string TitleText => "SettingsPage_Title".Localize();

		public string LanguagesHeaderText => "SettingsPage_LanguagePreference".Localize();

		public string SettingsPage_CustomSupplies => "SettingsPage_CustomSupplies".Localize();

		public string FontName => "TextTabPropertyView_Font".Localize();

		public string SettingsPage_Printers => "SettingsPage_Printers".Localize();

		public string SettingsPage_Editor => "SettingsPage_Editor".Localize();

		public string SettingsPage_Fonts => "SettingsPage_Fonts".Localize();

		public string SettingsPage_Language => "SettingsPage_Language".Localize();

		public string SettingsPage_UOM => "SettingsPage_UOM".Localize();

		public string SettingsPage_Cloud => "SettingsPage_Cloud".Localize();

		public string SettingsPage_Presets => "PresetPageTitle".Localize();

		public string HelpAndFeedBack => "HelpAndFeedBack".Localize();

		public string RateThisAppString => "RateThisApp".Localize();

		public string About => "About".Localize();

		public string SyranexVoice => "SyranexVoice".Localize();

		public string CheckForLabelErrorsText => "CheckForErrorsPrePrinting".Localize();

		public string OutdatedOsTitle => "OutdatedOsDetected".Localize();

		public HamburgerViewModel()
		{
			// This runs the setter with the current value, so _previousLanguage starts equal to
			// the current language until the user picks another.
			SelectedLanguage = AppSettings.SelectedLanguage;
			// The order of this list fixes each language's Index on the language page built in
			// DoSetLanguageCommand.
			Languages = new ObservableCollection<LanguageViewModel>(new LanguageData());

			LocalizedStrings = new ObservableDictionary<string, string>();
			ItemsSource = new ObservableCollectionEx<BaseSettingItemModel>();
		}

		/// <summary>
		/// Only re-raises property notifications; no list is rebuilt here.
		/// </summary>
		public override void RefreshItemsSource()
		{
			NotifyPropertyChanges();
		}

		/// <summary>
		/// Public entry point that opens the fonts page and then switches it to its mapped fonts
		/// tab.
		/// </summary>
		public async Task ShowMappedFontsPage()
		{
			await OnFontsTapped(true);
		}

		private async Task OnEditorTapped()
		{
			CurrentTitle = "SettingsPage_Editor".Localize();

			EditorSettingsPage editorPage = new EditorSettingsPage(this);
			Common.CustomNavigation.DismissMenu();
			await Common.CustomNavigation.PushAsync(editorPage);
		}

		private async Task OnCustomSuppliesTapped()
		{
			CustomPartSettingsPage customPartSettingsPage = new CustomPartSettingsPage(new CustomPartViewModel
			{
				CurrentTitle = "SettingsPage_CustomSupplies".Localize()
			});

			Common.CustomNavigation.DismissMenu();
			await Common.CustomNavigation.PushAsync(customPartSettingsPage);
		}

		private async Task OnShowPrinters()
		{
			Common.CustomNavigation.DismissMenu();

			PrintersPage printersPage = new PrintersPage();
			await Common.CustomNavigation.PushAsync(printersPage);
		}

		private async Task OnPrinterStatus()
		{
			Common.CustomNavigation.DismissMenu();

			// Status details and printer information are both awaited before the page is built, so
			// the page receives an already populated model; snackbar messages are turned off for
			// this load.
			var model = new PrinterStatusViewModel(AppSettings.SelectedPrinterInformation);
			model.ShowSnackbarMessages = false;
			await model.UpdatePrinterStatusDetails();
			await model.LoadPrinterInformation(AppSettings.SelectedPrinterInformation);

			PrinterStatusPage printerStatus = new PrinterStatusPage(model, AppSettings.SelectedPrinterInformation);

			await Common.CustomNavigation.PushAsync(printerStatus);
		}

		private async Task OnShowUOM()
		{
			// When no unit has been stored yet, inches are chosen exactly when the current culture
			// does not support the metric system, so a metric culture starts on millimeters. The
			// choice stays undefined until the user taps, so it is derived again on each visit
			// until then.
			if (!AppSettings.IsUOMDefined)
			{
				AppSettings.IsUnitOfMeasureInInches = !Common.GetInstance<ICultureService>().IsCurrentCultureSupportMetricsSystem();
			}

			// The two IsSelected values are complements, so exactly one row starts checked; the
			// tap handler relies on this when it looks up the checked row with First.
			var settingsItems = new List<BaseSettingItemModel>
			{
				new BaseSettingItemModel
				{
					Title = "Inches",
					Index = 0,
					IsSelected = AppSettings.IsUnitOfMeasureInInches,
					LeftImageSource = "ic_check_black_24dp.png"
				},
				new BaseSettingItemModel
				{
					Title = "Millimeters",
					Index = 1,
					IsSelected = AppSettings.IsUnitOfMeasureInInches == false,
					LeftImageSource = "ic_check_black_24dp.png"
				}
			};

			SettingsDetailPage settingsDetailPage = new SettingsDetailPage(this)
			{
				ItemsSource = new ObservableCollectionEx<BaseSettingItemModel>()
			};
			settingsDetailPage.ItemsSource.AddRange(settingsItems);
			settingsDetailPage.CurrentTitle = "SettingsPage_UOM".Localize();
			settingsDetailPage.OnTapCommand = new Command<BaseSettingItemModel>(x =>
			{
				// Index 0 means inches and any other index means millimeters. Marking the unit as
				// defined stops the culture default from replacing the user's pick on later
				// visits. The old checkmark is cleared before the tapped row is checked, so
				// tapping the checked row clears and re-checks the same row.
				AppSettings.IsUnitOfMeasureInInches = x.Index == 0;
				AppSettings.IsUOMDefined = true;
				settingsDetailPage.ItemsSource.First(t => t.IsSelected).IsSelected = false;
				settingsDetailPage.ItemsSource.First(t => t.Index == x.Index).IsSelected = true;
				// The message is sent after AppSettings is updated, so receivers read the new
				// unit.
				WeakReferenceMessenger.Default.Send(UnitOfMeasurementChanged);

				// The logged text combines native culture, app language and unit; tapping
				// Millimeters gives "Units: mm".
				AnalyticsHelper.TryLogAnalytics(() =>
				{
					var language = Common.GetInstance<ICultureService>().GetNativeCulture();
					var unit = AppSettings.IsUnitOfMeasureInInches ? "Inches" : "mm";
					var text = $"Device region: {language}, App Language: {SelectedLanguage}, Units: {unit}";

					Common.Analytics?.LogEvent("Environment", "Measurement Units Changed", text);
				});
			});

			Common.CustomNavigation.DismissMenu();
			await Common.CustomNavigation.PushAsync(settingsDetailPage);
		}

		private async Task OnShowCloud()
		{
			Common.CustomNavigation.DismissMenu();

			CloudStorageLogoutPage page = new CloudStorageLogoutPage();
			await Common.CustomNavigation.PushAsync(page);
		}

		private async Task OnPresetsTapped()
		{
			Common.CustomNavigation.DismissMenu();

			var page = new PresetCategoryIconsPage(false);
			// When preset configuration finishes, the stack is popped down to HomePage.
			page.FinishedConfiguringEvent += async (s, e) =>
			{
				await Common.CustomNavigation.PopToPageAsync(typeof(HomePage));
			};

			await Common.CustomNavigation.PushAsync(page);
		}


		private async Task OnSaveSettingsTapped()
		{
			// Clears this view model's own ItemsSource; the detail page gets a new collection of
			// its own below.
			ItemsSource.Clear();
			var items = new List<BaseSettingItemModel>
			{
				new BaseSettingItemModel
				{
					Title = "SaveSetting_Always".Localize(),
					Index = 0,
					IsSelected = AppSettings.LabelSaveSetting == SaveSettingEnum.SaveSetting_Always,
					LeftImageSource = "ic_check_black_24dp.png"
				},
				new BaseSettingItemModel
				{
					Title = "SaveSetting_Ask".Localize(),
					Index = 1,
					IsSelected = AppSettings.LabelSaveSetting == SaveSettingEnum.SaveSetting_Ask,
					LeftImageSource = "ic_check_black_24dp.png"
				},
				new BaseSettingItemModel
				{
					Title = "SaveSetting_Never".Localize(),
					Index = 2,
					IsSelected = AppSettings.LabelSaveSetting == SaveSettingEnum.SaveSetting_Never,
					LeftImageSource = "ic_check_black_24dp.png"
				}
			};

			SettingsDetailPage settingsDetailPage = new SettingsDetailPage(this)
			{
				ItemsSource = new ObservableCollectionEx<BaseSettingItemModel>()
			};
			settingsDetailPage.ItemsSource.AddRange(items);

			settingsDetailPage.CurrentTitle = "EditorSettingsPage_SaveFilesTitle".Localize();

			settingsDetailPage.OnTapCommand = new Command<BaseSettingItemModel>(x =>
			{
				// The cast treats Index as the enum's numeric value, so Index 0, 1 and 2 must
				// equal the values of SaveSetting_Always, SaveSetting_Ask and SaveSetting_Never.
				AppSettings.LabelSaveSetting = (SaveSettingEnum)x.Index;
				// Every row in the local list is unchecked and then the tapped index is checked in
				// the page's list. Raising SaveSetting afterwards refreshes the summary shown in
				// the menu.
				foreach (var item in items)
				{
					item.IsSelected = false;
				}

				AnalyticsHelper.TryLogAnalytics(() =>
				{
					var text = $"SaveSetting_{AppSettings.LabelSaveSetting}";

					Common.Analytics?.LogEvent("Environment", "Save options", text);
				});

				settingsDetailPage.ItemsSource.First(t => t.Index == x.Index).IsSelected = true;
				OnPropertyChanged(nameof(SaveSetting));
			});

			Common.CustomNavigation.DismissMenu();
			await Common.CustomNavigation.PushAsync(settingsDetailPage);
		}

		private async Task OnInsertPanelSettingsTapped()
		{
			ItemsSource.Clear();
			var items = new List<BaseSettingItemModel>
			{
				new BaseSettingItemModel
				{
					Title = "InsertPanelDisplay_WhenTapped".Localize(),
					Index = 0,
					IsSelected = AppSettings.InsertPanelDisplaySetting == InsertPanelDisplaySettingEnum.InsertPanelDisplay_WhenTapped,
					LeftImageSource = "ic_check_black_24dp.png"
				},
				new BaseSettingItemModel
				{
					Title = "InsertPanelDisplay_Always".Localize(),
					Index = 1,
					IsSelected = AppSettings.InsertPanelDisplaySetting == InsertPanelDisplaySettingEnum.InsertPanelDisplay_Always,
					LeftImageSource = "ic_check_black_24dp.png"
				}
			};

			SettingsDetailPage settingsDetailPage = new SettingsDetailPage(this)
			{
				ItemsSource = new ObservableCollectionEx<BaseSettingItemModel>()
			};
			settingsDetailPage.ItemsSource.AddRange(items);

			settingsDetailPage.CurrentTitle = "InsertPanelDisplayTitle".Localize();

			settingsDetailPage.OnTapCommand = new Command<BaseSettingItemModel>(x =>
			{
				// The same cast rule holds here: Index 0 must equal
				// InsertPanelDisplay_WhenTapped's value and Index 1 InsertPanelDisplay_Always's
				// value.
				AppSettings.InsertPanelDisplaySetting = (InsertPanelDisplaySettingEnum)x.Index;
				foreach (var item in items)
				{
					item.IsSelected = false;
				}

				AnalyticsHelper.TryLogAnalytics(() =>
				{
					Common.Analytics?.LogEvent("Environment", "Insert Panel Display", AppSettings.InsertPanelDisplaySetting.ToString());
				});

				settingsDetailPage.ItemsSource.First(t => t.Index == x.Index).IsSelected = true;
				OnPropertyChanged(nameof(InsertPanelDisplaySetting));
			});

			Common.CustomNavigation.DismissMenu();
			await Common.CustomNavigation.PushAsync(settingsDetailPage);
		}

		private async Task OnFontsTapped(bool showMappedFontsTab = false)
		{
			FontsViewModel fontVM = new FontsViewModel();
			// The font whose title equals the stored default font family starts checked; if none
			// matches, no font starts selected.
			string titleToMatch = AppSettings.DefaultFontSetting.FontFamily;
			var matchedItem = fontVM.ItemsSource.FirstOrDefault(t => titleToMatch == t.Title);
			if (matchedItem != null)
			{
				matchedItem.IsSelected = true;
			}

			FontControlPage fontControlPage = new FontControlPage(fontVM) { PageTitle = SettingsPage_Fonts };

			Common.CustomNavigation.DismissMenu();
			// The mapped fonts tab is switched only after the push has completed.
			await Common.CustomNavigation.PushAsync(fontControlPage, null, false);

			if (showMappedFontsTab)
			{
				fontControlPage.OnMappedFontsSelected();
			}
		}

		private async Task DoSetLanguageCommand()
		{
			ItemsSource.Clear();
			// Each row's Index is its language's position in Languages, so the third language gets
			// Index 2. The checked row is the one whose name equals the selected language's name.
			var items = Languages.Select(t => new SettingsListItem
			{
				Title = t.Name,
				IsSelected = SelectedLanguage.Name == t.Name,
				SelectedItemText = string.Empty,
				Index = Languages.IndexOf(t),
				LeftImageSource = "ic_check_black_24dp.png"
			});

			SettingsDetailPage settingsDetail = new SettingsDetailPage(this)
			{
				ItemsSource = new ObservableCollectionEx<BaseSettingItemModel>()
			};
			settingsDetail.ItemsSource.AddRange(items);

			settingsDetail.CurrentTitle = "SettingsPage_Language".Localize();

			settingsDetail.OnTapCommand = new Command<BaseSettingItemModel>(l =>
			{
				// A tap is matched by the displayed name. Assigning SelectedLanguage records the
				// previous language, and the checkmark moves only if some row was checked.
				// LanguageChangedCommand then applies the change.
				SelectedLanguage = Languages.FirstOrDefault(t => t.Name == l.Title);
				if (settingsDetail.ItemsSource.FirstOrDefault(t => t.IsSelected) != null)
				{
					settingsDetail.ItemsSource.First(t => t.IsSelected).IsSelected = false;
				}

				settingsDetail.ItemsSource.First(t => t.Title == l.Title).IsSelected = true;
				LanguageChangedCommand();
			});

			Common.CustomNavigation.DismissMenu();
			await Common.CustomNavigation.PushAsync(settingsDetail);
		}

		private void LanguageChangedCommand()
		{
			// Switches the translator's culture first, so "Back" is localized in the new language.
			// The title is set on the first EditorPage on the stack when IsELMLite is true, and on
			// the first HomePage otherwise.
			Translator.SetLanguage(SelectedLanguage.CultureCode);

			if (Common.IsELMLite)
			{
				NavigationPage.SetBackButtonTitle(Common.CustomNavigation.NavigationStack.OfType<EditorPage>().First(), "Back".Localize());
			}
			else
			{
				NavigationPage.SetBackButtonTitle(Common.CustomNavigation.NavigationStack.OfType<HomePage>().First(), "Back".Localize());
			}

			AnalyticsHelper.TryLogAnalytics(() =>
			{
				Common.Analytics?.LogEvent("Environment", "App Language", SelectedLanguage.ToString());

				// Pairs the culture code saved by the SelectedLanguage setter with the new one.
				var text = $"Language Changed: {_previousLanguage.CultureCode} to {SelectedLanguage.CultureCode}";

				Common.Analytics?.LogEvent("Environment", "Language Changed", text);
			});
		}

		private async Task HelpTapped()
		{
			// Technical support is always Index 0. The video tutorials row, Index 1, is added only
			// when IsELMLite is false, so the Index 1 branch below can only run in that case.
			var helpItems = new List<SettingsListItem> {
				new SettingsListItem
				{
					Title = "TechnicalSupport".Localize(),
					Index = 0,
					LeftImageSource = "ic_email_black_24dp.png",
					IsSelected = true,
					DetailActionImageSource = "ic_open_in_browser_black_24dp.png"
				}
			};

			if (!Common.IsELMLite)
			{
				helpItems.Add(new SettingsListItem
				{
					Title = "VideoTutorials".Localize(),
					Index = 1,
					LeftImageSource = "play_arrow_black_24dp.png",
					IsSelected = true,
				});
			}

			SettingsDetailPage settingsDetail = new SettingsDetailPage(this)
			{
				ItemsSource = new ObservableCollectionEx<BaseSettingItemModel>(),
				Title = "HelpAndFeedBack".Localize(),
				OnTapCommand = new Command<BaseSettingItemModel>(parameter =>
				{
					if (parameter.Index == 0)
					{
						SupportViaEmailPage supportEmailPage = new SupportViaEmailPage();
						// The tap handler is synchronous, so navigation and the browser launch are
						// fire-and-forget, and their failures go to the logger.
						Common.CustomNavigation.PushAsync(supportEmailPage).SafeFireAndForget(ex =>
							ProxyLogger.Instance.Error(GetType(), ex, "Error when navigating to the support via email page."));
					}
					else if (parameter.Index == 1)
					{
						Launcher.OpenAsync(new Uri(CloudAppConstants.TutorialVideosUrl)).SafeFireAndForget(
							ex => ProxyLogger.Instance.Error(GetType(), ex, "Error launching video tutorials in browser."));

						AnalyticsHelper.TryLogAnalytics(() =>
						{
							Common.Analytics?.LogEvent("Environment", "Video Tutorials accessed");
						});
					}
				})
			};

			settingsDetail.ItemsSource.AddRange(helpItems);
			Common.CustomNavigation.DismissMenu();

			await Common.CustomNavigation.PushAsync(settingsDetail);
		}

		private async Task RateThisApp()
		{
			Common.CustomNavigation.DismissMenu();
			await AppReviewAndFeedbackHelper.PromptUserForReview(false);
		}

		private async Task AboutTapped()
		{
			CurrentTitle = "About".Localize();

			// Replaces this view model's ItemsSource with three rows at Index 0 to 2, all marked
			// IsSelected. The pushed AboutPage is given a separate, newly created AboutViewModel.
			ItemsSource = new ObservableCollectionEx<BaseSettingItemModel>
			{
				new SettingsListItem
				{
					LeftImageSource = "ic_license.png",
					Title = "LicenseTitle".Localize(),
					DetailActionImageSource = "ic_navigate_next_black_24dp.png",
					IsSelected = true,
					Index = 0
				},
				new SettingsListItem
				{
					LeftImageSource = "ic_privacy.png",
					Title = "Privacy".Localize(),
					DetailActionImageSource = "ic_navigate_next_black_24dp.png",
					IsSelected = true,
					Index = 1
				},
				new SettingsListItem
				{
					LeftImageSource = "ic_register.png",
					Title = "Register".Localize(),
					DetailActionImageSource = "ic_open_in_browser_black_24dp.png",
					IsSelected = true,
					Index = 2
				}
			};

			Common.CustomNavigation.DismissMenu();

			AboutViewModel aboutViewModel = new AboutViewModel();
			AboutPage aboutPage = new AboutPage(aboutViewModel);

			await Common.CustomNavigation.PushAsync(aboutPage);
		}

		private async Task VoiceOptionsTapped()
		{
			CurrentTitle = "SyranexVoice".Localize();

			Common.CustomNavigation.DismissMenu();

			VoiceOptionsPage page = new VoiceOptionsPage();
			await Common.CustomNavigation.PushAsync(page);
		}

		/// <summary>
		/// Re-raises notifications for each label that depends on the current language, plus
		/// ItemsSource, CurrentTitle, cloud login and voice visibility, so that bindings read them
		/// again.
		/// </summary>
		protected void NotifyPropertyChanges()
		{
			OnPropertyChanged(nameof(ItemsSource));
			OnPropertyChanged(nameof(TitleText));
			OnPropertyChanged(nameof(LanguagesHeaderText));
			OnPropertyChanged(nameof(SettingsPage_CustomSupplies));
			OnPropertyChanged(nameof(FontName));
			OnPropertyChanged(nameof(CurrentTitle));
			OnPropertyChanged(nameof(SettingsPage_Printers));
			OnPropertyChanged(nameof(SettingsPage_Editor));
			OnPropertyChanged(nameof(SettingsPage_Fonts));
			OnPropertyChanged(nameof(SettingsPage_Language));
			OnPropertyChanged(nameof(SettingsPage_UOM));
			OnPropertyChanged(nameof(SettingsPage_Cloud));
			OnPropertyChanged(nameof(SettingsPage_Presets));
			OnPropertyChanged(nameof(HelpAndFeedBack));
			OnPropertyChanged(nameof(RateThisAppString));
			OnPropertyChanged(nameof(About));
			OnPropertyChanged(nameof(CheckForLabelErrorsText));
			OnPropertyChanged(nameof(LoggedIntoCloud));
			OnPropertyChanged(nameof(IsVoiceEnabled));
		}
	}
}
