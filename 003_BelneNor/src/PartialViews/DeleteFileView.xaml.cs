/*
 * Shows a confirmation panel with a localized delete prompt naming the file, and raises
 * DeleteEvent or CancelEvent when the matching button is clicked, so subscribers perform the
 * deletion.
 */
using BelneNor.ExtensionMethods;

namespace BelneNor.PartialViews;

public partial class DeleteFileView : ContentView
{
	public DeleteFileView(string fileName)
	{
		InitializeComponent();
		BindingContext = this;
        
        // The localized text is a format template whose first placeholder receives the file name.
        DeleteLabelText.Text = string.Format("DeleteFileView_Text".Localize(), fileName);
	}

	public event EventHandler DeleteEvent;
	
	public event EventHandler CancelEvent;
	
	private void CancelButton_OnClicked(object sender, EventArgs e)
	{
		CancelEvent?.Invoke(this, EventArgs.Empty);
	}
	
	private void DeleteButton_OnClicked(object sender, EventArgs e)
	{
		DeleteEvent?.Invoke(this, EventArgs.Empty);
	}
}
