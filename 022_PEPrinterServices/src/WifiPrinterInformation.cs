/*
 * A Wi-Fi printer record holding SSID, IP address, port and a Wi-Fi Direct flag. Each setter
 * stores the value and raises PropertyChanged only when the value actually changes.
 */
using System;
using System.Runtime.Serialization;

namespace PE.PrinterServices
{
    [DataContract]
    public class WifiPrinterInformation : PrinterInformation
    {        
        private string _ssid;
        private string _ipAddress;
        private int _port;
        private bool _isWifiDirect;

        [DataMember]
        public string Ssid
        {
            get { return _ssid; }
            set
            {
                // The comparison ignores case, so changing "Lab" to "LAB" keeps the old text and
                // raises no event. When the stored value is null, any assignment is stored and
                // raises the event.
                if (_ssid == null || !_ssid.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    _ssid = value;
                    NotifyPropertyChanged();
                }
            }
        }

        [DataMember]
        public string IpAddress
        {
            get { return _ipAddress; }
            set
            {
                // Uses the same case-insensitive rule as Ssid, and assigning null over a non-null
                // value does count as a change.
                if (_ipAddress == null || !_ipAddress.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    _ipAddress = value;
                    NotifyPropertyChanged();
                }
            }
        }

        [DataMember]
        public int Port
        {
            get { return _port; }
            set
            {
                if (_port != value)
                {
                    _port = value;
                    NotifyPropertyChanged();
                }
            }
        }

        [DataMember]
        public bool IsWifiDirect
        {
            get { return _isWifiDirect; }
            set
            {
                if (_isWifiDirect != value)
                {
                    _isWifiDirect = value;
                    NotifyPropertyChanged();
                }
            }
        }

        // Debug
        public override string ToString()
        {
            // Used for debug output only; it lists every connection field on one line.
            return $"{GetType()}, Name: {Name}, DriverName: {DriverName}, SSID: {Ssid}, IpAddress: {IpAddress}, Port: {Port}, WifiDirect: {IsWifiDirect}";
        }
    }
}
