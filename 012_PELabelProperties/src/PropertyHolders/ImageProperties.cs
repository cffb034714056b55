/*
 * Holds image settings as nullable values, where null means the selected entities disagree or
 * nothing is known, and raises PropertyChanged from each setter. ApplyTo writes the non-null
 * settings onto an ImageEntity, or only the aspect ratio flag onto a GroupEntity, and leaves other
 * entity types alone. Clone, CopyTo and Equals work on MonochromizeImage, SizeType and
 * MaintainAspectRatio only, so FileName and IsPrePrintedImage take no part in copying or
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CymeNia.UDF;

namespace PE.LabelProperties.PropertyHolders
{
	public class ImageProperties : IEntityProperties, ICloneable, INotifyPropertyChanged
	{
		protected const string MAINTAIN_ASPECT_RATIO_IMAGE_FLAG = "MAINTAIN_ASPECT_RATIO_IMAGE";
		#region Properties
		public bool? MonochromizeImage
		{
			get { return monochormizeImage; }
			set
			{
				monochormizeImage = value;
				// The event name matches the property name, so listeners bound to
				// "MonochromizeImage" receive this change.
				OnPropertyChanged("MonochromizeImage");
			}
		}
		private bool? monochormizeImage;

		public string FileName
		{
			get { return fileName; }
			set
			{
				fileName = value;
				OnPropertyChanged("FileName");
			}
		}
		private string fileName;

		public SizingType? SizeType
		{
			get { return sizeType; }
			set
			{
				sizeType = value;
				OnPropertyChanged("SizeType");
			}
		}
		private SizingType? sizeType;

		public bool? MaintainAspectRatio
		{
			get { return maintainAspectRatio; }
			set
			{
				maintainAspectRatio = value;
				OnPropertyChanged("MaintainAspectRatio");
			}
		}
		private bool? maintainAspectRatio;

		/// <summary>
		/// Whether the image is the preprinted background of the label; its name is the key of that flag
		/// on the entity.
		/// </summary>
		public bool? IsPrePrintedImage { get; set; }
		#endregion Properties
		
		#region Methods
		public void ApplyTo(EntityBase entity)
		{
			var imageEntity = entity as ImageEntity;
			var groupEntity = entity as GroupEntity;
			if (imageEntity != null)
			{
				// Each setting is written only when it has a value and differs from the entity's
				// current one, so entities that already match receive no assignment.
				if (MonochromizeImage.HasValue && imageEntity.MonochormizeImage != MonochromizeImage.Value)
					imageEntity.MonochormizeImage = MonochromizeImage.Value;

				if (SizeType.HasValue && imageEntity.SizeType != SizeType.Value)
					imageEntity.SizeType = SizeType.Value;
			
				// The aspect ratio flag is updated only on entities that already carry the boolean
				// key; entities without it are not given one.
				if (MaintainAspectRatio.HasValue && imageEntity.ContainsBooleanPropertyKey(MAINTAIN_ASPECT_RATIO_IMAGE_FLAG) &&
				    imageEntity.GetBoolProperty(MAINTAIN_ASPECT_RATIO_IMAGE_FLAG) != MaintainAspectRatio.GetValueOrDefault())
					imageEntity.SetProperty(MAINTAIN_ASPECT_RATIO_IMAGE_FLAG, MaintainAspectRatio.Value);
			}

			if (groupEntity != null)
			{
				if (MaintainAspectRatio.HasValue && groupEntity.ContainsBooleanPropertyKey(MAINTAIN_ASPECT_RATIO_IMAGE_FLAG) &&
				    groupEntity.GetBoolProperty(MAINTAIN_ASPECT_RATIO_IMAGE_FLAG) != MaintainAspectRatio.GetValueOrDefault())
					groupEntity.SetProperty(MAINTAIN_ASPECT_RATIO_IMAGE_FLAG, MaintainAspectRatio.Value);	
			}
		}

		public ImageProperties Clone()
		{
			return CopyTo(new ImageProperties());
		}
		object ICloneable.Clone()
		{
			return Clone();
		}
		/// <summary>
		/// Returns its argument so Clone can create and fill a new instance in one expression.
		/// </summary>
		protected ImageProperties CopyTo(ImageProperties properties)
		{
			properties.MonochromizeImage = MonochromizeImage;
			properties.SizeType = SizeType;
			properties.MaintainAspectRatio = MaintainAspectRatio;
			return properties;
		}
		#endregion Methods

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		public virtual void OnPropertyChanged(string propertyName)
		{
			// With no subscribers the event is null and nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		public override bool Equals(object obj)
		{
			var properties = obj as ImageProperties;

			return properties != null && properties.MonochromizeImage == MonochromizeImage 
				&& properties.SizeType == SizeType 
				&& properties.MaintainAspectRatio == MaintainAspectRatio;
		}

		public override int GetHashCode()
		{
			// The hash mixes MonochromizeImage and SizeType using the multiplier 397; leaving out
			// MaintainAspectRatio still gives equal objects equal hashes, because Equals compares
			// all three values.
			var result = MonochromizeImage.GetHashCode();
			result = (result * 397) ^ SizeType.GetHashCode();
			
			return result;
		}
	}
}
