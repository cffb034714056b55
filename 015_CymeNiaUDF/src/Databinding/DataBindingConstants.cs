/*
 * GUID type ids for the data adapter kinds; DataBindingFactory.GetAdapter matches an id against
 * the TypeId attribute of each Adapter entry in its config resource to decide which class to
 * create.
 */
using System;

namespace CymeNia.UDF.Databinding
{
    public static class DataBindingConstants
    {
        /// <summary>
        /// Each field is initialised once, when the class is first used.
        /// </summary>
        public static Guid ExcelAdapterTypeId = new Guid("BC8473C6-301C-4F99-B97C-42637B2EF959");
        public static Guid AccessAdapterTypeId = new Guid("480DF92D-32F2-4BBC-8811-4E33BA492669");
        public static Guid LotusAdapterTypeId = new Guid("9B0BDEDB-1EA0-4C0C-8B15-9AC79984286E");
        public static Guid DelimitedTextFileAdapterTypeId = new Guid("0520E652-7904-4067-8BED-18BEDA7E7680");
        public static Guid SqlAdapterTypeId = new Guid("3E98EB17-1E23-4041-A76C-09890601BA64");
        public static Guid SerializedDataAdapterTypeId = new Guid("4402EA53-6882-4FCD-BBDF-8C64200718DA");
        public static Guid ExcelDataReaderAdapterTypeId = new Guid("6E8B3746-F0E4-4845-88EF-DFF76275D757");
        public static Guid AdvancedExcelDataReaderAdapterTypeId = new Guid("49661973-D5A7-45F2-9A96-A5A5A4CAA8FD");
        /// <summary>
        /// Guid parsing ignores hex letter case, so lower-case ids like this one compare equal to
        /// their upper-case spellings.
        /// </summary>
        public static Guid DateTimeDataAdapterTypeId = new Guid("97991972-331d-42a6-988d-337927e941ad");
        public static Guid BuildInDataDataAdapterTypeId = new Guid("0687B264-73EC-482B-82C9-83BECE66E5A1");
        public static Guid MultiSchemeAdapterTypeId = new Guid("3a27030c-506e-41e1-a832-bae8a488b031");
        public static Guid SerializedCounterDataAdapterTypeId = new Guid("4f0ec5d3-b3bb-4ec1-84c9-e4bfc3da72e9");
        public static Guid CsvAdapterTypeId = new Guid("c141f315-424e-4318-a115-6809557ebbbe");
    }
}
