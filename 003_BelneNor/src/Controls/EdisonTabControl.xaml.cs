using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using BelneNor.PartialViews;

namespace BelneNor.Controls
{
    public partial class EdisonTabControl : Grid
    {
        public static readonly BindableProperty TabItemSelectedCommandProperty = BindableProperty.Create("TabItemSelectedCommand", typeof(Command<TabItemSelectedArgs>), typeof(EdisonTabControl), null, BindingMode.OneWay);
        public static readonly BindableProperty FixedWidthTabsProperty = BindableProperty.Create("FixedWidthTabs", typeof(bool), typeof(EdisonTabControl), false, BindingMode.OneWay);

        private bool _switchedFromFixedWidth = false;
       
        /// <summary>
        /// These are read from application resources when the control is created, so each key must
        /// exist or the constructor throws.
        /// </summary>
        private Color _tabsBackgroundColor = (Color)Application.Current.Resources["BottomSheetHeaderColor"];
        private Color _contentViewColor = (Color)Application.Current.Resources["AppBackgroundColor"];
        private Color _tabSeparatorColor = (Color)Application.Current.Resources["EditorBackgroundColor"];


        public Command<TabItemSelectedArgs> TabItemSelectedCommand
        {
            get
            {
                return (Command<TabItemSelectedArgs>)GetValue(TabItemSelectedCommandProperty);
            }
            set
            {
                SetValue(TabItemSelectedCommandProperty, value);
            }
        }

        public bool FixedWidthTabs
        {
            get
            {
                return (bool)GetValue(FixedWidthTabsProperty);
            }
            set
            {
                SetValue(FixedWidthTabsProperty, value);
                OnPropertyChanged("FixedWidthTabs");
            }
        }

        public Color TabsBackgroundColor
        {
            get { return _tabsBackgroundColor; }
            set
            {
                if (!value.Equals(_tabsBackgroundColor ))
                {
                    _tabsBackgroundColor = value;
                    OnPropertyChanged("TabsBackgroundColor");
                }
            }
        }

        public Color ContentViewColor
        {
            get { return _contentViewColor; }
            set
            {
                if (!value.Equals(_contentViewColor))
                {
                    _contentViewColor = value;
                    OnPropertyChanged("ContentViewColor");
                }
            }
        }

        public Color TabSeparatorColor
        {
            get { return _tabSeparatorColor; }
            set
            {
                if (!value.Equals(_tabSeparatorColor))
                {
                    _tabSeparatorColor = value;
                    OnPropertyChanged("TabSeparatorColor");
                }
            }
        }

        private TabButton CurrentTab { get; set; } // remains null until tabs are added
        /// <summary>
        /// This throws while no tab exists, that is after construction or after ClearTabs and
        /// before AddTabItem.
        /// </summary>
        public Guid CurrentTabId { get { return CurrentTab.TabID; } }

        /// <summary>
        /// The contents of all the tabs.
        /// </summary>
        public IEnumerable<View> TabContents => stkTabs.Children.OfType<TabButton>().Select(t => t.TabContent is ScrollView { Content: { } added } ? added : t.TabContent);

        public EdisonTabControl()
        {
            InitializeComponent();
            CurrentTab = null;
            // The XAML bindings to the colour properties resolve against the control itself.
            BindingContext = this;
        }
        public void AddTabItem(Guid id, View content, string automationId, string itemName, Color tabTextColor = null, Color underlineColor = null, Color backgroundColor = null, bool useScroll = true)
        {
            // create a ScrollView with the incoming content inside.
            if (useScroll)
            {
                content = CreateScrollViewForTabContent(content);
            }

            var newTab = new TabButton
            {
                TabTitle = itemName,
                TabID = id,
                TabContent = content,
                TabSelectedCommand = new Command<Tuple<TabButton, bool>>(t => TabSelected(t.Item1,t.Item2)),
                NotUnderlineColor = TabsBackgroundColor,
                AutomationId = automationId
            };

            if (tabTextColor != null)
            {
                newTab.TextColor = tabTextColor;
            }
            
            if (underlineColor != null)
            {
                newTab.UnderlineColor = underlineColor;
            }
            
            if (backgroundColor != null)
            {
                newTab.TabBackgroundColor = backgroundColor;
            }

            stkTabs.Children.Add(newTab);

            // Only the first tab added is selected automatically. It is selected through
            // TabSelected, so the content view is filled and the command runs even for that first
            // tab.
            if (CurrentTab == null )
            {
                newTab.IsSelected = true;
                TabSelected(newTab,true); //added to make sure tab is actually selected on creation (otherwise if one of the tabs is removed it tries to create it and fails since null)
                CurrentTab = newTab;
            }
            
            AllocateTabSizes();
        }
        /// <summary>
        /// Removes a tab at a given index
        /// </summary>
        /// <param name="tabIndex"></param>
        public void RemoveTab(int tabIndex)
        {
            var items = stkTabs.Children.OfType<TabButton>().ToList();

            if (tabIndex < 0
                || tabIndex >= items.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(tabIndex));
            }

            // At least one tab must always remain, so that CurrentTab and mainView always have
            // something to show.
            if (items.Count == 1)
            {
                throw new ArgumentException("There is only one tab so it cannot be removed.", nameof(tabIndex));
            }

            int newIndex;

            // After removing the first tab, index 0 is its right neighbour. After removing the
            // last tab, the selection falls back one. For a tab in the middle, the same index now
            // holds the next tab.
            if (tabIndex == 0)
            {
                newIndex = 0;

            } else if (tabIndex == items.Count - 1)
            {
                newIndex = tabIndex - 1;
            } else
            {
                newIndex = tabIndex;
            }

            // The child is removed from the layout and from the local copy at the same index, so
            // that items[newIndex] then points into the list without the removed tab.
            stkTabs.Children.RemoveAt(tabIndex);
            items.RemoveAt(tabIndex);

            TabSelected(items[newIndex], true);

            AllocateTabSizes();
        }

        public void ChangeTab(View tabView)
        {
            foreach (var tab in stkTabs.Children.OfType<TabButton>())
            {
                if (tab.TabContent == tabView)
                {
                    TabSelected(tab, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes all the tabs in one pass.
        /// </summary>
        public void ClearTabs()
        {
            stkTabs.Children.Clear();
            // mainView.Content is left as it is, so the old content stays visible until a tab is
            // added again.
            CurrentTab = null;
        }

        /// <summary>
        /// Changes the visibility of a tab based on an implementation's type (used primarily for settings now)
        /// </summary>
        /// <param name="tabType"></param>
        /// <param name="makeVisible"></param>
        public void ChangeTabVisibility(Type tabType, bool makeVisible)
        {
            // The match is on the exact runtime type of the content. A tab added with useScroll
            // has a ScrollView as its content, so only unwrapped views can be found this way. Only
            // the first match changes.
            var foundType = stkTabs.Children.OfType<TabButton>().FirstOrDefault(t => t.TabContent.GetType() == tabType);

            if (foundType != null)
            {
                foundType.IsVisible = makeVisible;
            }
        }

        /// <summary>
        /// Updates the content of a specific tab 
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="content"></param>
        public void UpdateTab(Guid categoryId, View content, bool useScrollView = true)
        {
            // The content is wrapped even when no tab has the given id, and in that case it is
            // then discarded.
            if (useScrollView)
            {
                content = CreateScrollViewForTabContent(content);
            }

            foreach(var tab in stkTabs.Children.OfType<TabButton>())
            {
                if(tab.TabID == categoryId)
                {
                    tab.TabContent = content;
                    TabSelected(tab, false);
                    break;
                }
            }
        }

        public void RenameTab(int tabIndex, string newName)
        {
            var items = stkTabs.Children.OfType<TabButton>().ToList();

            if (tabIndex < 0
                || tabIndex >= items.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(tabIndex));
            }

            items[tabIndex].TabTitle = newName;

            //need to do this since we might need to move from fixed width
            AllocateTabSizes();
        }

        /// <summary>
        /// A tab was selected so update the tab's selected properties and change the view.
        /// </summary>
        /// <param name="tabToSelect"></param>
        /// <param name="doCallTabSelectedCommand"></param>
        private void TabSelected(TabButton tabToSelect,bool doCallTabSelectedCommand)
        {
            // Tabs are compared by TabID, so reselecting the current tab keeps IsSelected true
            // instead of clearing it and then setting it again.
            if (CurrentTab != null && CurrentTab.TabID != tabToSelect.TabID)
            {
                CurrentTab.IsSelected = false;
            }

            CurrentTab = tabToSelect;
            CurrentTab.IsSelected = true;

            mainView.Content = tabToSelect.TabContent;

            var args = new TabItemSelectedArgs { TabName = tabToSelect.TabTitle, TabID = tabToSelect.TabID };

            // Updating a tab's content passes false here, so the new view is shown without telling
            // listeners about a change of tab.
            if (TabItemSelectedCommand != null && TabItemSelectedCommand.CanExecute(args) && doCallTabSelectedCommand)
            {
                TabItemSelectedCommand.Execute(args);
            }

            // Content wrapped in a ScrollView by CreateScrollViewForTabContent is not itself an
            // IRefreshableView, so RefreshView only runs when scrolling was turned off.
            var refreshableView = CurrentTab.TabContent as IRefreshableView;

            refreshableView?.RefreshView();
        }

        /// <summary>
        /// Create's a ScrollView with the supplied view inside
        /// </summary>
        /// <param name="view"></param>
        private ScrollView CreateScrollViewForTabContent(View view)
        {
            var currScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions =  LayoutOptions.Fill,
                Content = view
            };

            //added to fix tiny bottom margin in ios style dark mode. Unsure why this is the case I tried fixing it in the XAML, but features weren't fully realized.
            //so it was done in code instead.
            //the padding fixes a bottom margin issue on iOS that seems to be related to dark mode. It is so tiny it doesn't matter, but it's noticeable.
            if (DeviceInfo.Platform == DevicePlatform.iOS )
            {
                currScroll.Padding = new Thickness(0, 0, 0, 20);
            }
            return currScroll;
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            AllocateTabSizes();
        }

        private void AllocateTabSizes()
        {
            // Sizing only applies when equal widths were asked for or were given up once for
            // natural widths. Otherwise WidthRequest is never touched.
            if (!FixedWidthTabs && !_switchedFromFixedWidth) return;

            var tabs = stkTabs.Children.OfType<TabButton>().Where(t=>t.IsVisible ).ToList();

            // When every visible tab is hidden the count is zero, so Width / 0 gives infinity (or
            // NaN when Width is also 0) rather than throwing. Before layout Width is -1, so a
            // negative share skips sizing until OnSizeAllocated runs again.
            var evenTabsWidth = Width / tabs.Count;

            if (evenTabsWidth > -1)
            {
                // If any tab's cached width is wider than an even share, the tabs can't be equal
                // without clipping a title. Each tab keeps its natural width, and any space left
                // over is split evenly among them.
                if (tabs.Any(t => t.CachedWidth > evenTabsWidth))
                {
                    //figure out the amount of extra space needed
                    var totalTabWidth = tabs.Sum(t => t.CachedWidth);
                    var extraSpacePerTab = 0d;

                    if (totalTabWidth <= Width)
                    {
                        // For example, Width 400 with cached widths 150 and 120 gives (400 - 270)
                        // / 2 = 65, so the tabs become 215 and 185. When the total is wider than
                        // Width the extra stays 0 and the strip scrolls.
                        extraSpacePerTab = (Width - totalTabWidth) / tabs.Count;
                    }

                    foreach (var tab in tabs)
                    {
                        tab.WidthRequest = tab.CachedWidth + extraSpacePerTab;
                    }

                    // Turning FixedWidthTabs off while setting _switchedFromFixedWidth keeps this
                    // method running on later resizes and renames. Only the flag keeps the early
                    // return from firing.
                    FixedWidthTabs = false;
                    _switchedFromFixedWidth = true;

                }
                else
                {
                    foreach (var tab in tabs)
                    {
                        tab.WidthRequest = evenTabsWidth;
                    }
                }
            }
        }
    }

    public class TabItemSelectedArgs : EventArgs
    {
        public string TabName { get; set; }
        public Guid TabID { get; set; }
    }

}
