/*
 * Shows a two-tab picker whose Wi-Fi and Wi-Fi Direct tabs each host a setup view. When a hosted
 * view raises WifiSelected, the matching handler sets ConnectionType, which notifies bindings and
 * then raises ConnectionTypeChangedEvent with the new value.
 */
using BelneNor.ExtensionMethods;

namespace BelneNor.PartialViews;

public partial class ConnectionTypeView : ContentView
{

    private DeviceConnectionType _connectionType;

    public DeviceConnectionType ConnectionType
    {
        get { return _connectionType; }
        private set
        {
            // Setting the same type again returns early, so choosing Wi-Fi twice raises the
            // notifications only once.
            if (_connectionType == value)
                return;

            _connectionType = value;
            OnPropertyChanged(nameof(ConnectionType));
            // Raised after OnPropertyChanged, so bindings already show the new value when
            // subscribers run.
            ConnectionTypeChangedEvent?.Invoke(this, _connectionType);
        }
    }

    public event EventHandler<DeviceConnectionType> ConnectionTypeChangedEvent;



    public ConnectionTypeView(string printerType)
    {

        InitializeComponent();
        // The view binds to itself so its XAML can read ConnectionType.
        BindingContext = this;

        TabViewInstance.TabsBackgroundColor = (Color)Application.Current.Resources["AppBarColor"];
        TabViewInstance.ContentViewColor = (Color)Application.Current.Resources["AppBarColor"];
        TabViewInstance.TabSeparatorColor = (Color)Application.Current.Resources["AppBarColor"];


        // Unselected titles use the app-bar colour on a white background, and selected titles use
        // the accent colour.
        var _titleViewTextColor = (Color)Application.Current.Resources["AppBarColor"];
        var _titleViewBackgroundColor = (Color)Application.Current.Resources["WhiteTextColor"];
        var _titleViewSelectedTextColor = (Color)Application.Current.Resources["AccentColor"];

        var wifiView = new NonAEPPWifiSetupPageOne_WorkOnlineView();
        // Subscribing here links this tab's selection to the Wifi connection type.
        wifiView.WifiSelected += NonAeppWifiSelected;

        TabViewInstance.AddTabItem(Guid.NewGuid(),wifiView , "NonAEPPPrinterSetupWifiTab", "WIFI".Localize()
            , _titleViewBackgroundColor, _titleViewSelectedTextColor, _titleViewTextColor, true);
        
        var wifiDirectView = new WifiDirectSetupPageOne_PrinterInstructionsView();
        // Subscribing here links this tab's selection to the WifiDirect connection type.
        wifiDirectView.WifiSelected += WifiDirectSelected;
        
        TabViewInstance.AddTabItem(Guid.NewGuid(), wifiDirectView, "PrinterSetupWifiDirectTab", "WIFIDIRECT".Localize()
            , _titleViewBackgroundColor, _titleViewSelectedTextColor, _titleViewTextColor, true);
    }

    private void WifiSelected(object sender, EventArgs e)
    {
        ConnectionType = DeviceConnectionType.Wifi;
    }
    
    private void NonAeppWifiSelected(object sender, EventArgs e)
    {
        ConnectionType = DeviceConnectionType.Wifi;
    }

    private void WifiDirectSelected(object sender, EventArgs e)
    {
        ConnectionType = DeviceConnectionType.WifiDirect;
    }
}
