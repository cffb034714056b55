using System.Linq;

namespace PE.Ble
{
    /// <summary>
    /// Results returned from a connect request.
    /// </summary>
    public class BleConnectResult
    {
        /// <summary>
        /// Pass null for haveOwnership when the device did not report an owner.
        /// </summary>
        public BleConnectResult(bool connected, BleConnectError bleConnectError, bool? haveOwnership = null)
        {
            Connected = connected;
            // Maps the nullable flag to three states: null means ownership is unknown, not
            // unowned.
            if (haveOwnership == null)
            {
                Ownership = Ownership.DontKnow;
            }
            else if (haveOwnership.Value)
            {
                Ownership = Ownership.OwnedByMe;
            }
            else
            {
                Ownership = Ownership.OwnedBySomeoneElse;
            }
            // Stored as given, even when Connected is true.
            BleConnectError = bleConnectError;
        }

        /// <summary>
        /// Whether the connection succeeded.
        /// </summary>
        public bool Connected { get; }

        /// <summary>
        /// The owner of the device.
        /// </summary>
        public Ownership Ownership { get; }

        /// <summary>
        /// The error reported by the connect request.
        /// </summary>
        public BleConnectError BleConnectError { get; private set; }
    }
}
