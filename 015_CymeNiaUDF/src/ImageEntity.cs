/*
 * Represents a placed image. The full-color bitmap lives in the owner design's image store under
 * an MD5-based key, and the entity holds only that key, its size settings and its data-binding
 * fields. Load hashes the raw bytes and decodes them through ValidateImageData, reusing a stored
 * bitmap when the key already exists. It then records the image's size, which SizeType and
 * SetBoundsToFitImage use to shape the entity's bounds. GetBitmapImage returns either the stored
 * full-color image or a mono image built in two cached stages: a black-and-white image keyed by
 * the processing settings, then a colored one keyed also by ribbon and tape colors. Serialization
 * writes the key rather than the pixels, and older files that carry inline image bytes are
 * re-hashed and stored on read.
 */
using static CymeNia.Common.DI;
using System;
using System.Collections.Generic;
using System.Drawing;
using CymeNia.UDF.Entities;
using System.IO;
using System.Security.Cryptography;
using CymeNia.UDF.Extensions;
using System.Text;
using ImageProcessing;

namespace CymeNia.UDF
{
    [Serializable]
    public class ImageEntity : EntityWithDynamicProperties, IImageStorageReferences, IDataBoundEntity
    {
        #region struct

        /// <summary>
        /// Pairs the monochromization mode with the numeric processing settings, so both are read
        /// from dynamic properties in one pass and handed on together.
        /// </summary>
        private struct ImageParametersType
        {
            public MonochromizationMode MonochromizationMode;
            public ImageProcessParameters ImageProcessParameters;
        }
        #endregion
        #region "members"

        /// <summary>
        /// Prefix of black-and-white cache keys; GetBlackWhiteHash appends the full-color key and
        /// every processing setting to it.
        /// </summary>
        private const string _blackAndWhiteImageKeyPrefix = "BWImage_";
        /// <summary>
        /// One MD5 instance shared by all image entities, used only by GetFullColorHash.
        /// </summary>
        private static readonly MD5 _md5Hash = MD5.Create();
        private bool m_isLoaded;
        /// <summary>
        /// Key of the full-color image in the owner design's store. It is null until an image is
        /// loaded or read, Clear sets it back to null, and clones share it, so they resolve to the
        /// same stored bitmap.
        /// </summary>
        private string _fullColorImageHashCode;
        /// <summary>
        /// Cache of derived black-and-white and mono images, resolved from the container when the
        /// entity is created; its keys are built from the full-color key plus the render settings.
        /// </summary>
        private readonly IImageCache<IBitmapImage> _imageCache = Container.GetInstance<IImageCache<IBitmapImage>>();
        private SizingType m_sizeType = SizingType.AllowSizing;
        private string m_filePath = String.Empty;
        private bool m_monochormizeImage = true;
        /// <summary>
        /// Image size taken as pixel count divided by DPI, e.g. 600 pixels at 300 DPI gives 2; zero
        /// means no size is known, and SetBoundsToFitImage then leaves the bounds alone.
        /// </summary>
        private double m_originalBitmapWidth = 0;
        private double m_originalBitmapHeight = 0;
        /// <summary>
        /// While true, the next full-color GetBitmapImage recomputes the original size from the
        /// stored bitmap and raises Height and Width changes; it starts true and Clear sets it
        /// back.
        /// </summary>
        private bool _requireImageReload = true;
        private bool _isUnique;
        /// <summary>
        /// Null until IsLegacyMonoImage is first read; the computed answer is then kept for the
        /// life of the entity.
        /// </summary>
        private bool? _isLegacyMonoImage;


        #endregion

        #region "ctor"
        public ImageEntity()
            : base()
        {
            m_typeId = new Guid("006A4243-C44E-47d3-86E4-690ADD99A87E");
            m_shapeTypeId = new Guid("006A4243-C44E-47d3-86E4-690ADD99A87E");
            m_backColor = Color.FromArgb(255, 255, 255, 255);

            // Guid.Empty and -1 mark the entity as unbound; IsDataBound looks only at
            // DataSchemeId.
            DataSchemeId = Guid.Empty;
            DataColumn = -1;
            DataRow = -1;
            ColumnFormatIndex = -1;
        }
        #endregion

        /// <summary>
        /// Runs after runtime deserialization and sets the type id to the same value the
        /// constructor uses.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializedAttribute]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            m_typeId = new Guid("006A4243-C44E-47d3-86E4-690ADD99A87E");
        }

        #region "properties"

        public SizingType SizeType
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_sizeType;
                }
            }
            set
            {
                lock (m_lockObj)
                {

                    // Only a real change resizes and notifies; assigning the current value does
                    // nothing.
                    if (value != m_sizeType)
                    {
                        m_sizeType = value;

                        // KeepOriginalSize writes the image's own size straight into the bound
                        // fields, and AllowSizing trims the current box to the image's aspect
                        // ratio; any other mode changes only the stored mode.
                        if (this.m_sizeType == SizingType.KeepOriginalSize)
                        {
                            m_height = this.m_originalBitmapHeight;
                            m_width = this.m_originalBitmapWidth;
                        }
                        else if (this.m_sizeType == SizingType.AllowSizing)
                        {
                            SetBoundsToFitImage();
                        }

                        NotifyPropertyChanged("SizeType");
                    }

                }
            }
        }
        public string FilePath
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_filePath;
                }
            }
            set { m_filePath = value; }
        }

        public bool MonochormizeImage
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_monochormizeImage;
                }
            }
            set
            {
                lock (m_lockObj)
                {

                    if (value != m_monochormizeImage)
                    {
                        m_monochormizeImage = value;
                        NotifyPropertyChanged("MonochormizeImage");
                    }
                }
            }
        }

        public double OriginalBitmapWidth
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_originalBitmapWidth;
                }
            }
        }

        public double OriginalBitmapHeight
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_originalBitmapHeight;
                }
            }
        }
        public bool IsLoaded
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_isLoaded;
                }
            }


        }

        /// <summary>
        /// Empty means the owner design holds no image under the current key.
        /// </summary>
        public bool IsEmpty => !ParentRegion.OwnerDesign.HasImage(_fullColorImageHashCode);

        /// <summary>
        /// Builds a fresh settings pair on every read: AlgorithmC with default parameters, each
        /// overridden only when its dynamic property exists. A stored mode name that the
        /// case-insensitive Enum.TryParse rejects leaves AlgorithmC in place.
        /// </summary>
        private ImageParametersType ImageProcessParameters
        {
            get
            {
                var pParams = new ImageParametersType
                {
                    MonochromizationMode = MonochromizationMode.AlgorithmC,                    
                    ImageProcessParameters = new ImageProcessParameters()
                };

                if (ContainsStringPropertyKey(ImageEntityExtensions.CSelectedMonochromizationModePropertyKey))
                {
                    if (Enum.TryParse(ImageEntityExtensions.GetSelectedAlgoForImage(this), true, out MonochromizationMode mode))
                        pParams.MonochromizationMode = mode;
                }

                if (ContainsDoublePropertyKey(ImageEntityExtensions.CBrightnessFactorPropertyKey))
                    pParams.ImageProcessParameters.BrightnessThreshold = ImageEntityExtensions.GetBrightnessFactor(this);
                if (ContainsDoublePropertyKey(ImageEntityExtensions.CContrastFactorPropertyKey))
                    pParams.ImageProcessParameters.ContrastThreshold = ImageEntityExtensions.GetContrastFactor(this);
                if (ContainsDoublePropertyKey("BinaryThresholdFactor"))
                    pParams.ImageProcessParameters.BlackWhiteThreshold = ImageEntityExtensions.GetBinaryThresholdFactor(this);                

                return pParams;
            }
        }

        public bool IsLegacyMonoImage
        {
            get
            {
                // Legacy when no mode property is present or it holds the name Legacy; a stored
                // AlgorithmC, for example, gives false.
                if (_isLegacyMonoImage == null)
                {
                    _isLegacyMonoImage = !ContainsStringPropertyKey(ImageEntityExtensions.CSelectedMonochromizationModePropertyKey) ||
                    GetStringProperty(ImageEntityExtensions.CSelectedMonochromizationModePropertyKey) == MonochromizationMode.Legacy.ToString();
                }

                return _isLegacyMonoImage.Value;
            }
        }

        #endregion

        #region "methods"

        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);
            ImageEntity clone = destination as ImageEntity;
            if (clone != null)
            {
                // The original size fields are copied first, because the property may resize the
                // clone from them on a change.
                clone.m_originalBitmapWidth = OriginalBitmapWidth;
                clone.m_originalBitmapHeight = OriginalBitmapHeight;
                clone.SizeType = SizeType;
                clone.m_filePath = new String(m_filePath.ToCharArray());
                clone.MonochormizeImage = MonochormizeImage;
                clone.m_isLoaded = m_isLoaded;
                // Sharing the key means both entities read the same bitmap from the design's
                // store.
                clone._fullColorImageHashCode = _fullColorImageHashCode;
                // Binding fields are copied only from a bound source; an unbound source leaves the
                // clone at its constructor defaults.
                if (IsDataBound)
                {
                    clone.DataSchemeId = DataSchemeId;
                    clone.DataColumn = DataColumn;
                    clone.DataRow = DataRow;
                    clone.ColumnFormatIndex = ColumnFormatIndex;
                }
            }
        }

        public override EntityBase Clone()
        {
            // The lock keeps the source fields steady while CopyFields reads them.
            lock (m_lockObj)
            {
                ImageEntity entity = new ImageEntity();
                CopyFields(entity);
                return entity;
            }
        }

        /// <summary>
        /// Returns the entity to its unloaded state. Only this entity's reference is dropped; the
        /// bitmap stays in the owner design's store under its old key.
        /// </summary>
        public void Clear()
        {
            _fullColorImageHashCode = null;
            _requireImageReload = true;
            m_filePath = String.Empty;
            m_originalBitmapWidth = 0;
            m_originalBitmapHeight = 0;
            m_isLoaded = false;
        }

        /// <exception cref="System.ArgumentNullException"></exception>
        public void Load(Byte[] imageData, String path)
        {
            if (imageData == null)
            {
                throw new ArgumentNullException("imageData");
            }

           // The key is set before ValidateImageData, so bytes already stored under the same hash
           // reuse that bitmap instead of being decoded again.
           _fullColorImageHashCode = GetFullColorHash(imageData); 

            IBitmapImage bmp = ValidateImageData(imageData);

            if (bmp != null)
            {
                // Pixel size over DPI gives the original size, e.g. 1200 x 600 pixels at 300 DPI
                // gives a width of 4 and a height of 2.
                m_originalBitmapHeight = bmp.PixelHeight / bmp.DpiY;
                m_originalBitmapWidth = bmp.PixelWidth / bmp.DpiX;
            }

            m_filePath = path;

            ParentRegion.OwnerDesign.AddImage(_fullColorImageHashCode, bmp);

            // Loaded only when bytes were present and an image came back; an empty array leaves
            // IsLoaded false.
            if (imageData.Length != 0 && bmp != null)
            {
                m_isLoaded = true;
            }
        }

        /// <summary>
        /// Throws on null and returns null for an empty array. Otherwise it returns the stored
        /// bitmap for the current key if the design has one, or decodes the bytes; a decoded image
        /// is returned but not stored, and Load stores it.
        /// </summary>
        public IBitmapImage ValidateImageData(Byte[] imageData)
        {
            if (imageData == null)
            {
                throw new ArgumentNullException("imageData");
            }

            if (imageData.Length == 0)
            {
                return null;
            }

            IBitmapImage image = null;

            if (!String.IsNullOrWhiteSpace(_fullColorImageHashCode))
            {
                image = ParentRegion.OwnerDesign.GetBitmapImage(_fullColorImageHashCode);
            }

            if (image == null)
            {
                image = Container.GetInstance<IBitmapImage>();
                var device = Container.GetInstance<SharedCommonUtilities.IDevice>();

                using (var stream = new MemoryStream(imageData))
                {
                    // The decode target is the entity size times the display DPI, e.g. a Width of
                    // 2 at 96 DPI asks for 192 pixels across.
                    image.LoadBitmap(stream, (int)(Width * device.Display.Xdpi), (int)(Height * device.Display.Ydpi));
                }
            }

            return image;
        }

        /// <summary>
        /// Shrinks one side of the current box so it matches the image's aspect ratio and centers
        /// the image along that side; the box never grows.
        /// </summary>
        public void SetBoundsToFitImage()
        {
            double height, width;

            double top = Position.Y;
            double left = Position.X;

            // With no known image size (below Single.Epsilon on either side) the current bounds
            // are kept.
            if (Math.Abs(OriginalBitmapHeight) < Single.Epsilon || Math.Abs(OriginalBitmapWidth) < Single.Epsilon)
            {
                width = Width;
                height = Height;
            }
            else if (((Width * OriginalBitmapHeight) / OriginalBitmapWidth < Height))
            {
                height = Width * OriginalBitmapHeight / OriginalBitmapWidth;
                width = Width;
                top = top + (Height - height) / 2;
            }
            else
            {
                // The image is relatively taller than the box, so width shrinks and left moves
                // right by half the removed width.
                width = Height * OriginalBitmapWidth / OriginalBitmapHeight;
                height = Height;
                left = left + (Width - width) / 2;
            }

            Width = width;
            Height = height;
            Position = new PointF((float)left, (float)top);
        }

        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            base.Resize(horizontalFactor, verticalFactor);
        }

        /// <summary>
        /// The mono path needs both colors and throws ArgumentNullException if either is missing;
        /// the full-color path returns the stored bitmap, or null when the key has none.
        /// </summary>
        public IBitmapImage GetBitmapImage(Boolean getMonoImage, Color? ribbonColor = null, Color? tapeColor = null)
        {
            IBitmapImage image = null;

            if (getMonoImage)
            {
                if (!ribbonColor.HasValue)
                    throw new ArgumentNullException("ribbonColor");
                if (!tapeColor.HasValue)
                    throw new ArgumentNullException("tapeColor");

                image = this.GetMonoImage(ribbonColor.Value, tapeColor.Value);
            }
            else
            {
                image = ParentRegion.OwnerDesign.GetBitmapImage(_fullColorImageHashCode);

                // The first full-color fetch after construction or Clear refreshes the original
                // size from the stored bitmap and tells listeners that Height and Width may have
                // changed; later fetches skip this.
                if (image != null
                    && _requireImageReload)
                {
                    m_originalBitmapHeight = image.PixelHeight / image.DpiY;
                    m_originalBitmapWidth = image.PixelWidth / image.DpiX;

                    NotifyPropertyChanged("Height");
                    NotifyPropertyChanged("Width");
                    _requireImageReload = false;
                }
            }

            return image;
        }

        /// <summary>
        /// Asks a fresh container-provided image object whether the file's format is supported.
        /// </summary>
        public static bool IsValidFile(String filePath)
        {
            return Container.GetInstance<IBitmapImage>().IsSupportedFileFormat(filePath);
        }

        #region [helper methods]

        /// <summary>
        /// Base64 of the 16-byte MD5 digest, a 24-character key; identical bytes always yield the
        /// same key.
        /// </summary>
        private static String GetFullColorHash(Byte[] input)
        {
            Byte[] hash = _md5Hash.ComputeHash(input);

            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Every setting that changes the black-and-white result is part of the key. Changing any
        /// one of them misses the cache and renders anew, rather than returning an image made with
        /// the old settings.
        /// </summary>
        private String GetBlackWhiteHash()
        {
            var pParams = this.ImageProcessParameters;

            StringBuilder builder = new StringBuilder(_blackAndWhiteImageKeyPrefix + _fullColorImageHashCode);

            // Parts are appended with no separators: the prefix, the full-color key, then the
            // mode:, bright:, cont: and thresh: values in that order.
            builder.Append($"mode:{pParams.MonochromizationMode}");
            builder.Append($"bright:{pParams.ImageProcessParameters.BrightnessThreshold}");
            builder.Append($"cont:{pParams.ImageProcessParameters.ContrastThreshold}");
            builder.Append($"thresh:{pParams.ImageProcessParameters.BlackWhiteThreshold}");

            return builder.ToString();
        }

        /// <summary>
        /// Adds the two colors' ToString text, so each ribbon and tape pair gets its own cache
        /// entry on top of the same black-and-white key.
        /// </summary>
        private String GetMonoHash(Color ribbonColor, Color tapeColor)
        {
            String key = this.GetBlackWhiteHash() + ribbonColor.ToString() + tapeColor.ToString();

            return key;
        }

        /// <summary>
        /// Second cache stage: a miss builds the mono image from the cached black-and-white image,
        /// using the legacy or current coloring to match IsLegacyMonoImage. The result is stored
        /// under the color-specific key.
        /// </summary>
        private IBitmapImage GetMonoImage(Color ribbonColor, Color tapeColor)
        {
            var key = this.GetMonoHash(ribbonColor, tapeColor);

            if (this._imageCache.HasImage(key))
                return this._imageCache.GetImage(key);

            IBitmapImage blackAndWhiteImage = this.GetBlackWhiteImage();
            BitmapMonochromizerBase monochromizer = Container.GetInstance<BitmapMonochromizerBase>();
            var img = IsLegacyMonoImage ?
                monochromizer.GetLegacyMonoImage(blackAndWhiteImage, ribbonColor, tapeColor) :
                    monochromizer.GetMonoImage(blackAndWhiteImage, ribbonColor, tapeColor);
            this._imageCache.AddImage(key, img);

            return img;
        }

        private IBitmapImage GetBlackWhiteImage()
        {
            var key = this.GetBlackWhiteHash();
            
            if (this._imageCache.HasImage(key))
                return this._imageCache.GetImage(key);

            BitmapMonochromizerBase monochromizer = Container.GetInstance<BitmapMonochromizerBase>();

            IBitmapImage image;

            // Legacy images are rendered without the processing settings; the other path sets the
            // monochromizer's parameters and mode before the render call.
            if (IsLegacyMonoImage)
            {
                image = monochromizer.GetLegacyBlackAndWhiteImage(this.ParentRegion.OwnerDesign.GetBitmapImage(this._fullColorImageHashCode));
            }
            else
            {
                monochromizer.ProcessParameters = this.ImageProcessParameters.ImageProcessParameters;
                monochromizer.Mode = this.ImageProcessParameters.MonochromizationMode;

                image = monochromizer.GetBlackAndWhiteImage(this.ParentRegion.OwnerDesign.GetBitmapImage(this._fullColorImageHashCode));
            }

            this._imageCache.AddImage(key, image);

            return image;
        }
        #endregion

        #region IUdfSerializable
        /// <summary>
        /// Reads fields in exactly the order Serialize writes them, with schema-version gates for
        /// older layouts.
        /// </summary>
        override public void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
            m_sizeType = (SizingType)reader.ReadInt32();
            m_filePath = reader.ReadString();
            m_monochormizeImage = reader.ReadBoolean();
            m_originalBitmapWidth = reader.ReadDouble();
            m_originalBitmapHeight = reader.ReadDouble();

            // Files at schema 49 or older carry the image bytes inline; newer ones carry only the
            // key.
            if (fileContext.UdfSchemaVersion <= IdsCommonUtiltiies.SchemaVersion49)
            {
                using (var imageStream = reader.ReadMemoryStream())
                {
                    // The hash is computed from the inline bytes, and the stream is stored under it.
                    // An empty stream stores no image, as Load does for empty data.
                    if (imageStream.Length > 0)
                    {
                        _fullColorImageHashCode = GetFullColorHash(imageStream.ToArray());
                        this.ParentRegion.OwnerDesign.AddImage(_fullColorImageHashCode, imageStream);
                    }
                }
            }
            else
            {
                _fullColorImageHashCode = reader.ReadString();
            }

            // Fields added in schemas 51 and 53 are read only when present. Older files keep the
            // constructor defaults, so they load unbound and with IsUnique false.
            if (fileContext.UdfSchemaVersion >= IdsCommonUtiltiies.SchemaVersion51)
            {
                this.DataSchemeId = reader.ReadGuid();
                this.DataColumn = reader.ReadInt32();
                this.DataRow = reader.ReadInt32();
                this.ColumnFormatIndex = reader.ReadInt32();
            }
            if (fileContext.UdfSchemaVersion >= IdsCommonUtiltiies.SchemaVersion53)
            {
                this.IsUnique = reader.ReadBoolean();
            }

        }
        /// <summary>
        /// Always writes the newest layout: the key instead of image bytes, followed by the binding
        /// fields and IsUnique, matching what Deserialize reads for schema 53 and later.
        /// </summary>
        override public void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            writer.Write((int)m_sizeType);
            writer.Write(m_filePath);
            writer.Write(m_monochormizeImage);
            writer.Write(m_originalBitmapWidth);
            writer.Write(m_originalBitmapHeight);
            writer.Write(_fullColorImageHashCode);

            writer.Write(this.DataSchemeId);
            writer.Write(this.DataColumn);
            writer.Write(this.DataRow);
            writer.Write(this.ColumnFormatIndex);
            writer.Write(this.IsUnique);
        }

        #endregion

        /// <summary>
        /// Reports the single store key this entity uses; it is null when nothing is loaded.
        /// </summary>
        public IEnumerable<String> GetHashes()
        {
            yield return _fullColorImageHashCode;
        }

        #region IDataBoundEntity

        public override bool SupportsDataBinding
        {
            get { return true; }
        }

        /// <summary>
        /// Bound exactly when DataSchemeId is not Guid.Empty; row and column are not checked.
        /// </summary>
        public bool IsDataBound
        {
            get
            {
                if (this.DataSchemeId == Guid.Empty)
                    return false;
                else
                    return true;
            }
        }

        public Guid DataSchemeId
        {
            get;
            set;
        }

        public int DataColumn
        {
            get;
            set;
        }

        public int DataRow
        {
            get;
            set;
        }

        public int ColumnFormatIndex
        {
            get;
            set;
        }

        public void SetValueFromData(RichTextDocument data)
        {
            // images are read only, for now at least
        }

        public void SetValueToData()
        {
            // images are read only, for now at least
        }

        /// <summary>
        /// Returns the scheme, column and row to their unbound constructor values.
        /// </summary>
        public void Unbind()
        {
            this.DataSchemeId = Guid.Empty;
            this.DataColumn = -1;
            this.DataRow = -1;
        }
        public bool IsUnique
        {
            get
            {
                lock(m_lockObj)
                {
                    return _isUnique;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    // Notifies only on an actual change.
                    if(_isUnique != value)
                    {
                        _isUnique = value;
                        NotifyPropertyChanged("IsUnique");
                    }
                }
            }
        }

        #endregion


        #endregion
    }
}
