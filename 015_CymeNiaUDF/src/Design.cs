using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CymeNia.UDF.Databinding;
using static CymeNia.Common.DI;

namespace CymeNia.UDF
{
    /// <summary>
    /// A label design: its sides (regions), the template regions its labels are filled from, the
    /// data schemes its entities are bound to, the images they show and the data other modules
    /// keep with it. UdfSerializer writes it to and reads it from a UDF stream.
    /// </summary>
    public class Design : ICloneable
    {
        /// <summary>
        /// The schema version the UDF files of this program are written in.
        /// </summary>
        public const int UdfSchemaVersion = 61;

        private readonly List<UdfDataScheme> m_dataSchemes = new List<UdfDataScheme>();
        private readonly Dictionary<string, IBitmapImage> m_images = new Dictionary<string, IBitmapImage>();
        private readonly Dictionary<string, byte[]> m_imageData = new Dictionary<string, byte[]>();

        public Design()
        {
            Regions = new List<Region>();
            TemplateRegions = new List<Region>();
            AppData = new Dictionary<Guid, ApplicationData>();
        }

        /// <summary>
        /// The sides of the design; the first is the front.
        /// </summary>
        public List<Region> Regions { get; private set; }

        public Region FirstSide
        {
            get { return Regions.FirstOrDefault(); }
        }

        /// <summary>
        /// The sides of the template, index for index with <see cref="Regions"/>.
        /// </summary>
        public List<Region> TemplateRegions { get; private set; }

        /// <summary>
        /// Data of other modules, by module id.
        /// </summary>
        public IDictionary<Guid, ApplicationData> AppData { get; private set; }

        /// <summary>
        /// A picture of the design for file lists, or null.
        /// </summary>
        public MemoryStream ThumbnailView { get; set; }

        /// <summary>
        /// Line mode designs stack their text in zone containers.
        /// </summary>
        public bool IsLineMode()
        {
            return Regions.SelectMany(r => r.LabelEntities).Any(e => e is ZoneContainerEntity);
        }

        /// <summary>
        /// The entity with the ID on any side of the design, or null.
        /// </summary>
        public EntityBase Find(Guid entityId)
        {
            return Regions.Select(r => r.Find(entityId)).FirstOrDefault(e => e != null);
        }

        #region Data schemes

        /// <summary>
        /// The data schemes that match the predicate, in the order they were added.
        /// </summary>
        public IEnumerable<UdfDataScheme> GetDataSchemes(Func<UdfDataScheme, bool> predicate)
        {
            return m_dataSchemes.Where(predicate);
        }

        public UdfDataScheme GetDataScheme(Guid schemeId)
        {
            return m_dataSchemes.FirstOrDefault(s => s.SchemeId == schemeId);
        }

        public bool HasDataScheme(Guid schemeId)
        {
            return GetDataScheme(schemeId) != null;
        }

        public void AddDataScheme(UdfDataScheme scheme)
        {
            if (!m_dataSchemes.Contains(scheme))
                m_dataSchemes.Add(scheme);
        }

        public void RemoveDataScheme(Guid schemeId)
        {
            m_dataSchemes.RemoveAll(s => s.SchemeId == schemeId);
        }

        /// <summary>
        /// Writes a value back into the record of a data scheme; unknown schemes are ignored.
        /// </summary>
        public void SetRecordValue(Guid schemeId, int column, int row, RichTextDocument value)
        {
            GetDataScheme(schemeId)?.SetRecordValue(column, row, value);
        }

        #endregion

        #region Images

        /// <summary>
        /// Keeps the full colour image under its hash. A null hash or image keeps nothing.
        /// </summary>
        public void AddImage(string hash, IBitmapImage image)
        {
            if (hash == null || image == null)
                return;

            m_images[hash] = image;
        }

        /// <summary>
        /// Keeps the encoded image (PNG, JPEG, ...) under its hash; it is decoded when first asked
        /// for.
        /// </summary>
        public void AddImage(string hash, Stream imageStream)
        {
            if (hash == null || imageStream == null)
                return;

            using (var copy = new MemoryStream())
            {
                imageStream.Position = 0;
                imageStream.CopyTo(copy);
                m_imageData[hash] = copy.ToArray();
            }
            m_images.Remove(hash);
        }

        public bool HasImage(string hash)
        {
            return hash != null && (m_images.ContainsKey(hash) || m_imageData.ContainsKey(hash));
        }

        public IBitmapImage GetBitmapImage(string hash)
        {
            if (hash == null)
                return null;

            if (m_images.TryGetValue(hash, out IBitmapImage image))
                return image;

            if (!m_imageData.TryGetValue(hash, out byte[] data))
                return null;

            image = Container.GetInstance<IBitmapImage>();
            using (var stream = new MemoryStream(data))
            {
                image.LoadBitmap(stream);
            }
            m_images[hash] = image;
            return image;
        }

        /// <summary>
        /// The encoded bytes of the image under the hash, as they are written to a file.
        /// </summary>
        internal byte[] GetImageData(string hash)
        {
            if (m_imageData.TryGetValue(hash, out byte[] data))
                return data;

            return m_images.TryGetValue(hash, out IBitmapImage image) ? image.ImageAsPng : null;
        }

        #endregion

        /// <summary>
        /// Ties every region to this design and every entity to its region after a load.
        /// </summary>
        public void PostLoad()
        {
            foreach (Region region in Regions.Concat(TemplateRegions))
            {
                region.OwnerDesign = this;
                foreach (EntityBase entity in region.LabelEntities.GetAllEntities())
                    entity.ParentRegion = region;
            }
        }

        /// <summary>
        /// A full copy, made by writing the design to a UDF stream and reading it back, so that
        /// the copy keeps every entity ID and every link between entities.
        /// </summary>
        public object Clone()
        {
            var serializer = new UdfSerializer();
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, this, new Dictionary<string, string>());
                return serializer.Deserialize(stream, out _);
            }
        }
    }
}
