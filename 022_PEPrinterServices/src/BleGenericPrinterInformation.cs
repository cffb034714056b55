/*
 * A printer record for BLE printers that carries a connection token and a session GUID. The GUID
 * is created new for each instance and is sent to the printer as bytes. Touch and WasNotSeenSince
 * let a caller age out printers that have stopped appearing. AppIniting is a one-shot flag: the
 * next call to SessionOwnershipGuidAsBytesWithPrinterExtension reads it and then clears it.
 */
using System;
using System.Runtime.Serialization;

namespace PE.PrinterServices
{
    [DataContract]
    public class BleGenericPrinterInformation : PrinterInformation
    {
        /// <summary>
        /// Stays null until Touch is first called.
        /// </summary>
        private DateTime? _lastSeenOn;
        private Guid _sessionOwnershipGuid;
        private string _connectionToken;


        /// <summary>
        /// Each instance gets a fresh random session GUID, so two records for the same token still
        /// hold different GUIDs.
        /// </summary>
        public BleGenericPrinterInformation(string connectionToken)
        {
            _connectionToken = connectionToken;
            SessionOwnershipGuid = Guid.NewGuid();
        }

        protected BleGenericPrinterInformation()
        {
            //Needed for data contract support
            SessionOwnershipGuid = Guid.NewGuid();
        }

        public void Touch()
        {
            _lastSeenOn = DateTime.UtcNow;
        }

        /// <summary>
        /// A record that was never touched is not forgotten. Otherwise the comparison is strict: if
        /// the record was last seen at 10:00 and the cutoff is 10:00, the result is false, and with
        /// a cutoff of 10:01 it is true.
        /// </summary>
        public bool WasNotSeenSince(DateTime timeToForget)
        {
            if (_lastSeenOn == null)
            {
                return false;
            }

            return _lastSeenOn < timeToForget;
        }

        [DataMember]
        public Guid SessionOwnershipGuid
        {
            get
            {
                return _sessionOwnershipGuid;
            }
            private set
            {
                _sessionOwnershipGuid = value;
            }
        }

        [DataMember]
        public string ConnectionToken
        {
            get
            {
                return _connectionToken;
            }
            // The private setter lets the data contract serializer restore the token.
            private set
            {
                _connectionToken = value;
            }
        }

        /// <summary>
        /// Property to tell the printer service that our apps PICL initialization is in process
        /// </summary>
        public bool AppIniting
        {
            get;
            set;
        }

        public int ActiveConnections { get; set; }

        public byte[] SessionOwnershipGuidAsBytes()
        {
            return SessionOwnershipGuid.ToByteArray();
        }

        /// <summary>
        /// Returns the 16 GUID bytes followed by one extra byte. That byte is 1 only if AppIniting
        /// was set, and the flag is then cleared, so a second call returns a trailing 0 until
        /// AppIniting is set again.
        /// </summary>
        public byte[] SessionOwnershipGuidAsBytesWithPrinterExtension()
        {
            byte[] sessionBytes = SessionOwnershipGuidAsBytes();
            byte[] result = new byte[sessionBytes.Length + 1];
            Array.Copy(sessionBytes, result, sessionBytes.Length);            
            if(AppIniting)
            {                
                result[sessionBytes.Length] = 1;
                AppIniting = false;
            }

            return result;
        }
    }
}
