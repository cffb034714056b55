/*
 * Extends the chemical category with a supply name and size for display in a MAUI view, raising
 * PropertyChanged when either changes. Equality and hashing add the two supply strings to the base
 * fields.
 */
using Microsoft.Maui.Controls;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelneNor.Models
{
	public class ChemicalCategoriesInfoModelWithSupplyInfo : ChemicalCategoriesInfoModel, INotifyPropertyChanged
	{
		/// <summary>
		/// The white arrow is used when the foreground is opaque white by ARGB, otherwise the dark
		/// one; the string converts to an ImageSource. The value is computed on each read, and no
		/// change event is raised when ForegroundColor changes.
		/// </summary>
		public ImageSource ArrowImage => (ForegroundColor.ToArgb() == System.Drawing.Color.FromArgb(255, 255, 255, 255).ToArgb()) ? "right_arrow_white.png" : "right_arrow.png";

		private string _supplyName;
		public string SupplyName
		{
			get => _supplyName;
			set
			{
				// Setting an equal value raises no event.
				if (_supplyName != value)
				{
					_supplyName = value;
					OnPropertyChanged();
				}
			}
		}

		private string _supplySize;
		public string SupplySize
		{
			get => _supplySize;
			set
			{
				if (_supplySize != value)
				{
					_supplySize = value;
					OnPropertyChanged();
				}
			}
		}

		public ChemicalCategoriesInfoModelWithSupplyInfo()
		{

		}

		public ChemicalCategoriesInfoModelWithSupplyInfo(ChemicalCategoriesInfoModel copy)
			: base(copy)
		{
		}

		public override bool Equals(ChemicalCategoriesInfoModel other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// A plain base instance returns false here, even when its base fields match.
			if (!(other is ChemicalCategoriesInfoModelWithSupplyInfo otherWithSupply))
			{
				return false;
			}

			// base.Equals compares the five base properties; string.Equals treats two null supply
			// values as equal.
			return base.Equals(other)
				&& string.Equals(SupplyName, otherWithSupply.SupplyName)
				&& string.Equals(SupplySize, otherWithSupply.SupplySize);
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((ChemicalCategoriesInfoModelWithSupplyInfo)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// The base hash is extended with both supply strings in the same 397-multiply
				// pattern, with null giving 0.
				var hashCode = base.GetHashCode();
				hashCode = (hashCode * 397) ^ (SupplyName == null ? 0 : SupplyName.GetHashCode());
				hashCode = (hashCode * 397) ^ (SupplySize == null ? 0 : SupplySize.GetHashCode());
				return hashCode;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
