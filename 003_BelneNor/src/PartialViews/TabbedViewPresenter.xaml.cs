/*
 * Hosts views as tabs, and can temporarily swap its entire content for a drawer view, restoring
 * the saved content when the drawer returns.
 */
using BelneNor.BaseClasses;
using BelneNor.Navigation;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TabbedViewPresenter : BaseContentView
{
	private View _originalView;
	public IEnumerable<View> ChildViews => TabViewInstance.TabContents;

	public TabbedViewPresenter()
	{
		InitializeComponent();
	}

	public void LoadTabs(IDictionary<string, View> children)
	{
		TabViewInstance.ClearTabs();

		foreach (KeyValuePair<string, View> child in children)
		{
			TabViewInstance.AddTabItem(Guid.NewGuid(), child.Value, $"{child.Key}Tab", child.Key);
		}
	}

	public void AdvanceDrawerToView(AdvanceDrawerEventArgs e)
	{
		// The current content is saved so ReturnDrawer can put it back.
		_originalView = Content;
		Content = e.NewView;
	}
	public void ReturnDrawer(object sender, EventArgs eventArgs)
	{
		Content = _originalView;
	}

	public override void Cleanup()
	{
		// Tab contents are cleaned before the base cleanup runs.
		foreach (var view in ChildViews.OfType<BaseContentView>())
		{
			view.Cleanup();
		}
		base.Cleanup();
	}
}
