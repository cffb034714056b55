using CloudFileProvider.ServiceProxy;
using BelneNor.Enumeration;
using BelneNor.Models;
using BelneNor.Services;
using SharedCommonUtilities;

namespace BelneNor.Pages;

public partial class EditorPage
{
	
	/// <summary>
	/// Handles user interaction with the Wiremark Set update button.
	/// Toggles the display of Wiremark labels on the patch panel,
	/// refreshes the UI indicator for Wiremark visibility, and loads the currently
	/// selected label file (Montage) into the editor. Displays a loading spinner
	/// while the operation is in progress.
	/// </summary>
	/// <param name="sender">
	/// The object that triggered the event, typically the Wiremark Set update button
	/// within the ribbon.
	/// </param>
	/// <param name="e">
	/// The event arguments associated with the button click event. 
	/// </param>
	/// <returns>
	/// A task that represents the asynchronous operation of updating the Wiremark labels
	/// and refreshing the editor content.
	/// </returns>
	/// <exception cref="Exception">
	/// Rethrown if an error occurs during the loading of the label file (Montage),
	/// after the loading spinner has been hidden.
	/// </exception>
	private async Task OnWiremarkSetUpdateButtonClicked(object sender, EventArgs e)
	{
		// The flag is flipped before the reload so the file is loaded with the newly chosen label
		// set, and LabelSetText is raised so the ribbon indicator matches it.
		_isShowingPatchPanelWiremarkLabels = !_isShowingPatchPanelWiremarkLabels;
		OnPropertyChanged(nameof(LabelSetText));
		
		// The file service is resolved again on every click rather than reused from an earlier
		// load.
		FileService = Common.GetInstance<ILocalFileService>();

		await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
		try
		{
			// The last opened label path is reloaded without tracking it as a new open.
			await LoadFile(
				LabelDesignFile.Instance,
				AppSettings.LastOpenedLabelPath,
				OpenFromLocation.DoNotTrack,
				true, 
				false);
		}
		finally
		{
			// The spinner is hidden in finally so a failed load still removes it, and the
			// exception then reaches the caller.
			await Common.CustomNavigation.HideLoadingSpinner();
		}
	}
}
