/*
 * Manages the user's custom parts: it imports them from a parts XML file, replaces, renames and
 * deletes them, and opens a part's detail page. Adds, replacements and deletions act on two
 * collections, the custom database from Common.GetCustomPartsDb and the full database from
 * Common.GetPartsDb, so the two stay in step. An import parses the stream and then walks through
 * each part. A name clash opens a Replace/Rename/Skip popup, and the import loop collects a task
 * for each popup and waits on all of them before it reports and saves. The rename prompts store
 * the part in SelectedLabelPartInfo, and their callbacks read it from there.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Xml.Linq;
using AsyncAwaitBestPractices.MVVM;
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Pages;
using BelneNor.Pages.Settings;
using BelneNor.PartialViews;
using BelneNor.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CymeNia.Logging;
using CymeNia.LabelPartsDB;
using Application = Microsoft.Maui.Controls.Application;
using Command = Microsoft.Maui.Controls.Command;
using System.Drawing;
using Keyboard = Microsoft.Maui.Keyboard;

namespace BelneNor.ViewModels
{
    public class CustomPartViewModel : ViewModel
    {
        /// <summary>
        /// Fetched once in the constructor, and Parts and HasCustomParts both read through it, so
        /// they show the shared custom database as it is at the time they are read.
        /// </summary>
        private PartsDatabase CustomDb { get; }
        public Collection<LabelPartInfo> Parts => CustomDb.Parts;
        public bool HasCustomParts => CustomDb.Parts.Count > 0;
        public LabelPartInfo SelectedLabelPartInfo { get; set; }
        private ICommand _addCustomPartCommand;
        /// <summary>
        /// Built on first read and then reused, so bindings always get the same instance; an
        /// exception in the import flow is logged here and not rethrown.
        /// </summary>
        public ICommand AddCustomPartCommand => _addCustomPartCommand ??= new AsyncCommand(OnAddCustomPart, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to add a custom part.");
        });

        private ICommand _deleteCustomPartCommand;
        /// <summary>
        /// The parameter is cast with as, so anything that is not a LabelPartInfo becomes null and
        /// DeleteCustomPart returns without changing anything.
        /// </summary>
        public ICommand DeleteCustomPartCommand => _deleteCustomPartCommand ??= new Microsoft.Maui.Controls.Command<object>(o =>
        {
            DeleteCustomPart(o as LabelPartInfo);
        });

        private ICommand _customPartTappedCommand;
        public ICommand CustomPartTappedCommand => _customPartTappedCommand ??= new Command(OnCustomPartTapped);

        public CustomPartViewModel()
        {
            CustomDb = Common.GetCustomPartsDb();
        }

        /// <summary>
        /// Verify if the file is a part file in the canonical parts namespace.
        /// </summary>
        /// <param name="filePath">The new part file path.</param>
        /// <returns>true if file can be parsed as previse namespace, false otherwise.</returns>
        public static bool CheckIfSyranexPartsFile(string filePath)
        {
            // Any failure while opening the file, parsing it as XML or loading it as a parts
            // database lands in the catch and gives false, so a missing file also returns false.
            bool isThisSyranexPart = true;
            try
            {
                var fileService = Common.GetInstance<ILocalFileService>();
                // Blocks on the open task through Result; the stream is disposed once the trial
                // load ends, and the loaded database is thrown away.
                using (var fileStream = fileService.OpenFile(new PathRequest { Path = filePath }).Result)
                {
                    var partsDatabase = new PartsDatabase(System.Xml.Linq.XDocument.Load(fileStream));
                    partsDatabase.Load(true);
                }
            }
            catch
            {
                // the file is not a part file in canonical namepsace
                isThisSyranexPart = false;
            }

            return isThisSyranexPart;
        }

        /// <summary>
        /// Imports every part from an XML parts stream into the custom and full databases, then
        /// writes the whole custom database to disk. The save block runs even when the import block
        /// failed, so the file is rewritten with whatever CustomDb holds at that point. The
        /// caller's stream is closed here as soon as it has been parsed.
        /// </summary>
        public async Task AddLocalPartsFile(Stream fileStream)
        {
            try
            {
                await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
                PartsDatabase newCustomPartsDatabase;
                
                // A parse error here or in Load below goes straight to the catch, which shows an
                // error popup; no part has been added at that point.
                var parsedStream = XDocument.Load(fileStream);
                fileStream.Close();

                newCustomPartsDatabase = new PartsDatabase(parsedStream);
                newCustomPartsDatabase.Load(true);

                // Has to have a full Parts db or part info won't match
                var fullPartDatabase = Common.GetPartsDb();

                var waitTaskList = new List<Task>();
                // Count custom parts We'll use it afterwards to check if new custom part(s) have been added,
                // we do not count part replacements as new part addition.
                var countOfCustomPartsBeforeAdding = CustomDb.Parts.Count;
                // Set by the Replace button. A replacement leaves the count unchanged, so this
                // flag is what still triggers the finished message and the cache reset.
                bool wasExistingPartReplaced = false;
                foreach (var partInfo in newCustomPartsDatabase.Parts)
                {
                    // Shouldn't have to duplicate this code but PartInfo isn't deserializing IsCustom
                    partInfo.IsCustom = true;
                    foreach (var relatedPart in partInfo.RelatedParts)
                    {
                        if (relatedPart.Color == null)
                        {
                            relatedPart.Color = new TapeColor {Color = System.Drawing.Color.FromArgb(255, 255, 255, 255)}; //white color for backward compatibility
                        }
                    }

                    // A clash is found by name only, while ReplacePart later matches by name or
                    // Id.
                    if (CustomDb.Parts.Any(e => e.Name == partInfo.Name))
                    {
                        // Inform user to replace or
                        // Inform user to rename custom supply
                        var tcs = new TaskCompletionSource<object>();
                        // Each clash adds one task, and whichever of the three buttons runs
                        // completes it. The WhenAll below waits for all of these tasks.
                        waitTaskList.Add(tcs.Task);
                        // The spinner is hidden so the popup can be used, and it is not shown
                        // again for the rest of the loop.
                        await Common.CustomNavigation.HideLoadingSpinner();
                        MultiButtonPopupMessage popup = new MultiButtonPopupMessage(new MultiButtonPopupMessageViewModel()
                        {
                            TitleText = "Error".Localize(),
                            MessageText = string.Format("CustomParts_AlreadyExistsMessage".Localize(), partInfo.Name),
                            ButtonItems = new ObservableCollection<MultiButtonPopupMessageButtonItem>
                            {
                                new MultiButtonPopupMessageButtonItem { Text = "Replace".Localize().ToUpper(), Style = Application.Current.Resources["DarkModalOkButtonStyle"] as Style, Command = new AsyncCommand(async () =>
                                {
                                    await Common.CustomNavigation.ClosePopupAsync();
                                    // partInfo is captured separately for each loop pass, so each
                                    // popup acts on its own part even after the loop has moved on.
                                    ReplacePart(partInfo, fullPartDatabase);
                                    wasExistingPartReplaced = true;
                                    tcs?.SetResult(null);
                                }, onException: ex =>
                                {
                                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping custom part already exists option.");
                                })  },
                                new MultiButtonPopupMessageButtonItem { Text = "FileOptions_Rename".Localize().ToUpper(), Style = Application.Current.Resources["DarkModalOkButtonStyle"] as Style, Command = new AsyncCommand(async () =>
                                {
                                    await Common.CustomNavigation.ClosePopupAsync();
                                    // Returns only after the rename prompt is resolved, either by
                                    // adding the renamed part or by cancelling, so the task is not
                                    // completed early.
                                    await RenameAndAddCustomPart(partInfo);
                                    tcs?.SetResult(null);
                                }, onException: ex =>
                                {
                                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping custom part already exists option.");
                                })  },
                                new MultiButtonPopupMessageButtonItem { Text = "Skip".Localize().ToUpper(), Style = Application.Current.Resources["DarkModalCancelButtonStyle"] as Style, Command = new AsyncCommand(async () =>
                                {
                                    await Common.CustomNavigation.ClosePopupAsync();
                                    tcs?.SetResult(null);
                                }, onException: ex =>
                                {
                                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping custom part already exists option.");
                                })  }
                            }
                        });

                        await Common.CustomNavigation.OpenPopup(popup);
                        // The clashing part is not added here; the button the user picks decides
                        // what happens to it.
                        continue;
                    }

                    // The same instance is placed in both collections.
                    CustomDb.Parts.Add(partInfo);
                    fullPartDatabase.Parts.Add(partInfo);

                    OnPropertyChanged(nameof(HasCustomParts));
                    
                }
                // Waits until every clash popup has been answered; with no clashes the list is
                // empty and this finishes at once.
                await Task.WhenAll(waitTaskList);
                // Show message that parts were added just if we have actually added at least one new part.
                if ((countOfCustomPartsBeforeAdding != CustomDb.Parts.Count) || wasExistingPartReplaced)
                {
                    AppDefaultsPartsFilter.InvalidateCachedPartsLists();
                    
                    await Common.CustomNavigation.ShowSnackbarMessage("CustomParts_FinishedImportingMessage".Localize());
                    // "Import Parts" was added, so log Analytics for each new Custom Part added
                    AnalyticsHelper.TryLogAnalytics(() =>
                    {
                        // Logs one event for each net new part. For example, with 3 parts before
                        // the import and 2 new parts plus 1 replaced part, there are 5 after, so 2
                        // events are logged. A replacement removes one part and adds one, so it
                        // adds nothing to the count.
                        for (var nrOfNewAddedCustomParts = 0;
                             nrOfNewAddedCustomParts < CustomDb.Parts.Count - countOfCustomPartsBeforeAdding;
                             nrOfNewAddedCustomParts++)
                        {
                            Common.Analytics?.LogEvent("Parts", "Custom Supply Added",
                                "Custom_Supply_Added_Manual_Import");
                        }
                    });
                }
            }
            catch (Exception exp)
            {
                ProxyLogger.Instance.Error(GetType(), exp, "Error reading custom parts file.");
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(),
                    "CustomParts_ErrorReadingCustomPartsFile".Localize());
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Error", "Error reading custom parts file");
                });
            }

            try
            {
                using Stream memoryStream = new MemoryStream();
                // Serializes the whole custom collection, not just the parts from this import.
                CustomDb.SaveToStream(memoryStream);

                var filename = Path.Combine(AppSettings.DataDirectoryPath, AppConstants.CustomPartsFile);

                // delete the file first so it doesn't fail on it saying it already exists
                var deletePathsService = CymeNia.Common.DI.Container.GetInstance<ILocalFileService>();
                deletePathsService.DeleteFile(filename);

                await CymeNia.Common.DI.Container.GetInstance<ILocalFileService>()
                    .SaveFileAsync(filename, memoryStream);
            }
            catch (Exception exp)
            {
                ProxyLogger.Instance.Error(GetType(), exp, "Error writing custom parts file.");
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(),
                    "CustomParts_ErrorSavingCustomPartsFile".Localize());
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Error", "Error saving custom parts file");
                });
            }
            finally
            {
                // Runs even when saving failed, so the spinner is cleared whichever block threw.
                await Common.CustomNavigation.HideLoadingSpinner();
            }
        }

        private async Task OnAddCustomPart()
        {
            // The chosen file is handed back through OnOpenCustomPartFileSelected, and the picker
            // opens at the last opened label path.
            var page = new FileLocationPage(OnOpenCustomPartFileSelected, FileTypeFamilies.Part)
            {
                DefaultFilePath = AppSettings.LastOpenedLabelPath,
            };
            await Common.CustomNavigation.PushAsync(page);
        }

        private async Task OnOpenCustomPartFileSelected(SyranexWebAPI.Models.FileModel fileModel)
        {
            try
            {
                await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

                // A cloud file that comes as a CloudFileModel is read through a picker service
                // built for it; any other cloud file uses the registered cloud service, and a
                // local file uses the local service.
                IFileService fileService = fileModel.IsCloudFile
                    ? fileModel is CloudFileModel cloudFileModel
                        ? new CloudFilePickerService(cloudFileModel)
                        : Common.GetInstance<ICloudFileService>()
                    : Common.GetInstance<ILocalFileService>();

                await Common.CustomNavigation.PopToPageAsync(typeof(CustomPartSettingsPage)); // Reset the Pages to fix Custom Part details not loading

                using Stream fileStream = await fileService.OpenFile(new PathRequest { Path = fileModel.Path });
                // AddLocalPartsFile catches its own import and save errors, so the catch here
                // covers choosing the service, navigating and opening the stream.
                await AddLocalPartsFile(fileStream);
            }
            catch (Exception exp)
            {
                ProxyLogger.Instance.Error(GetType(), exp, "Failed to open selected custom part file.");
                await Common.CustomNavigation.OpenPopupMessage("Error".Localize(), "CustomParts_ErrorReadingCustomPartsFile".Localize());
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Error", "Error reading custom parts file");
                });
            }
            finally
            {
                // Hides the spinner again; AddLocalPartsFile hides it on its own path, but a
                // failure before that call would otherwise leave it showing.
                await Common.CustomNavigation.HideLoadingSpinner();
            }
        }

        private void ReplacePart(LabelPartInfo partToAdd, PartsDatabase fullPartsDb)
        {
            // If either argument is null, nothing changes.
            if (partToAdd == null || fullPartsDb == null)
                return;

            // get rid of the existing one
            LabelPartInfo existingPart = CustomDb.Parts.FirstOrDefault(e => e.Name == partToAdd.Name || e.Id.Equals(partToAdd.Id));
            if (existingPart != null)
            {
                CustomDb.Parts.Remove(existingPart);
            }

            // replace in the visible collection too
            LabelPartInfo fullDbPart = fullPartsDb.Parts.FirstOrDefault(p => p.Name == partToAdd.Name || p.Id.Equals(partToAdd.Id));
            if (fullDbPart != null)
            {
                fullPartsDb.Parts.Remove(fullDbPart);
            }

            // add the new part
            CustomDb.Parts.Add(partToAdd);
            fullPartsDb.Parts.Add(partToAdd);
        }

        public void DeleteCustomPart(LabelPartInfo labelPartInfo)
        {
            if (labelPartInfo == null)
                return;

            // First throws if no custom part has this name, so the argument is expected to come
            // from CustomDb.Parts; in the full database a missing match is allowed.
            CustomDb.Parts.Remove(CustomDb.Parts.First(p => p.Name == labelPartInfo.Name));
            PartsDatabase fullPartsDb = Common.GetPartsDb();
            LabelPartInfo item = fullPartsDb.Parts.FirstOrDefault(p => p.Name.Equals(labelPartInfo.Name));
            if (item != null)
            {
                fullPartsDb.Parts.Remove(item);
            }

            // The change is saved at once; then the app default settings that use the part's name
            // are deleted and the cached part lists are dropped, so they are rebuilt without the
            // part.
            Common.SaveCustomPartsDb(CustomDb);
            AppSettings.DeleteAppDefaultSettingsUsingPart(labelPartInfo.Name);
            AppDefaultsPartsFilter.InvalidateCachedPartsLists();

            OnPropertyChanged(nameof(HasCustomParts));
        }
        
        public async Task RenameCustomPart(LabelPartInfo labelPartInfo)
        {
            // Stored for ApplyRename, which reads the part to rename from here.
            SelectedLabelPartInfo = labelPartInfo;
            // Uses a text keyboard with no integer restriction and no negatives, allows at most 25
            // characters, and starts with the current name as the text.
            var vm = new EntryInputViewModel("CustomSupplies_RenameSupply".Localize(), labelPartInfo.Name, ApplyRename, Keyboard.Default, false, false, 25);
            // With blank input the OK button does nothing.
            vm.RequireInput = true;
            var popup = new EntryInputPopup(vm);
            await Common.CustomNavigation.OpenPopup(popup);
            // Focus is requested on the main thread once the popup has opened.
            await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
        }
        
        private async Task RenameAndAddCustomPart(LabelPartInfo labelPartInfo)
        {
            // Completed on accept, once the part has been added, and on cancel, so the import
            // loop waits for the rename and goes on when it is cancelled.
            var tcs = new TaskCompletionSource<object>();
            
            SelectedLabelPartInfo = labelPartInfo;
            var vm = new EntryInputViewModel("CustomSupplies_RenameSupply".Localize(), labelPartInfo.Name, async newName =>
            {
                // An empty name, or a name that is already in CustomDb, reopens the prompt by
                // calling this method again. For example, typing an existing name asks again until
                // a free name is given or Cancel is pressed.
                if (!string.IsNullOrEmpty(newName) && !CustomDb.Parts.Any(e => e.Name == newName))
                {
                    ApplyRenameAndAdd(newName, labelPartInfo);
                }
                else
                {
                    await RenameAndAddCustomPart(labelPartInfo);
                }
                // Completed only after the part has been added or the reprompt has finished, so
                // the outer wait is not released early.
                tcs.SetResult(null);
            }, Keyboard.Default, false, false, 25, cancelAction: () => tcs.TrySetResult(null));
            var popup = new EntryInputPopup(vm);
            await Common.CustomNavigation.OpenPopup(popup);
            
            // Focus is posted without waiting, so the method goes straight on to wait on tcs.
            MainThread.BeginInvokeOnMainThread(vm.SetFocus);
            
            await tcs.Task;
        }

        private async void ApplyRename(string newName)
        {
            string oldName = SelectedLabelPartInfo.Name;
            // The clash check includes the part's own current name, so keeping the old name also
            // opens the overwrite message; accepting that message reopens the rename prompt for
            // the same part.
            if (CustomDb.Parts.Any(e => e.Name == newName))
            {
                await Common.CustomNavigation.OpenPopupMessage("CustomSupplies_RenameSupply".Localize(), string.Format("SaveLabelView_Overwrite".Localize(), newName), null,
                    acceptAction: async () =>
                    {
                        await RenameCustomPart(SelectedLabelPartInfo);
                    });
            }
            else
            {
                // Renames the object in place and saves CustomDb; the full database is not
                // searched here.
                LabelPartInfo variableToRename = CustomDb.Parts.First(p => p.Name == oldName);
                variableToRename.Name = newName;
                Common.SaveCustomPartsDb(CustomDb);
            }
        }

        private async void ApplyRenameAndAdd(string newName, LabelPartInfo labelPartInfo)
        {
            // The name is checked again here, and a failing name reopens the prompt.
            if (!string.IsNullOrEmpty(newName) && !CustomDb.Parts.Any(e => e.Name == newName))
            {
                // The name is set before the part is added, so both collections hold the renamed
                // instance.
                labelPartInfo.Name = newName;
                CustomDb.Parts.Add(labelPartInfo);
                
                Common.GetPartsDb().Parts.Add(labelPartInfo);

                return;
            }

            await RenameAndAddCustomPart(labelPartInfo);
        }

        private void OnCustomPartTapped(object e)
        {
            if (e is not LabelPartInfo lpi)
                return;

            // Builds the detail page from the Custom app defaults for the part's DefaultYNumber,
            // and passes this view model along with it.
            var customPartsDetailsPage = new CustomPartsDetailsPage(AppSettings.GetAppDefaultSettings(Models.AppDefaults.AppType.Custom, lpi.DefaultYNumber), lpi, this);
            // Not awaited, so ShowLabelPreview runs right after navigation starts.
            Common.CustomNavigation.PushAsync(customPartsDetailsPage);
            customPartsDetailsPage.ShowLabelPreview();
            
        }
    }
}
