/*
 * Holds a color type and a part-info reference as bindable properties, raising PropertyChanged
 * only when a value actually changes.
 */
using System;
using System.ComponentModel;
using CymeNia.Common;
using CymeNia.LabelPartsDB;

namespace PE.LabelProperties
{
	public class LabelPropertiesClass : INotifyPropertyChanged
	{
		private LabelPartInfo m_labelPartInfo;
		private ColorType m_colorType;

		public ColorType ColorType {
			get {   return m_colorType;     }
			set 
			{   
				// Assigning the current value again is ignored, so it does not raise a
				// notification that would set off needless refreshes.
				if (m_colorType != value)
				{	
					m_colorType = value;
					NotifyPropertyChanged("ColorType");
				}
			}
		}


		public LabelPartInfo PartInfo {
			get {   return m_labelPartInfo;     }
			set 
			{   
				// Reference comparison is used, so a different LabelPartInfo object with the same
				// contents still counts as a change and raises a notification.
				if (!ReferenceEquals(m_labelPartInfo, value))
				{	
					m_labelPartInfo = value;
					NotifyPropertyChanged("PartInfo");
				}
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String propName) {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		#endregion
	}
}
