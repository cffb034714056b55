/*
 * Handles rename and share for the selected recent file, the home page's lifecycle hooks, and
 * gallery layout. Rename loads the selected file into the shared LabelDesignFile instance and
 * hands a SaveFileHelper a local callback that writes that instance to disk. OnAppearing pairs its
 * messenger registrations with OnDisappearing. On the first appearance only, it also hooks
 * printer-list events and, on Android, starts Nordic reader discovery, whose found URI is later
 * used to disconnect on sleep and reconnect on resume. BLE printer list changes can open printer
 * setup, and a lock-guarded flag keeps a second setup from starting while one is running.
 */
using AsyncAwaitBestPractices;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.Helpers;
using BelneNor.Helpers.FirstTimeSetup;
using BelneNor.Messages;
using BelneNor.ExtensionMethods;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using NurApiDotNet;
using PE.Common.Framework;
using PE.PrinterServices;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.Services;
using BelneNor.Controls;
using Application = Microsoft.Maui.Controls.Application;
using ZXing.Net.Maui;
using Layout = Microsoft.Maui.Controls.Layout;
using CymeNia.Logging;
using System.Collections.Concurrent;
using SharedCommonUtilities;
using CommunityToolkit.Maui.Views;
using SoltaLin.NurApi;
using CymeNia.Common;
using SkiaSharp;
using SimpleInjector;
using Mindscape.Raygun4Net;
using Device = Microsoft.Maui.Controls.Device;
using Thickness = Microsoft.Maui.Thickness;
using View = Microsoft.Maui.Controls.View;

namespace BelneNor.Pages;

public partial class HomePage : BaseContentPage
{
	#region Methods
	private async Task OnRename()
	{
		FileOptionsMenu.IsVisible = false;
		var fileService = Common.GetInstance<ILocalFileService>();
		// If the file cannot be opened the method returns here, before any name is set or rename
		// is attempted.
		using (var readStream = await fileService.OpenFile(new PathRequest { Path = _selectedThumbnail.FilePath }))
		{
			if (readStream != null)
			{
				LabelDesignFile.Instance.Open(readStream, false);
			}
			else
			{
				FileOptionsMenu.IsVisible = false;
				return;
			}
		}

		// The stored name depends on location. A file directly in the user files folder, such as
		// ".../UserFiles/a.lbl", keeps only "a.lbl". Elsewhere, iOS gets a path relative to the
		// user files folder and other platforms get the full path.
		if (Path.GetDirectoryName(_selectedThumbnail.FilePath) == AppSettings.ApplicationUserFilesDirectoryPath)
		{
			LabelDesignFile.Instance.FileName = Path.GetFileName(_selectedThumbnail.FilePath);
		}
		else if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			LabelDesignFile.Instance.FileName = fileService.GetRelativePathFromUserFilesDirectory(_selectedThumbnail.FilePath);
		}
		else
		{
			LabelDesignFile.Instance.FileName = _selectedThumbnail.FilePath;
		}
		// The helper is built with the local function below as its save callback. C# allows a
		// local function to be referenced before its declaration.
		SaveFileHelper saveFileHelper = new SaveFileHelper(SaveFile);

		// Saves the current LabelDesignFile contents to filePath by way of a memory stream. On
		// success it returns true and adopts filePath as the file name; on any failure it returns
		// false after logging and possibly a popup.
		async Task<bool> SaveFile(string filePath)
		{
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					LabelDesignFile.Instance.Save(memoryStream, LabelDesignFile.Instance.ApplicationType);

					// Save leaves the stream positioned at its end, so it is rewound so the write
					// starts from the first byte.
					memoryStream.Position = 0;
					await Common.GetInstance<ILocalFileService>().SaveFileAsync(filePath, memoryStream);
					LabelDesignFile.Instance.FileName = filePath;
					return true;
				}
			}
			catch (UnauthorizedAccessException ex)
			{
				ProxyLogger.Instance.Error(GetType(), ex, "An exception occurred while attempting to to save the label.");
				// The permissions popup is shown at most once while this flag stays set; later
				// permission failures only log and return false.
				if (_insufficientPermissionsMessageShown)
				{
					return false;
				}
				ProxyLogger.Instance.Error(GetType(), ex, "Save error occurred due to insufficient permissions.");
				await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "EditorPage_FileSaveError_InsufficientPermissions".Localize());
				_insufficientPermissionsMessageShown = true;
				return false;
			}
			catch (Exception ex)
			{
				try
				{
					ProxyLogger.Instance.Error(GetType(), ex, "An exception occurred while attempting to to save the label.");
					// FileName still holds the name from before this save, because the assignment
					// after a successful write was never reached.
					if (LabelDesignFile.Instance.FileName.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
					{
						ProxyLogger.Instance.Error(GetType(), ex, "Save error occurred due to invalid characters.");
						await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "EditorPage_FileSaveError_InvalidChars".Localize());
					}
					else
					{
						ProxyLogger.Instance.Error(GetType(), ex, "Save error occurred due to an unknown error.");
						await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "EditorPage_FileSavedError_UnknownError".Localize());
						AnalyticsHelper.TryLogAnalytics(() =>
						{
							Common.Analytics?.LogEvent("Error", "Error saving file");
						});
					}
				}
				catch
				{
					//All else has failed - suppress this.
				}
				// Reached even when logging or the popup itself throws, so the helper always gets
				// false for a failed save.
				return false;
			}
		}

		OnHideMenu();
		// The list is reloaded and analytics logged only when the helper reports that the rename
		// succeeded.
		if (await saveFileHelper.RenameFile(LabelDesignFile.Instance.FileName))
		{
			LoadRecentFiles();
			AnalyticsHelper.TryLogAnalytics(() =>
			{
				Common.Analytics?.LogEvent("Files", "File Renamed", "Renamed_Home");
			});
		}
	}

	private async Task OnShare(Label labelView)
	{
		// Recent files are reloaded only when sharing reports false; the options menu is hidden in
		// both cases.
		if (await Common.ShareFile(_selectedThumbnail.FilePath, labelView))
		{
			//No need to refresh here as it will not change any indications of appearance.
		}
		else
		{
			LoadRecentFiles();
		}

		OnHideMenu();
	}
	#endregion

	#region Base Class Overrides

	public override async Task OnAppSleep()
	{
		// _nordicUri is set only after a matching Nordic device was found and connected, so this
		// is skipped on devices without one.
		if (_nordicUri != null)
		{
			NordicBarcodeHelper.Nur.Disconnect();
		}

		await base.OnAppSleep();
	}

	public override async Task OnAppResume()
	{
		if (_nordicUri != null)
		{
			// Reconnects to the same URI that was used before the app went to sleep.
			NordicBarcodeHelper.Nur.Connect(_nordicUri);
		}

		await base.OnAppResume();
	}
	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		// These unregistrations mirror the registrations in OnAppearing, so each appearance starts
		// with no existing handlers for these message types.
		WeakReferenceMessenger.Default.Unregister<ITranscriptionService>(this);
		WeakReferenceMessenger.Default.Unregister<FirstTimeVoiceNextMessage>(this);
		WeakReferenceMessenger.Default.Unregister<FirstTimeVoiceSkipMessage>(this);
	}
	protected override async void OnAppearing()
	{
		base.OnAppearing();
		// Messages of type ITranscriptionService are passed to CloseVoicePrompt; the two
		// first-time voice messages drive the coaching steps.
		WeakReferenceMessenger.Default.Register<ITranscriptionService>(this, (_, message) => CloseVoicePrompt(message));
		WeakReferenceMessenger.Default.Register<FirstTimeVoiceNextMessage>(this, (_, _) => FirstTimeVoiceNext());
		WeakReferenceMessenger.Default.Register<FirstTimeVoiceSkipMessage>(this, (_, _) => CloseFirstTimeVoice());

		Common.CustomNavigation.DismissMenu();

		// Everything after this waits for first-time setup and runs only once setup has finished
		// and is not in progress.
		await FirstTimeSetupHelper.Instance.RunFirstTimeSetupIfNotComplete();

		if (FirstTimeSetupHelper.Instance.IsFirstTimeSetupComplete && !FirstTimeSetupHelper.Instance.IsRunningFirstTimeSetup)
		{
			await AppCommon.SendToEloqua();


			// Guards the event subscriptions below so they are added once for the page instance,
			// not again on every appearance.
			if (!_hasHomePageAppeared)
			{
				_hasHomePageAppeared = true;

				BlePrinterDiscoveryHelper.PrintersListChangedEvent += (sender, e) =>
				{
					OnBlePrinterListChanged(e).SafeFireAndForget(_ex =>
					{
						ProxyLogger.Instance.Error(GetType(), _ex, "Error when handling printer list changed event.");
					});
				};
				// A forgotten printer re-runs the check with the currently discovered printer
				// list.
				PrinterConnectionHelper.PrinterForgottenEvent += (s, e) =>
				{
					OnBlePrinterListChanged(BlePrinterDiscoveryHelper.Printers).SafeFireAndForget(_ex =>
					{
						ProxyLogger.Instance.Error(GetType(), _ex, "Error when handling printer forgotten list change.");
					});
				};
				// Not awaited. After 100 ms it runs the check with paired printers as well, so the
				// early exit in OnBlePrinterListChanged is not taken when paired printers exist
				// but no BLE printer has been discovered yet.
				Task.Delay(100).ContinueWith(async _ =>
					await OnBlePrinterListChanged(
						BlePrinterDiscoveryHelper.Printers, Common.CheckForPairedPrinters().ToList()));

				if (DeviceInfo.Platform == DevicePlatform.Android)
				{
					// The reader and its connection handler are created only once; later
					// appearances see a non-null Nur and skip this.
					if (NordicBarcodeHelper.Nur == null)
					{
						NordicBarcodeHelper.Nur = new NurApi();
						NordicBarcodeHelper.Nur.ConnectionStatusEvent += (sender, status) =>
						{
							if (status == NurTransportStatus.Connected)
							{
								Common.CustomNavigation.ShowSnackbarMessage("Nordic Barcode Reader Connected");
							}
						};
						try
						{
							NurDeviceDiscovery.Start(OnNordicDeviceDiscovered);
							// After 30 seconds, discovery is stopped unless a reader has connected
							// by then.
							Task.Delay(30000).ContinueWith(async task =>
							{
								if (!NordicBarcodeHelper.IsConnected)
								{
									NurDeviceDiscovery.Stop(OnNordicDeviceDiscovered);
								}
							});


						}
						catch (Exception ex)
						{
							ProxyLogger.Instance.Error(GetType(), ex, ex.Message);
						}
					}
				}
			}

			// One-shot flag: the background connect runs on this appearance and is then cleared.
			if (_connectToPrinterOnAppearing)
			{
				PrinterConnectionHelper.ConnectToPrinterBackground(null);
				_connectToPrinterOnAppearing = false;
			}

			// A null scrim means the bubble is not already on screen, which prevents adding it
			// twice.
			if (FirstTimeCoachingManager.ShowFirstTimeVoiceBubble && _firstTimeBubbleScrim == null && IsVoiceVisible)
			{
				ShowFirstTimeVoiceBubble();
			}

			LoadRecentFiles();
			ThumbnailsListView.ScrollTo(Thumbnails.FirstOrDefault(), position: ScrollToPosition.Start, animated: false);

			// Not awaited. After the configured delay it checks review eligibility and shows the
			// prompt on the main thread.
			Task.Delay(_numberOfMillisecondsToDelayBeforePromptingUserToReviewApp).ContinueWith(async task =>
			{
				if (await AppReviewAndFeedbackHelper.CheckIfUserShouldBePromptedForReview())
				{
					await MainThread.InvokeOnMainThreadAsync(async () =>
					{
						await AppReviewAndFeedbackHelper.PromptUserForReview(true);

					});
				}
			});


		}
	}

	/// <summary>
	/// Runs on the main thread. The first discovered device whose "name" query parameter contains
	/// "Integrated" ends discovery, is connected, and its URI is kept for sleep and resume.
	/// </summary>
	private void OnNordicDeviceDiscovered(object sender, NurDeviceDiscoveryEventArgs args)
	{
		MainThread.BeginInvokeOnMainThread(() =>
		{
			var uri = args.Uri;
			var name = uri.GetQueryParam("name");
			if (name.Contains("Integrated"))
			{
				NurDeviceDiscovery.Stop(OnNordicDeviceDiscovered);
				NordicBarcodeHelper.Nur.Connect(uri);
				_nordicUri = uri;
			}
		});
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);
		var device = Common.GetInstance<IDevice>();
		DeviceIsLandscape = !device.IsPortraitOrientation;
		var orientationIsPortrait = device.IsPortraitOrientation;
		// Only a real portrait/landscape switch with a positive size counts. The stored
		// orientation is updated so the bubble is not rebuilt on repeated allocations.
		if (_previousOrientationWasPortrait != orientationIsPortrait && height > 0 && width > 0)
		{

			_previousOrientationWasPortrait = device.IsPortraitOrientation;

			
			if (MainLayout.Children.OfType<FirstTimeVoiceBubbleView>().Any())
			{
				if (FirstTimeCoachingManager.ShowFirstTimeVoiceBubble)
				{
					// Cleared so HideFirstTimeVoiceArea removes the bubble without turning off
					// ShowFirstTimeVoiceBubble; the bubble is then re-added for the new layout.
					_shouldHideVoiceBubble = false;
					if (DeviceInfo.Idiom == DeviceIdiom.Tablet && DeviceInfo.Platform == DevicePlatform.iOS)
					{
						//The iPad real estate isn't updating properly for the given point in time, therefore I'm inserting a delay to let it catch-up.
						Task.Delay(100).ContinueWith((t, o) =>
						{
							return DeviceHelper.RunOnMainThreadAsync(() =>
							{
								HideFirstTimeVoiceArea();
								ShowFirstTimeVoiceBubble();
							});
						}, TaskContinuationOptions.OnlyOnRanToCompletion);

					}
					else
					{
						HideFirstTimeVoiceArea();
						ShowFirstTimeVoiceBubble();
					}
				}
			}

		}

		//It appears that these are all that we need to check to determine if app orientation change occurred, however if any
		//other conditions arise, we may need to add them to a condition for this if block.
		if (_width != width || _height != height)
		{
			// Any size change returns the recent files list to its first item.
			ThumbnailsListView.ScrollTo(Thumbnails.FirstOrDefault(), position: ScrollToPosition.Start, animated: false);
		}
		_width = width;
		_height = height;
		UpdateLabelGalleryGridRowHeight();
	}

	/// <summary>
	/// Sets the gallery row height to rows × item height, where item width and height include the
	/// first child's margins.
	/// </summary>
	private void UpdateLabelGalleryGridRowHeight()
	{
		if (!LabelGallery.Children.Any())
		{
			return; // This is here for UI Tests. Throws an exception when LabelGallery is empty, which for some reason only happens in UI tests.
		}

		var galleryItemWidth = LabelGallery.Children.First().Width;
		var galleryItemHeight = _galleryItemHeight;
		if (galleryItemWidth <= 0 || galleryItemHeight <= 0)
		{
			return;
		}

		galleryItemWidth += (LabelGallery.Children.First() as Microsoft.Maui.Controls.View).Margin.Left +
							(LabelGallery.Children.First() as Microsoft.Maui.Controls.View).Margin.Right;
		galleryItemHeight += (LabelGallery.Children.First() as Microsoft.Maui.Controls.View).Margin.Top +
							 (LabelGallery.Children.First() as Microsoft.Maui.Controls.View).Margin.Bottom;

		if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
		{
			// Example: a gallery 800 wide with items 190 wide plus 10 of margin gives 4 columns,
			// and 10 children then need Ceiling(10/4) = 3 rows.
			var uniformColumnsPerRow = (int)Math.Floor(LabelGallery.Width / galleryItemWidth);
			var rows = (int)Math.Ceiling((double)LabelGallery.Children.Count / uniformColumnsPerRow);
			LabelGalleryGridRow.Height = new GridLength(rows * galleryItemHeight);
		}
		else
		{
			var specialGridWidth = LabelGallery.Width;
			if (DeviceInfo.Platform == DevicePlatform.iOS)
			{
				//For IOS, look up appPresetWidth override value if it exists, if it doesn't there was a Width change called which was not in setup.
				if (_appPresetWidthMeasuresForiOS.ContainsKey(_width))
				{
					// On iOS the first gallery width seen for each page width is cached and reused
					// for later layouts at that page width.
					specialGridWidth = _appPresetWidthMeasuresForiOS[_width];

				}
				else
				{
					_appPresetWidthMeasuresForiOS.Add(_width, LabelGallery.Width);
					specialGridWidth = LabelGallery.Width;
				}
			}
			//For generic phone
			var columnsPerRow = (int)Math.Floor(specialGridWidth / galleryItemWidth);

			// Phones cap the counted items at 4 for two columns and 9 otherwise. With 2 columns
			// and 7 children this gives Ceiling(4/2) = 2 rows; with 3 columns and 12 children it
			// gives 9/3 = 3 rows.
			var rows = (int)Math.Ceiling(Math.Min(LabelGallery.Children.Count, (columnsPerRow == 2) ? 4 : 9) / (double)columnsPerRow);
			LabelGalleryGridRow.Height = new GridLength(rows * galleryItemHeight);
		}
	}

	/// <summary>
	/// Clears the selection right away so no row stays selected. The follow-up call with null
	/// changes nothing.
	/// </summary>
	private void ThumbnailsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
		((ListView)sender).SelectedItem = null;
	}
	#endregion

	#region Private Methods

	private async Task OnBlePrinterListChanged(IEnumerable<BleGenericPrinterInformation> e,
		List<PrinterInformation> pairedPrinters = null)
	{
		// Returns only when there are neither discovered BLE printers nor paired printers.
		if (e == null || !e.Any())
		{
			if (pairedPrinters == null || pairedPrinters.Count.Equals(0))
			{
				return;
			}
		}

		// The lock covers only the test-and-set of the flag, since the awaited setup below cannot
		// run inside a lock.
		lock (_checkStateDueToBlePrinterDiscoveryChangeLock)
		{
			if (_isUpdatingStateDueToBlePrinterDiscoveryChange)
			{
				return;
			}

			_isUpdatingStateDueToBlePrinterDiscoveryChange = true;
		}
		try
		{
			// Skips setup when any printer is already saved or BLE discovery is being ignored.
			if (AppSettings.PrinterInformationList.Count > 0 || Common.IgnoreBLEDiscovery)
			{
				return;
			}

			// Skips until first-time printer setup is complete, and when a printer setup page is
			// already on the navigation stack.
			if (!AppSettings.IsFirstTimePrinterSetupComplete ||
				Common.CustomNavigation.NavigationStack.Any(p =>
					p is PrinterSetupPage || p is PrinterSetupProtocolSelectionPage))
			{
				return;
			}


			// Awaits the whole setup flow, so the flag stays set and blocks other list-change
			// events until setup ends; the finally block then clears it.
			await MainThread.InvokeOnMainThreadAsync(async () => { await StartBlePrinterSetup(Common.CustomNavigation.NavigationStack.Last()); });
		}
		finally
		{
			_isUpdatingStateDueToBlePrinterDiscoveryChange = false;
		}
	}

	/// <summary>
	/// Opens printer setup from the given page and completes when a printer is added or setup is
	/// closed. TrySetResult lets either event fire, or both, without error.
	/// </summary>
	static async Task StartBlePrinterSetup(Page currentPage)
    {
	    var printerSetupPage = new PrinterSetupPage(currentPage);
	    var tcs = new TaskCompletionSource<object>();
	    printerSetupPage.PrinterAddedEvent += (sender, args) => { tcs.TrySetResult(null); };
	    printerSetupPage.PrinterSetupClosedEvent += (sender, args) => { tcs.TrySetResult(null); };
	    await printerSetupPage.AdvanceScreenForPrinterType(null);
	    await tcs.Task;
    }

	private void HideFirstTimeVoiceArea()
	{
		// Once a previous call has removed the bubble, this turns the coaching flag off so the
		// bubble is not shown again.
		if (_shouldHideVoiceBubble == true)
		{
			FirstTimeCoachingManager.ShowFirstTimeVoiceBubble = false;
		}

		if (MainLayout.Children.OfType<FirstTimeVoiceBubbleView>().Any())
		{
			var voiceBubble = MainLayout.Children.FirstOrDefault(s => s.GetType() == typeof(FirstTimeVoiceBubbleView));
			MainLayout.Children.Remove(_firstTimeBubbleScrim);
			MainLayout.Children.Remove(voiceBubble);
			VoiceButton.IsEnabled = true;
			// Marks that the bubble was removed, so a later call with the flag still true ends the
			// first-time bubble for good.
			_shouldHideVoiceBubble = true;
		}
	}

	#endregion
}
