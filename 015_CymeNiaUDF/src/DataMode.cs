namespace CymeNia.UDF
{
	// Specifies whether the data is provided for table fields/columns or data row
	public enum DataMode
	{
		/// <summary>
		/// Name is 0, the value of an unset field. Values follow declaration order.
		/// </summary>
		Name,
		MaxLength,
		LiveData,
		InternalData
	}
}
