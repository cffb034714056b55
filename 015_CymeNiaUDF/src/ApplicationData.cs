using System;
using System.Collections.Generic;
using System.IO;

namespace CymeNia.UDF
{
    /// <summary>
    /// Represents an object that can be stored on data in the context of a Design.
    /// </summary>
    public class ApplicationData : IUdfSerializable
    {
        #region Construction

        /// <summary>
        /// Protected so outside code goes through CreateInstance, which prefers a registered
        /// factory.
        /// </summary>
        protected ApplicationData(Guid id)
        {
            this.ID = id;
        }

        #endregion

        #region Public Properties

        public Guid ID { get; private set; }
        public string TypeInformation { get; set; }

        //Need to persist and load DataStream in order to persist custom properties, e.g. Barcode Validation, but cannot assume DataStream will be loaded by default.
        private MemoryStream DataStream { get; set; }

        #endregion

        #region Public Methods

        #region Factory Registration & Creation

        /// <summary>
        /// Keyed by data id; every access locks this dictionary, since registration and creation
        /// may run on different threads.
        /// </summary>
        private static IDictionary<Guid, ApplicationDataFactory> factories =
            new Dictionary<Guid, ApplicationDataFactory>();

        public static void RegisterApplicationDataFactory(ApplicationDataFactory factory)
        {
            lock (factories)
            {
                // A later registration for the same id replaces the earlier one rather than
                // throwing.
                if (factories.ContainsKey(factory.DataId))
                {
                    factories[factory.DataId] = factory;
                }
                else
                {
                    factories.Add(factory.DataId, factory);
                }
            }
        }

        public static ApplicationData CreateInstance(Guid applicationDataId)
        {
            lock (factories)
            {
                ApplicationDataFactory factory;

                if (factories.TryGetValue(applicationDataId, out factory))
                {
                    return factory.Create();
                }
                else
                {
                    // Unknown ids still yield a plain instance, so data saved by an unregistered
                    // type keeps its id and type string through a load.
                    return new ApplicationData(applicationDataId);
                }
            }
        }

        #endregion

        #endregion

        #region IUdfSerializable Members

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            this.ID = reader.ReadGuid();
            this.TypeInformation = reader.ReadString();

            // The length precedes the payload; zero means no stream follows, matching Serialize.
            long length = reader.ReadInt64();

            // Any stream from an earlier load is dropped so stale custom data is not saved back.
            if (DataStream != null) DataStream.Dispose();
            DataStream = null;
            if (length > 0)
            {
                DataStream = reader.ReadMemoryStream();
                // Rewinds so the derived class reads from the start of the payload.
                DataStream.Seek(0, SeekOrigin.Begin);
                this.InitializeFromStream(DataStream, context);
            }
            
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(this.ID);
            writer.Write(this.TypeInformation);

            if (DataStream == null)
            {
                DataStream = new MemoryStream();
            }

            DataStream.Seek(0, System.IO.SeekOrigin.Begin);
            this.SaveToStream(this.DataStream, context);
            // A save that writes something ends the payload there, so bytes left over from a
            // longer earlier save or load are not counted in Length. A save that writes nothing
            // (a type with no registered factory) keeps the payload as it was loaded.
            if (DataStream.Position > 0) DataStream.SetLength(DataStream.Position);
            // An empty stream writes length 0 and no payload, which Deserialize reads back as no
            // data.
            long msLength = this.DataStream.Length;
            writer.Write(msLength);

            if (msLength > 0)
            {
                this.DataStream.Seek(0, System.IO.SeekOrigin.Begin);
                writer.Write(this.DataStream);
            }
        }

        #endregion

        #region Protected and Private Methods

        /// <summary>
        /// Default to no-op if not overridden by derived class.
        /// </summary>
        protected virtual void InitializeFromStream(Stream stream, UdfSerializationContext context)
        {
        }

        /// <summary>
        /// Default to no-op if not overridden by derived class.
        /// </summary>
        protected virtual void SaveToStream(Stream stream, UdfSerializationContext context)
        {
        }

        #endregion
    }

    /// <summary>
    /// Factory class for ApplicationData objects.
    /// </summary>
    public abstract class ApplicationDataFactory
    {
        /// <summary>
        /// Must be valid for the product.  For example, Guid of barcode validation stout code for that product.
        /// </summary>
        public abstract Guid DataId
        {
            get;
        }

        public abstract ApplicationData Create();
    }

    /// <summary>
    /// This class stores the data related to the status of a barcode.
    /// </summary>
    public class BarcodeStatus
    {
        private bool validBarcode;
        private Exception exception;

        /// <summary>
        /// Virtual accessors let derived status types compute validity and messages differently;
        /// ValidBarcode goes through IsValidBarcode.
        /// </summary>
        public virtual bool IsValidBarcode()
        {
            return validBarcode;
        }
        public bool ValidBarcode { get { return IsValidBarcode(); } }

        public virtual void SetIsValidBarcode(bool validBarcode)
        {
            this.validBarcode = validBarcode;
        }

        public virtual Exception GetException()
        {
            return exception;
        }

        public virtual void SetException(Exception exception)
        {
            this.exception = exception;
        }

        /// <summary>
        /// Returns an empty string, not null, when no exception was set.
        /// </summary>
        public virtual string GetMessage()
        {
            if (exception != null)
            {
                return exception.Message;
            }
            else
                return String.Empty;
        }
    }
}
