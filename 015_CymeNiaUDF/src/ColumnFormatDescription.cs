namespace CymeNia.UDF
{
    using System;

    /// <summary>
    /// Class which contains id and index of dynamic format column
    /// </summary>
    public struct ColumnFormatDescription
    {
        /// <summary>
        /// Gets or sets the data scheme id.
        /// </summary>
        /// <value>
        /// The data scheme id.
        /// </value>
        public Guid DataSchemeId { get; set; }

        /// <summary>
        /// Gets or sets the data column.
        /// </summary>
        /// <value>
        /// The data column.
        /// </value>
        public int DataColumn { get; set; }

        /// <summary>
        /// Gets or sets the index of the column format.
        /// </summary>
        /// <value>
        /// The index of the column format.
        /// </value>
        public int ColumnFormatIndex { get; set; }

        /// <summary>
        /// Determines whether given entity matches structure.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns><c>true</c> if [contains] [the specified entity]; otherwise, <c>false</c>.</returns>
        public bool EqualsToEntity(EntityBase entity)
        {
            IDataBoundEntity dataBoundEntity = entity as IDataBoundEntity;

            return dataBoundEntity != null
                && dataBoundEntity.DataSchemeId == this.DataSchemeId
                && dataBoundEntity.DataColumn == this.DataColumn
                && dataBoundEntity.ColumnFormatIndex == this.ColumnFormatIndex;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a ColumnFormatDescription, including null, is never equal.
            if (obj == null || !(obj is ColumnFormatDescription))
            {
                return false;
            }

            ColumnFormatDescription columnFormatDescription = (ColumnFormatDescription)obj;
            return DataSchemeId == columnFormatDescription.DataSchemeId
                && DataColumn == columnFormatDescription.DataColumn
                && ColumnFormatIndex == columnFormatDescription.ColumnFormatIndex;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal values always give
            // equal hashes. Multiplying in unchecked int arithmetic may wrap around, which is
            // harmless for a hash.
            int hash = 172;
            hash = (hash * 397) ^ this.DataSchemeId.GetHashCode();
            hash = (hash * 397) ^ this.DataColumn.GetHashCode();
            hash = (hash * 397) ^ this.ColumnFormatIndex.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Creates a <see cref="ColumnFormatDescription"/> instance from  bound entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>Instance of ColumnFormatDescription type</returns>
        public static ColumnFormatDescription FromDataBoundEntity(IDataBoundEntity entity)
        {
            return new ColumnFormatDescription()
            {
                DataSchemeId = entity.DataSchemeId,
                DataColumn = entity.DataColumn,
                ColumnFormatIndex = entity.ColumnFormatIndex
            };
        }
    }
}
