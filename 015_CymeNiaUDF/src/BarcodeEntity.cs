using System;
using System.Drawing;
using System.Runtime.Serialization;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;

namespace CymeNia.UDF
{
	/// <summary>
	/// Data/model class representing the contents of a BarcodeEntity on a label or message.
	/// </summary>
	public class BarcodeEntity 	: EntityWithDynamicProperties, IEntitySupportsText, ISupportFont, IDataBoundEntity
	{
		/// <summary>
		/// The default value for new barcode entities.
		/// </summary>
		public static readonly string DefaultBarcodeValue = "123";

		private const double DensityMinimumDefault = 0.001;

		private const double DensityMinimumForQR = 0.0001;

		public const double DensityMaximum = 1.0;

		private bool isUnique;

		/// <summary>
		/// Constructor for BarcodeEntity
		/// </summary>
		public BarcodeEntity()
		{
			// This type id is also reapplied after deserialization.
			m_typeId = new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262");
			m_shapeTypeId = new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262");
			DataSchemeId = Guid.Empty;
			DataColumn = -1;
			DataRow = -1;
			IsUnique = false;
		}

		#region Properties
		/// <summary>
		/// Font Object
		/// </summary>
		public UdfFont Font
		{
			get
			{
				lock (m_lockObj)
				{
					return m_font;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_font = value;
					NotifyPropertyChanged("Font");
				}
			}
		}

		/// <summary>
		/// Value to be displayed by the barcode
		/// </summary>
		public string Value
		{
			get
			{
				lock (m_lockObj)
				{
					return m_value;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_value = value;
					NotifyPropertyChanged("Value");
				}
			}
		}

		public object ValueAsObject
		{
			get
			{
				return Value;
			}
			set
			{
				// Any non-string object, as well as null, sets Value to null.
				Value = value as string;
			}
		}
		

		/// <summary>
		/// The type of the barcode being represented.
		/// </summary>
		public BarcodeType BarcodeType
		{
			get
			{
				lock (m_lockObj)
				{
					return m_barcodeType;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_barcodeType = value;
					NotifyPropertyChanged("BarcodeType");
				}
			}
		}

		/// <summary>
		/// The density of the barcode.  The density of the barcode represents how flat the bars are.
		/// </summary>
		public double Density
		{
			get
			{
				lock (m_lockObj)
				{
					return m_density;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					// An out-of-range value is ignored without an error or a change notification,
					// and the previous density is kept. The lower bound depends on BarcodeType
					// (0.0001 for QR, otherwise 0.001), and the upper bound is 1.0.
					if (value > DensityMaximum || value < GetDensityMinimumByBarcodeType(BarcodeType))
					{
						return;
					}

					m_density = value;
					NotifyPropertyChanged("Density");
				}
			}
		}

		/// <summary>
		/// The ratio of wide elements to narrow elements for 2 and 5 interleaved barcodes
		/// </summary>
		public double Ratio
		{
			get
			{
				lock (m_lockObj)
				{
					return m_ratio;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_ratio = value;
					NotifyPropertyChanged("Ratio");
				}
			}
		}

		/// <summary>
		/// The Width to Height ratio of the barcode.  
		/// It helps to keep barcode squarish when barcode magnification changed.
		/// </summary>
		public double XYRatio
		{
			get
			{
				lock (m_lockObj)
				{
					return m_xyRatio;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_xyRatio = value;
					NotifyPropertyChanged("XYRatio");
				}
			}
		}

		/// <summary>
		/// The check digit algorithm used in conjunction with certain barcode types.
		/// </summary>
		public CheckDigitAlgorithm CheckDigitAlgorithm
		{
			get
			{
				lock (m_lockObj)
				{
					return m_checkDigitAlgorithm;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_checkDigitAlgorithm = value;
					NotifyPropertyChanged("CheckDigitAlgorithm");
				}
			}
		}

		/// <summary>
		/// The location of the human readable text to accompany the barcode.
		/// </summary>
		public PositionPoint HumanReadableLocation
		{
			get
			{
				lock (m_lockObj)
				{
					return m_humanReadableLocation;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_humanReadableLocation = value;
					NotifyPropertyChanged("HumanReadableLocation");
				}
			}
		}

		/// <summary>
		/// The error correction algorithm used by DataMatrix barcodes
		/// </summary>
		public DmxErrorCorrection DmxErrorCorrection
		{
			get
			{
				lock (m_lockObj)
				{
					return m_dmxErrorCorrection;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_dmxErrorCorrection = value;
					NotifyPropertyChanged("DmxErrorCorrection");
				}
			}
		}

        

        /// <summary>
        /// The error correction algorithm used by QR barcodes
        /// </summary>
        public QRErrorCorrection QRErrorCorrection
        {
            get
            {
                lock (m_lockObj)
                {
                    // The field is reset on every read. The value lives only in the dynamic string
                    // properties, and Q is returned when no key has been stored. Enum.Parse throws
                    // if the stored text is not a QRErrorCorrection name.
                    m_qrErrorCorrection = QRErrorCorrection.Q;
                    if (ContainsStringPropertyKey("QRErrorCorrection"))
                    {
                        m_qrErrorCorrection = (QRErrorCorrection)Enum.Parse(typeof(QRErrorCorrection), GetStringProperty("QRErrorCorrection"));
                    }
                    return m_qrErrorCorrection;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    // The value is stored as its enum name in the dynamic properties rather than
                    // in m_qrErrorCorrection. This setter raises no NotifyPropertyChanged of its
                    // own.
                    SetProperty("QRErrorCorrection", value.ToString());
                }
            }
        }

		/// <summary>
		/// The shape used to draw DataMatrix barcodes
		/// </summary>
		public DmxShape DmxShape
		{
			get
			{
				lock (m_lockObj)
				{
					return m_dmxShape;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_dmxShape = value;
					NotifyPropertyChanged("DmxShape");
				}
			}
		}

        public bool IsBearerBox
        {
            get
            {
                // The value is kept in the dynamic boolean properties, and it defaults to true
                // when the key is absent. This property is read and written without taking
                // m_lockObj.
                isBearerBox = true;
                if (ContainsBooleanPropertyKey("IsBearerBox"))
                    isBearerBox = GetBoolProperty("IsBearerBox");
                return isBearerBox;
            }
            set
            {
                SetProperty("IsBearerBox", value);
            }
        }

		/// <summary>
		/// Number of rows for barcode.
		/// </summary>
		public int Rows
		{
			get
			{
				lock (m_lockObj)
				{
					return m_rows;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_rows = value;
					NotifyPropertyChanged("Rows");
				}
			}
		}

		/// <summary>
		/// Number of columns for barcode.
		/// </summary>
		public int Columns
		{
			get
			{
				lock (m_lockObj)
				{
					return m_columns;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_columns = value;
					NotifyPropertyChanged("Columns");
				}
			}
		}

		/// <summary>
		/// PDF security level for barcode.
		/// </summary>
		public int PdfSecurity
		{
			get
			{
				lock (m_lockObj)
				{
					return m_pdfSecurity;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_pdfSecurity = value;
					NotifyPropertyChanged("PdfSecurity");
				}
			}
		}

		/// <summary>
		/// Is barcode truncated or not.
		/// </summary>
		public bool Truncated
		{
			get
			{
				lock (m_lockObj)
				{
					return m_truncated;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_truncated = value;
					NotifyPropertyChanged("Truncated");
				}
			}
		}

        public bool IsFitToFrame
        {
            get
            {
                // The value is kept in the dynamic boolean properties, and it defaults to false
                // when the key is absent. This property is read and written without taking
                // m_lockObj.
                isFitToFrame = false;
                if (ContainsBooleanPropertyKey("IsFitToFrame"))
                    isFitToFrame = GetBoolProperty("IsFitToFrame");
                return isFitToFrame;
            }
            set
            {
                SetProperty("IsFitToFrame", value);
            }
        }

		/// <summary>
		/// Template for barcode.
		/// </summary>
		public string Template
		{
			get
			{
				lock (m_lockObj)
				{
					return m_template;
				}
			}
			set
			{
				lock (m_lockObj)
				{
					m_template = value;
					NotifyPropertyChanged("Template");
				}
			}
		}

        /// <summary>
        /// These Text entities are linked to this barcode
        /// and information are shown.
        /// </summary>
        /// <example>
        /// For example, text entities has rule to decode barcode if the target
        /// is barcode and it is linked. Its Value are shown as decoded
        /// value.
        /// </example>
        public System.Collections.Generic.List<Guid> HumanReadableEntities
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_HumanReadableEntities;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_HumanReadableEntities = value;
                    NotifyPropertyChanged("HumanReadableEntities");
                }
            }
        }
		#endregion Properties

		#region Inherited
		protected override void CopyFields(EntityBase destination)
		{
			base.CopyFields(destination);

			BarcodeEntity b = destination as BarcodeEntity;
			if (b != null)
			{
				// A null Font or Template is not copied, so the destination keeps whatever it
				// already holds.
				if (Font != null)
					b.Font = (UdfFont)Font.Clone();
				if (Value != null)
					b.Value = new string(this.Value.ToCharArray());
				b.BarcodeType = this.BarcodeType;
				// Density must be assigned after BarcodeType. The Density setter checks its lower
				// bound against the current BarcodeType, so a QR density below 0.001 (for example
				// 0.0005) would otherwise be dropped against the default minimum.
				b.Density = this.Density;
				b.Ratio = this.Ratio;
				b.XYRatio = this.XYRatio;
				b.CheckDigitAlgorithm = this.CheckDigitAlgorithm;
				b.HumanReadableLocation = this.HumanReadableLocation;
				b.DmxErrorCorrection = this.DmxErrorCorrection;
				// QRErrorCorrection and IsFitToFrame are copied through their dynamic-property
				// accessors. That way the destination gets its own stored key instead of relying
				// on a default.
				b.QRErrorCorrection = this.QRErrorCorrection;
				b.DmxShape = this.DmxShape;
				b.Rows = this.Rows;
				b.Columns = this.Columns;
				b.PdfSecurity = this.PdfSecurity;
				b.Truncated = this.Truncated;
				if (Template != null)
					b.Template = new string(this.Template.ToCharArray());

				// Binding fields are copied only when DataSchemeId is non-empty. Otherwise the
				// destination keeps its own values, which for Clone are the constructor's unbound
				// defaults.
				if (IsDataBound)
				{
					b.DataSchemeId = DataSchemeId;
					b.DataColumn = DataColumn;
					b.DataRow = DataRow;
					b.ColumnFormatIndex = ColumnFormatIndex;
					b.IsUnique = IsUnique;
				}
                // A new list is created, so later changes to either entity's linked ids do not
                // affect the other. The Guids themselves are value types.
                b.HumanReadableEntities = new System.Collections.Generic.List<Guid>(HumanReadableEntities);
                b.IsFitToFrame = IsFitToFrame;
			}
		}

		/// <summary>
		/// Create a new entity that is a clone of this object.
		/// </summary>
		/// <returns>A new entity object</returns>
		public override EntityBase Clone()
		{
			// The copy is taken under this entity's lock so that fields are not changed partway
			// through copying.
			lock (m_lockObj)
			{
				BarcodeEntity b = new BarcodeEntity();
				CopyFields(b);
				return b;
			}
		}

		/// <summary>
		/// Determines if TemplatePrototype has the same value as the Value of this entity
		/// </summary>
		public override bool IsTemplateEntityWithDefaultValue()
		{
			BarcodeEntity templateBarcodeEntity = TemplatePrototype as BarcodeEntity;
			if (templateBarcodeEntity != null)
			{
				// This is an ordinal string comparison, so two null values count as equal. It
				// returns false when there is no barcode template prototype.
				return templateBarcodeEntity.Value == this.Value;
			}
			return false;
		}

		/// <summary>
		/// Sets the initial state of a newly created BarcodeEntity object.  Used in constructing the object and in deserialization.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			lock (m_lockObj)
			{
				Font = new UdfFont("Arial", 12);
				Value = BarcodeEntity.DefaultBarcodeValue;
				BarcodeType = BarcodeType.Code39;
				// BarcodeType is set just above, so this 0.013 is checked against the Code39
				// minimum of 0.001 and accepted.
				Density = 0.013;
				Ratio = 2;
				XYRatio = 3;
				CheckDigitAlgorithm = CheckDigitAlgorithm.None;
				HumanReadableLocation = PositionPoint.BottomMiddle;
				DmxErrorCorrection = DmxErrorCorrection.ECC200;
				DmxShape = DmxShape.Auto;
				Rows = 0;
				Columns = 0;
				PdfSecurity = 2;
				Truncated = false;
				Template = string.Empty;
				ResizePattern = ResizeHandleType.Both;
                HumanReadableEntities = new System.Collections.Generic.List<Guid>();
                Height = 0.5; // Height is fine for both 1D and 2D barcode. User can resize it after the entity is added to PB. 
			}
		}

		/// <summary>
		/// Brute force check to see if this entity is visually the same as the compare entity
		/// </summary>
		/// <remarks>This is useful in cases where IPrintEntity.PropertiesEqual is too expensive
		/// for a given atomic control (like frequent changes of the LeaderEntity)</remarks>
		public override bool IsVisuallyEquivalent(EntityBase labelEntity)
		{
			if (!base.IsVisuallyEquivalent(labelEntity))
			{
				return false;
			}
			BarcodeEntity compareBarcodeEntity = labelEntity as BarcodeEntity;
			if (compareBarcodeEntity != null)
			{
				// A null Font or Template on either side skips that comparison rather than
				// counting as a difference.
				if (compareBarcodeEntity.Font != null &&
					this.Font != null &&
					!compareBarcodeEntity.Font.IsVisuallyEquivalent(this.Font))
				{
					return false;
				}
				if (compareBarcodeEntity.BarcodeType != this.BarcodeType)
				{
					return false;
				}
                // Density, Ratio and XYRatio are compared exactly as doubles, so values that
                // differ only by rounding after a Resize count as visually different.
                if (compareBarcodeEntity.Density != this.Density)
				{
					return false;
				}
				if (compareBarcodeEntity.Ratio != this.Ratio)
				{
					return false;
				}
				if (compareBarcodeEntity.XYRatio != this.XYRatio)
				{
					return false;
				}
				if (compareBarcodeEntity.CheckDigitAlgorithm != this.CheckDigitAlgorithm)
				{
					return false;
				}
				if (compareBarcodeEntity.HumanReadableLocation != this.HumanReadableLocation)
				{
					return false;
				}
				if (compareBarcodeEntity.DmxErrorCorrection != this.DmxErrorCorrection)
				{
					return false;
				}
                if (compareBarcodeEntity.QRErrorCorrection != this.QRErrorCorrection)
                {
                    return false;
                }
				if (compareBarcodeEntity.DmxShape != this.DmxShape)
				{
					return false;
				}
				if (compareBarcodeEntity.Rows != this.Rows)
				{
					return false;
				}
				if (compareBarcodeEntity.Columns != this.Columns)
				{
					return false;
				}
				if (compareBarcodeEntity.PdfSecurity != this.PdfSecurity)
				{
					return false;
				}
				if (compareBarcodeEntity.Truncated != this.Truncated)
				{
					return false;
				}
				if (compareBarcodeEntity.Template != null && 
					this.Template != null && compareBarcodeEntity.Template != this.Template)
				{
					return false;
				}
			}
			else
			{
				// Any entity that is not a BarcodeEntity is never visually equivalent.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Resizes this barcode entity by the factor supplied by horizontalFactor and verticalFactor
		/// </summary>
		public override void Resize(double horizontalFactor, double verticalFactor)
		{
			// Don't let a 1-D barcode be resized.
			if (BarcodeTypesInfo.IsNonResizable(this.BarcodeType))
			{
				return;
			}


			lock (m_lockObj)
			{
				// This goes through the validating setter. For example, 0.013 * 2 = 0.026 is
				// stored, but 0.6 * 2 = 1.2 exceeds DensityMaximum and is ignored, while the base
				// resize below still runs.
				Density *= horizontalFactor;
			}
			base.Resize(horizontalFactor, verticalFactor);
		}

        /// <summary>
		/// Gets a value indicating whether a control entity can
		/// be databound (be bound to a cell on a database table). 
		/// </summary>
		/// <returns>
		/// True if this control entity can be databound; otherwise false.
		/// </returns>
        public override bool SupportsDataBinding
        {
            get
            {
                return true;
            }
        }


        #endregion

        #region Serialization

        /// <summary>
        /// Deserializer for this class. 
        /// </summary>
		public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
		{
			base.Deserialize(reader, fileContext);

			// Fields are assigned directly, which bypasses the Density range check and property
			// change notifications. m_font must already be non-null, which Initialize guarantees.
			m_font.Deserialize(reader, fileContext);
			m_value = reader.ReadString();
			m_barcodeType = (BarcodeType)reader.ReadInt32();
			m_density = reader.ReadDouble();
			m_ratio = reader.ReadDouble();
			m_xyRatio = reader.ReadDouble();
			m_checkDigitAlgorithm = (CheckDigitAlgorithm)reader.ReadInt32();
			m_humanReadableLocation = (PositionPoint)reader.ReadInt32();
			m_dmxErrorCorrection = (DmxErrorCorrection)reader.ReadInt32();
			m_dmxShape = (DmxShape)reader.ReadInt32();
			m_rows = reader.ReadInt32();
			m_columns = reader.ReadInt32();
			m_pdfSecurity = reader.ReadInt32();
			m_truncated = reader.ReadBoolean();
			m_template = reader.ReadString();

			/// UDF 37 ADDITIONS
			if (fileContext.UdfSchemaVersion >= 37)
			{
				this.DataSchemeId = reader.ReadGuid();
				this.DataColumn = reader.ReadInt32();
				this.DataRow = reader.ReadInt32();
			}
			/// END UDF 37 ADDITIONS
			
			/// UDF 42 DATAMERGE ADDITIONS
			if (fileContext.UdfSchemaVersion >= 42)
			{
				this.ColumnFormatIndex = reader.ReadInt32();
			}
			/// END UDF 42 DATAMERGE ADDITIONS
		
			if (fileContext.UdfSchemaVersion >= 53)
			{
				this.IsUnique = reader.ReadBoolean();
			}
			
			if (fileContext.UdfSchemaVersion >= 60)
			{
				int count = reader.ReadInt32();
				// The list is cleared first, so loaded ids replace any that already exist instead
				// of being appended. A count of 0 leaves the list empty.
				m_HumanReadableEntities.Clear();
				for (int p = 0; p < count; p++)
				{
					Guid guid = reader.ReadGuid();
					m_HumanReadableEntities.Add(guid);
				}
			}
		}

        /// <summary>
        /// Serializer for this class. 
        /// </summary>
		public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
		{
			// The field order here must match Deserialize exactly. Every versioned block is always
			// written, so a reader at a lower schema version stops before the later fields.
			base.Serialize(writer, fileContext);

			m_font.Serialize(writer, fileContext);
			writer.Write(m_value);
			writer.Write((int)m_barcodeType);
			writer.Write(m_density);
			writer.Write(m_ratio);
			writer.Write(m_xyRatio);
			writer.Write((int)m_checkDigitAlgorithm);
			writer.Write((int)m_humanReadableLocation);
			writer.Write((int)m_dmxErrorCorrection);
			writer.Write((int)m_dmxShape);
			writer.Write(m_rows);
			writer.Write(m_columns);
			writer.Write(m_pdfSecurity);
			writer.Write(m_truncated);
			writer.Write(m_template);

			/// UDF 37 ADDITIONS
			writer.Write(DataSchemeId);
			writer.Write(DataColumn);
			writer.Write(DataRow);
			/// END UDF 37 ADDITIONS
			
			/// UDF 42 DATAMERGE ADDITIONS
			writer.Write(ColumnFormatIndex);
			/// END UDF 42 DATAMERGE ADDITIONS
			writer.Write(IsUnique);

			// The count is written first so that Deserialize knows how many Guids to read.
			writer.Write(m_HumanReadableEntities.Count);
			foreach (Guid id in m_HumanReadableEntities)
			{
				writer.Write(id);
			}
		}
		#endregion Serialization

		public  void CenterBarcodePosition()
		{
			// Only a Center rotation anchor is handled. Any other anchor is logged as a warning
			// and the position is left unchanged. Y is always preserved.
			if (RotationAnchor == PositionPoint.Center)
			{
			    RectangleF boundary = new RectangleF(Position, new SizeF((float)Width, (float)Height));
			    PointF center = boundary.GetCenter();
			    Position = new PointF((float)(center.X - (Width / 2.0)), Position.Y);
			}
			else
			{
			    ProxyLogger.Instance.Warn(this.GetType(),
			        $"{nameof(BarcodeEntity)} {nameof(CenterBarcodePosition)}() doesn't support RotationAnchor = {RotationAnchor.ToString()}.");
			}
		}

        /// <summary>
        /// Static method to initial minimum density based on barcode type
        /// </summary>
        /// <param name="barcodeType">input barcode type.</param>
        /// <returns>minimum density for Barcode</returns>
        public static double GetDensityMinimumByBarcodeType(BarcodeType? barcodeType)
        {
            // A null type, like any type other than QR, gets the default minimum of 0.001.
            return barcodeType == BarcodeType.QR ? BarcodeEntity.DensityMinimumForQR : DensityMinimumDefault;
        }

		public UdfFont GetFont()
		{
			return Font;
		}

		#region private

		/// <summary>
		/// Clean up after deserialization.
		/// </summary>
		[OnDeserialized]
		private void OnDeserializedMethod(StreamingContext context)
		{
			// This restores the type id after deserialization, since the constructor's assignment
			// is not relied on for that path.
			m_typeId = new Guid("9CA4BBBE-7CF5-441B-984D-BF378F122262");
		}

        public bool IsDataBound
        {
            get
            {
                // Binding status depends only on DataSchemeId. Column and row are not consulted,
                // so Unbind only needs to clear the scheme for this to return false.
                if (DataSchemeId == Guid.Empty)
				{
                    return false;
				}
				else
				{
					return true;
				}
            }
        }

        public Guid DataSchemeId { get; set; }
        public int DataColumn { get; set; }
        public int DataRow { get; set; }
		public int ColumnFormatIndex { get; set; }

        public bool IsUnique
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return isUnique;
                }
            }
            set
            {
                lock (this.m_lockObj)
                {
                    // Notification is raised only on an actual change, so assigning the same value
                    // is silent.
                    if (isUnique != value)
                    {
                        isUnique = value;
                        NotifyPropertyChanged("IsUnique");
                    }
                }
            }
        }

        public void SetValueFromData(RichTextDocument data)
        {
            // Only the plain text of the record is taken, and any formatting in the document is
            // discarded.
            Value = data.Text;
        }

        public void SetValueToData()
        {
            if (IsDataBound == false)
                return;

            RichTextDocument document = new RichTextDocument();
            document.Text = Value;
            // This is reached only when bound, and ParentRegion and its OwnerDesign must then be
            // non-null. The value is wrapped as plain text in a RichTextDocument.
            ParentRegion.OwnerDesign.SetRecordValue(DataSchemeId, DataColumn, DataRow, document);
        }

        public void Unbind()
        {
            // These are the same unbound values the constructor sets.
            DataSchemeId = Guid.Empty;
            DataColumn = -1;
            DataRow = -1;
        }

    	#endregion private

		#region Data

		private UdfFont m_font;
		private string m_value;
		private BarcodeType m_barcodeType;
		private double m_density;
		private double m_ratio;
		private double m_xyRatio;
		private CheckDigitAlgorithm m_checkDigitAlgorithm;
		private PositionPoint m_humanReadableLocation;
		private DmxErrorCorrection m_dmxErrorCorrection;
        private QRErrorCorrection m_qrErrorCorrection;
		private DmxShape m_dmxShape;
        private bool isBearerBox;
		private int m_rows;
		private int m_columns;
		private int m_pdfSecurity;
        private bool m_truncated;
        private bool isFitToFrame;
		private string m_template;
        // The TextEntity's Guid are stored
        private System.Collections.Generic.List<Guid> m_HumanReadableEntities = new System.Collections.Generic.List<Guid>();

		#endregion Data
	}
}
