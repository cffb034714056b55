using System;

namespace CymeNia.UDF.Databinding
{
    public static class Constants
    {
        /// <summary>
        /// The id of BasicDataLayoutManager, the layout manager every data scheme starts with.
        /// </summary>
        public static readonly Guid BasicDataLayoutManagerId = new Guid("5C1B0D43-2E0B-4E7A-9B63-6F5D7A0E2C11");
    }
}
