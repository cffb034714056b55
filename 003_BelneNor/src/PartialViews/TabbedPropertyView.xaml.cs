/*
 * Presents a selection's properties as tabs inside TabViewInstance. Tabs come either from a
 * name-to-view map or one at a time. Each tab gets a fresh Guid and a "{name}Tab" identifier, with
 * the name as its title. The selection command is passed through to the tab control. Cleanup runs
 * the base cleanup first, then cleans each tab content that is a BaseContentView.
 */
using BelneNor.Controls;
using Microsoft.Maui.Controls;
using PE.LabelProperties;
using CymeNia.UDF;

namespace BelneNor.PartialViews;

public partial class TabbedPropertyView : BaseClasses.PropertyViewBase
{
	public TabbedPropertyView(EntityBase entity, SelectionProperties selectionProperties) : base(entity, selectionProperties)
	{
		InitializeComponent();

		// Setting the binding context to the view itself lets its XAML bind to this view's own
		// properties.
		BindingContext = this;
	}

	public IEnumerable<View> ChildViews => TabViewInstance.TabContents;

	public Command<TabItemSelectedArgs>? TabSelectedCommand
	{
		// Returns null when the tab control is absent, and the setter then discards the value.
		get => TabViewInstance?.TabItemSelectedCommand;
		set
		{
			if (TabViewInstance != null)
			{
				TabViewInstance.TabItemSelectedCommand = value;
			}
		}
	}

	public void LoadTabs(IDictionary<string, View> children)
	{
		// Clearing first makes a repeated load replace the tabs instead of appending to them.
		TabViewInstance.ClearTabs();

		foreach (KeyValuePair<string, View> child in children)
		{
			// A key such as "Fill" becomes the title "Fill" and the identifier "FillTab".
			TabViewInstance.AddTabItem(Guid.NewGuid(), child.Value, $"{child.Key}Tab", child.Key);
		}
	}

	public void AddTab(string tabName, View newTab, bool doSelectNewTab)
	{
		TabViewInstance.AddTabItem(Guid.NewGuid(), newTab, $"{tabName}Tab", tabName);
		if (doSelectNewTab)
		{
			TabViewInstance.ChangeTab(newTab);
		}
	}

	public void RemoveTab(int i)
	{
		TabViewInstance.RemoveTab(i);
	}

	public void RenameTab(int tabIndex, string newName)
	{
		TabViewInstance.RenameTab(tabIndex, newName);
	}

	public override void Cleanup(bool cleanViewModel = true)
	{
		base.Cleanup(cleanViewModel);
		foreach (View child in ChildViews)
		{
			if (child is BaseClasses.BaseContentView view)
			{
				view.Cleanup();
			}
		}
	}
}
