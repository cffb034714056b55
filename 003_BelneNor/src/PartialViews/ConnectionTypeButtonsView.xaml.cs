/*
 * Shows connection-type buttons and hands the user's choice to its host through two callback
 * delegates. A protocol tap stores the chosen type in ConnectionType and awaits
 * OnConnectionTypeSelected. A "Not now" tap awaits OnConnectionTypeSelectionCancelled.
 */
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Services;
using CymeNia.Logging;

namespace BelneNor.PartialViews;

public partial class ConnectionTypeButtonsView : ContentView
{
	/// <summary>
	/// The host assigns both callbacks before any tap, and the commands await them.
	/// </summary>
	public Func<DeviceConnectionType, Task> OnConnectionTypeSelected;
	public Func<Task> OnConnectionTypeSelectionCancelled;

	private ICommand? _protocolTappedCommand;
	/// <summary>
	/// Created on first access; errors from the selection, including the host callback, are logged.
	/// </summary>
	public ICommand ProtocolTappedCommand => _protocolTappedCommand ??=
		new AsyncCommand<DeviceConnectionType>(
			execute: OnProtocolSelected,
			onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error attempting to make protocol selection."));

	private ICommand? _notNowTappedCommand;
	public ICommand NotNowTappedCommand => _notNowTappedCommand ??=
		new AsyncCommand(
			execute: OnNotNowTapped,
			onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error tapping to cancel printer setup."));

	private DeviceConnectionType _connectionType;
	public DeviceConnectionType ConnectionType
	{
		get => _connectionType;
		private set
		{
			// Choosing the same type again raises no change notification.
			if (_connectionType == value)
				return;

			_connectionType = value;
			OnPropertyChanged();
		}
	}

	public ConnectionTypeButtonsView(bool isFirstTimeSetupComplete)
	{
		InitializeComponent();
		// Bindings resolve against the view itself.
		BindingContext = this;

		// "Not now" appears only before first-time setup is complete.
		NotNowButton.IsVisible = !isFirstTimeSetupComplete;
	}

	private async Task OnProtocolSelected(DeviceConnectionType protocol)
	{
		ConnectionType = protocol;

		await OnConnectionTypeSelected(ConnectionType);
	}

	private async Task OnNotNowTapped()
	{
		await OnConnectionTypeSelectionCancelled();
	}
}
