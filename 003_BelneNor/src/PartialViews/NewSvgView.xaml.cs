using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Controls;
using BelneNor.Helpers;
using BelneNor.Messages;
using BelneNor.ViewModels;
using GraphicManager;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using PE.LabelEditor.Mobile.Tools;
using CymeNia.UDF;
using static CymeNia.Common.DI;
using CymeNia.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using BelneNor.ExtensionMethods;

namespace BelneNor.PartialViews
{
    /// <summary>
    /// Interaction logic for NewSvgView.xaml
    /// </summary>
    public partial class NewSvgView : TitledContentControl
    {
        public const string NeedMoreDrawerHeightMessage = "NewSvgViewNeedMoreDrawerHeight";
        private readonly Guid _recentSvgsTabId = Guid.Parse("f106b4c2-2159-4c4a-88b5-116a4b0d0f14");
        private readonly Action _backAction;
        private readonly ManageGraphics _manageGraphics;
        private ContentView _parentView;

        public NewSvgView(Action backAction, bool showHeader, string fileName)
        {
            _backAction = backAction;
            ShowHeader = showHeader;
            ShowColorGraphics = DisplayShowColorGraphics;

            InitializeComponent();

            BindingContext = this;

            // The Recent tab is added only when picks already exist and is added before the
            // categories, so it comes first in the tab strip and is the default selection.
            var isRecentFull = RecentSvgsManager.GetRecentSvgs().Any();
            if (isRecentFull)
            {
                edisonTabControl.AddTabItem(_recentSvgsTabId, null, $"{"Recent".Localize()}Tab", "Recent".Localize());
            }
           
#pragma warning disable S2259
            // The resource stream only feeds LoadMetadata, so it is disposed as soon as the
            // metadata is loaded; every later lookup goes through _manageGraphics.
            using (var fileNameStream = GetAssembly().GetManifestResourceStream(fileName))
            {
                _manageGraphics = new ManageGraphics(CultureInfo.CreateSpecificCulture(AppSettings.SelectedLanguage?.CultureCode ?? "en-US"));
                _manageGraphics.LoadMetadata(fileNameStream);
            }

            // Replaces the category localizations with an empty list before any category names are
            // read, so GetCategories below is built on that empty list.
            _manageGraphics.CurrentGraphicFileBase.CategoriesLocalizations = new List<CategoryNameLocalization>();

            var allCategories = _manageGraphics.GetCategories(ShowColorGraphics
                    ? "Color"
                    : "Monochrome");

            // Tabs are ordered by display name, but the first tab and the initial selection
            // further down come from the unordered dictionary's first entry, which need not be the
            // first tab shown.
            foreach (var category in allCategories.OrderBy(c => c.Value).Select(c => c.Key))
            {
                edisonTabControl.AddTabItem(category, null, $"{allCategories[category]}Tab",
                    allCategories[category]);
            }

            edisonTabControl.TabItemSelectedCommand = new Command<TabItemSelectedArgs>(tabItemSelectedArgs =>
            {
                TabSelected(tabItemSelectedArgs).SafeFireAndForget();
            });

            // When the recent list is empty the first category is selected instead; if there are
            // no categories at all, First() throws and the constructor fails.
            var tabSelectedArg = !isRecentFull ? new TabItemSelectedArgs
                                                 {
                                                     TabName = allCategories.Values.First(),
                                                     TabID = allCategories.Keys.First()
                                                 } : new TabItemSelectedArgs
                                                 {
                                                     TabName = "Recent".Localize(),
                                                     TabID = _recentSvgsTabId
                                                 };

            // Executing the command here loads the initial tab. Loading is fire-and-forget, so the
            // constructor returns before the symbols are shown.
            edisonTabControl.TabItemSelectedCommand
                            .Execute(tabSelectedArg);
        }

        public bool ShowHeader { get; set; }

        public bool IsELM => !Common.IsELMLite;

        public event EventHandler<Tuple<Stream, Stream, string, bool>> SvgSelectedEvent;
        public event EventHandler<Tuple<Stream, string, bool>> SafetySvgSelectedEvent;

        public string SelectedIconName { get; private set; }

        public bool DisplayShowColorGraphics => AppSettings.SelectedPrinterInformation != null &&
                                                (AppSettings.SelectedPrinterInformation.PrinterData.ColorType != PrinterData.PrinterColorType.M);

        public bool ShowColorGraphics { get; set; }

        public ICommand BackToNewCommand =>
            _backToNewCommand ?? (_backToNewCommand = new Command(OnBackAction));

        public ICommand SearchCommand =>
            _searchCommand ?? (_searchCommand = new AsyncCommand(OnSearch, onException: ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex,
                                           $"Error when tapping to search for svgs.");
            }));

        public ICommand ShowColorGraphicsCommand =>
            _showColorGraphicsCommand ?? (_showColorGraphicsCommand = new AsyncCommand(OnShowColorGraphics, onException: ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to show color graphics for svgs.");
            }));

        private void SelectSvg(EntityBase labelEntity)
        {
            var fileName = labelEntity.Name;
            var nameParts = fileName.Split('.');

            // Expects the resource name to have at least four dot-separated parts; a shorter name
            // throws IndexOutOfRangeException here.
            SelectedIconName = nameParts[2] + "." + nameParts[3];

            // Monochrome symbols stay unrecoloured by default; a group whose first child reports
            // PreventRecoloring flips this to false.
            var preventRecoloring = !ShowColorGraphics;

            ///find out if the label entity contains a GroupEntity(s) that has a property PreventRecoloring = true
            if (labelEntity is GroupEntity labelGroup && labelGroup.EntityList.FirstOrDefault().PreventRecoloring())
            {
                preventRecoloring = false;
            }

            // Two separate streams over the same resource let a handler read one without moving
            // the other's position. Both are disposed when the handlers return, so handlers must
            // consume them synchronously.
            using (var stream = GetAssembly().GetManifestResourceStream(fileName))
            {
                using (var colorStream = GetAssembly().GetManifestResourceStream(fileName))
                {
                    var categoryName = nameParts[nameParts.Length - 2] + "." +
                                       nameParts[nameParts.Length - 1];
                    SvgSelectedEvent?.Invoke(this,
                        new Tuple<Stream, Stream, string, bool>(stream, colorStream, categoryName, preventRecoloring));

                    // The safety handler receives the same first stream that the SVG handler may
                    // already have read to the end.
                    SafetySvgSelectedEvent?.Invoke(this,
                        new Tuple<Stream, string, bool>(stream, fileName, preventRecoloring));
                }
            }
        }

        private Assembly GetAssembly()
        {
            // In the Lite build the symbol resources come from another assembly supplied by the
            // container, so every resource lookup goes through this method.
            if (Common.IsELMLite)
            {
                return Container.GetInstance<IAssemblyInterface>().GetAssemblyName();
            }

            return GetType().GetTypeInfo().Assembly;
        }

        private void OnBackAction(object obj)
        {
            _backAction?.Invoke();
        }

        private async Task TabSelected(TabItemSelectedArgs arg)
        {
            try
            {
                await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

                // The short delay lets the spinner render before the synchronous symbol loading
                // blocks the UI thread.
                await Task.Delay(200);

                LoadSvgsByCategory(arg.TabID);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, $"Error loading SVG files.");
            }
            finally
            {
                # pragma warning restore S2259
                // HideLoadingSpinner runs even when loading throws, so the spinner is not left on
                // screen.
                Common.CustomNavigation.HideLoadingSpinner().SafeFireAndForget();
            }
        }

        private void LoadSvgsByCategory(Guid categoryId)
        {
            // The colour or monochrome set is chosen from the current ShowColorGraphics value, so
            // toggling the switch and reloading the tab swaps the whole set.
            var subCategories = _manageGraphics.GetSubCategories(ShowColorGraphics
                                                                     ? "Color"
                                                                     : "Monochrome",
                                                                 categoryId);

            var wrapLayout = new WrapLayout();

            // The Recent tab shows stored file names and ignores the subcategories looked up
            // above.
            if (categoryId == _recentSvgsTabId)
            {
                var recentIcons = RecentSvgsManager.GetRecentSvgs();
                LoadSvgFiles(_recentSvgsTabId, recentIcons, wrapLayout);
            }
            else
            {

                foreach (var subCategory in subCategories.Keys)
                {
                    var allFiles = _manageGraphics.GetFiles(ShowColorGraphics
                                                                ? "Color"
                                                                : "Monochrome",
                                                            categoryId, subCategory);

                    LoadSvgFiles(categoryId, allFiles, wrapLayout);
                }
            }

            // The new layout replaces the tab's content, so each reload rebuilds every thumbnail
            // from scratch.
            edisonTabControl.UpdateTab(categoryId, wrapLayout, true);
        }

        private void LoadSvgFiles(Guid categoryId, IEnumerable<string> allFiles, WrapLayout wrapLayout)
        {
            var svgPolyPolyLineTool = new SVGPolyPolyLineTool();

            foreach (var fileName in allFiles)
            {
                var fileFullName = GetAssembly().GetName().Name + ".SVG." + fileName;

                try
                {
                    using (var stream = GetAssembly().GetManifestResourceStream(fileFullName))
                    {
                        // Thumbnails are drawn into a 54 x 54 screen-dot square inside a 70 x 70
                        // tap cell, which leaves a margin around each symbol.
                        var boundsInScreenDots = 54d.ScreenDotsToInches(true);
                        var writeBounds = new RectangleF
                        {
                            Width = (float)boundsInScreenDots,
                            Height = (float)boundsInScreenDots
                        };

                        var shape = svgPolyPolyLineTool.CreateSVGForControl(writeBounds, string.Empty,
                            !ShowColorGraphics, stream);
                        var updatedLabelEntity = shape.LabelEntity;
                        // The full resource name is stored on the entity because SelectSvg opens
                        // the resource again by that name and splits it on dots.
                        updatedLabelEntity.Name = fileFullName;

                        var convertScreenDotsToInches = ((ShapeBase)shape).BoundsInInches.InchesToScreenDots(true);

                        ((ShapeBase)shape).WidthRequest = convertScreenDotsToInches.Width;
                        ((ShapeBase)shape).HeightRequest = convertScreenDotsToInches.Height;
                        ((View)shape).InputTransparent = true;

                        var contentView = new ContentView
                        {
                            WidthRequest = 70,
                            HeightRequest = 70,
                            Content = (View)shape,
                            AutomationId = fileName
                        };

                        var tapGesture = new TapGestureRecognizer();

                        tapGesture.Tapped += (s, e) =>
                        {
                            OnSvgTapped(fileName, categoryId, ((ContentView)s).Content as IShape);
                        };

                        contentView.GestureRecognizers.Add(tapGesture);

                        wrapLayout.Children.Add(contentView);
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, $"Error loading SVG file:{fileName}");
                }
            }
        }

        private void OnSvgTapped(string fileName, Guid categoryId, IShape shape)
        {
            if (shape == null)
            {
                return;
            }

            // The pick is recorded before the selection events fire, so it counts even if a
            // handler throws.
            RecentSvgsManager.AddRecentSvg(fileName);

            SelectSvg(shape.LabelEntity);

            AnalyticsHelper.TryLogAnalytics(() =>
            {
                string categoryName = String.Empty;
                // Guid.Empty is treated as having no category, and the analytics value then gets
                // an empty name.
                if (categoryId != Guid.Empty)
                {
                    if (categoryId == _recentSvgsTabId)
                    {
                        categoryName = "Recent";
                    }
                    else
                    {
                        categoryName = _manageGraphics.CurrentGraphicFileBase.GraphicTypeList
                                                      .FirstOrDefault(g => g.GraphicTypeName ==
                                                                           (ShowColorGraphics
                                                                               ? "Color"
                                                                               : "Monochrome"))
                                                      ?.CategoryList.FirstOrDefault(c => c.CategoryId == categoryId)
                                                      ?.CategoryName;
                    }
                }

                var value = $"Added Symbol: {categoryName}, {fileName}";
                Common.Analytics?.LogEvent("Editing", "Graphic Object Added", value);
            });
        }		

        private async Task OnShowColorGraphics()
        {
            // Reloads the current tab with the new colour setting; the tab name is left unset.
            await TabSelected( new TabItemSelectedArgs { TabID = edisonTabControl.CurrentTabId });
        }

        private async Task OnSearch()
        {
            // On iOS phones the drawer is grown by 150 while search is open, and
            // ReturnFromSearchView shrinks it by the same 150.
            if (DeviceInfo.Platform == DevicePlatform.iOS &&
                DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                WeakReferenceMessenger.Default.Send(new BelneNor.Messages.NeedMoreDrawerHeightMessage(150));
            }

            var searchView = new SvgSearchView(new SvgSearchViewModel(_manageGraphics, ShowColorGraphics),
                ReturnFromSearchView, OnSvgTapped, ShowColorGraphics);

            await ShowSearchView(searchView);

            // Focus is set only after the slide-in finishes.
            searchView.SetFocusToSearch();
        }

        protected async Task ShowSearchView(ContentView subView)
        {
            var parentContentView = Parent as ContentView;
            // Without a ContentView parent the search view is never shown, and _parentView stays
            // unset.
            if (parentContentView == null) return;

            _parentView = parentContentView;

            parentContentView.Content = subView;

            // The first LayoutTo has no duration, so it jumps the view off-screen to the right;
            // the second slides it in over 200 ms.
            await parentContentView.Content.LayoutTo(new Rect(Width, 0, parentContentView.Content.Width,
                parentContentView.Height));
            await parentContentView.Content.LayoutTo(new Rect(0, 0, parentContentView.Content.Width,
                parentContentView.Content.Height), 200, Easing.CubicOut);
        }

        protected async Task ReturnFromSearchView()
        {
            // Depends on ShowSearchView having set _parentView earlier.
            _parentView.Content = this;

            if (DeviceInfo.Platform == DevicePlatform.iOS &&
                DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                WeakReferenceMessenger.Default.Send(new BelneNor.Messages.NeedMoreDrawerHeightMessage(-150));
            }

            await _parentView.Content.LayoutTo(new Rect(-Width, 0,
                _parentView.Content.Width, _parentView.Content.Height));
            await _parentView.Content.LayoutTo(new Rect(0, 0,
                _parentView.Content.Width, _parentView.Content.Height), 200, Easing.CubicOut);
        }

        #region Private Fields

        ICommand _backToNewCommand;
        ICommand _searchCommand;
        ICommand _showColorGraphicsCommand;

        #endregion
    }
}
