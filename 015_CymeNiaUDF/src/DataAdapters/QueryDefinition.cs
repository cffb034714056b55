/*
 * Holds one query's settings (distinct flag, filter and sort criteria, custom SQL and column
 * names) and renders the criteria as SQL condition and sort fragments whose field quoting follows
 * QueryNotation. FilterCriteriaString and SortCriteriaString are rebuilt from the current lists on
 * every read. Serialize writes the fields in a fixed order and Deserialize reads the same order
 * back, choosing older layouts by UdfSerializationContext.UdfSchemaVersion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Linq;
using CymeNia.UDF.Databinding;

namespace CymeNia.UDF.DataAdapters
{
    public partial class QueryDefinition: ICloneable, IUdfSerializable
    {
        /// <summary>
        /// Starts with empty lists because Serialize and Deserialize call Count, Clear and Add on
        /// them without null checks.
        /// </summary>
        public QueryDefinition()
        {
            FilterCriteria = new List<FilterCriteria>();
            SortCriteria = new List<SortCriteria>();
            ColumnNames = new List<string>();
        }

        /// <summary>
        /// The lists are copied, so later changes to the caller's lists do not reach this query,
        /// but the criterion objects themselves are shared; the asserts run only in debug builds,
        /// and in release a null list makes the List constructor throw ArgumentNullException.
        /// </summary>
        public QueryDefinition(bool isDistinct, List<FilterCriteria> filterCriteria, List<SortCriteria> sortCriteria, bool isCustomSql, string customSql)
            : this()
        {
            Debug.Assert(filterCriteria != null);
            Debug.Assert(sortCriteria != null);

            IsDistinct = isDistinct;
            FilterCriteria = new List<FilterCriteria>(filterCriteria);
            SortCriteria = new List<SortCriteria>(sortCriteria);
            IsCustomSql = isCustomSql;
            CustomSql = customSql;

        }

        /// <summary>
        /// The setter is private, but callers can still change the list's contents; Deserialize
        /// replaces them for schema versions above 36.
        /// </summary>
        public List<string> ColumnNames { get; private set; }

        public bool IsDistinct { get; set; }
        public List<FilterCriteria> FilterCriteria { get; set; }
        public List<SortCriteria> SortCriteria { get; set; }

        /// <summary>
        /// Oracle writes field names bare and every other notation wraps them in brackets; Other
        /// also switches date literals from ' quotes to # marks.
        /// </summary>
        public FieldSQLQueryNotation QueryNotation { get; set; }

        public bool IsCustomSql { get; set; }
        public string CustomSql { get; set; }

        /// <summary>
        /// Builds one clause per criterion in list order and joins them with the connector stored
        /// on each criterion, e.g. Name = Bob marked And followed by Age &gt; 5 gives "[Name] =
        /// 'Bob' AND [Age] &gt; 5 ", always ending in a space.
        /// </summary>
        public string FilterCriteriaString
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                const string FORMAT_ACCESS_FIELD_NAME = "{0}";
                const string FORMAT_EXCEL_AND_SQL_FIELD_NAME = "[{0}]";
                const string FORMAT_DATETIME_CRITERIA_EXCEL = "({0} OR {1} IS NULL)";

                if ((FilterCriteria != null) && (FilterCriteria.Count > 0))
                {
                    foreach (FilterCriteria filterCriteria in FilterCriteria)
                    {
                        StringBuilder tempStringBuilder = new StringBuilder();

                        string fieldName = FORMAT_ACCESS_FIELD_NAME;
                        if (QueryNotation != FieldSQLQueryNotation.Oracle)
                        {
                            fieldName = FORMAT_EXCEL_AND_SQL_FIELD_NAME;
                        }

                        tempStringBuilder.AppendFormat(fieldName, filterCriteria.Field);

                        string op = string.Empty;

                        // Any operator not listed throws NotImplementedException, so one such
                        // criterion fails the whole string.
                        switch (filterCriteria.Operator)
                        {
                            case FilterOperator.Equal: tempStringBuilder.Append(" = "); break;
                            case FilterOperator.NotEqual: tempStringBuilder.Append(" <> "); break;
                            case FilterOperator.GreaterThan: tempStringBuilder.Append(" > "); break;
                            case FilterOperator.LessThan: tempStringBuilder.Append(" < "); break;
                            case FilterOperator.GreaterThanOrEqual: tempStringBuilder.Append(" >= "); break;
                            case FilterOperator.LessThanOrEqual: tempStringBuilder.Append(" <= "); break;
                            case FilterOperator.In: tempStringBuilder.Append(" IN "); break;
                            case FilterOperator.Like: tempStringBuilder.Append(" LIKE "); break;
                            default: throw new NotImplementedException();
                        }

                        string surround = string.Empty;
                        // For In the value gets no added quotes, so it must already hold the
                        // parenthesised list; for types other than string and DateTime every ' is
                        // stripped, e.g. ('1','2') becomes (1,2), and this rewrites the
                        // criterion's Value in place, so the change remains after the getter
                        // returns.
                        if (filterCriteria.Operator == FilterOperator.In)
                        {//Remove "'" while field type is not string or date time.
                            if ((filterCriteria.FieldType != typeof(string)) && (filterCriteria.FieldType != typeof(DateTime)))
                                filterCriteria.Value = filterCriteria.Value.Replace("'", "");
                        }
                        else
                        {//set "'" while field type is not In and then set surround.
                            // Strings are always quoted with '; DateTime is quoted according to
                            // notation; any other type is written bare.
                            if (filterCriteria.FieldType == typeof(string))
                                surround = "'";
                            else if (filterCriteria.FieldType == typeof(DateTime))
                            {
                                if (QueryNotation != FieldSQLQueryNotation.Other)//Access used ['] and Excel used [#].
                                    surround = "'";
                                else
                                    surround = "#";
                            }
                        }
                        // Embedded quotes are doubled only inside ' quotes, e.g. O'Neil becomes
                        // 'O''Neil'; values surrounded by # or written bare are inserted as they
                        // are.
                        tempStringBuilder.AppendFormat("{0}{1}{0}", surround,
                            surround == "'" ? filterCriteria.Value?.Replace("'", "''") : filterCriteria.Value);

                        // True only for NotEqual, LessThan and LessThanOrEqual, whatever the field
                        // type or notation; those clauses also match NULL fields, e.g. [Qty] < 5
                        // becomes ([Qty] < 5 OR [Qty] IS NULL).
                        if (filterCriteria.Operator != FilterOperator.In &&
                            (!(filterCriteria.Operator != FilterOperator.NotEqual && filterCriteria.Operator != FilterOperator.LessThan)
                            || filterCriteria.Operator == FilterOperator.LessThanOrEqual))
                        {
                            stringBuilder.AppendFormat(FORMAT_DATETIME_CRITERIA_EXCEL,
                                tempStringBuilder, string.Format(fieldName, filterCriteria.Field));
                        }
                        else
                        {
                            stringBuilder.Append(tempStringBuilder);
                        }


                        // The connector comes from the criterion it follows; the last criterion,
                        // or one marked None, gets a single space, and any other AndOr value
                        // throws.
                        if ((filterCriteria == FilterCriteria.Last()) || (filterCriteria.AndOr == FilterCriteriaBoolean.None))
                            stringBuilder.Append(" ");
                        else if (filterCriteria.AndOr == FilterCriteriaBoolean.And)
                            stringBuilder.Append(" AND ");
                        else if (filterCriteria.AndOr == FilterCriteriaBoolean.Or)
                            stringBuilder.Append(" OR ");
                        else
                            throw new System.NotImplementedException();
                    }
                }

                // A null or empty list yields an empty string.
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Renders sort fields separated by commas with no spaces; Ascending gives the bare field
        /// and every other order appends DESC, e.g. Name ascending and Date descending in
        /// non-Oracle notation give "[Name],[Date] DESC". A null list gives an empty string.
        /// </summary>
        public string SortCriteriaString
        {
            get
            {
                if (SortCriteria == null)
                    return string.Empty;

                List<string> queryStrings = new List<string>(SortCriteria.Count());
                foreach (SortCriteria sortCriteria in this.SortCriteria)
                {
                    if (sortCriteria.SortOrder == FieldSortOrder.Ascending)
                        if (QueryNotation != FieldSQLQueryNotation.Oracle)
                            queryStrings.Add(string.Format("[{0}]", sortCriteria.Field));
                        else
                            queryStrings.Add(string.Format("{0}", sortCriteria.Field));
                    else
                        if (QueryNotation != FieldSQLQueryNotation.Oracle)
                        queryStrings.Add(string.Format("[{0}] DESC", sortCriteria.Field));
                        else //if oracle
                        queryStrings.Add(string.Format("{0} DESC", sortCriteria.Field));
                }

                return string.Join(",", queryStrings.ToArray());
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Explicit interface member that forwards to the typed Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        #region IUdfSerializable Members

        /// <summary>
        /// Layout: distinct flag, notation byte, filter count and criteria, sort count and
        /// criteria, custom SQL flag, the SQL text only when that flag is true, then column count
        /// and names; Deserialize reads this order back for schema versions above 36.
        /// </summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(this.IsDistinct);
            // Notation is stored as a single byte, so its enum values must stay within 0 to 255.
            writer.Write((byte)this.QueryNotation);

            writer.Write(this.FilterCriteria.Count);
            foreach (FilterCriteria queryingCriteria in this.FilterCriteria)
            {
                queryingCriteria.Serialize(writer, context);
            }

            writer.Write(this.SortCriteria.Count);
            foreach (SortCriteria sortCriteria in this.SortCriteria)
            {
                sortCriteria.Serialize(writer, context);
            }

            writer.Write(this.IsCustomSql);

            if (IsCustomSql)
            {
                writer.Write(this.CustomSql);
            }

            writer.Write(ColumnNames.Count);
            foreach (string columnName in ColumnNames)
            {
                writer.Write(columnName);
            }

        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            IsDistinct = reader.ReadBoolean();
            QueryNotation = (FieldSQLQueryNotation)reader.ReadByte();

            // Files at schema 36 or earlier store each criterion's fields inline rather than
            // through FilterCriteria.Deserialize, and this branch appends to the lists without
            // clearing them. A type name that cannot be resolved leaves FieldType null, since
            // Type.GetType returns null when it finds no type.
            if (context.UdfSchemaVersion <= 36)
            {
                int filterCriteriaCount = reader.ReadInt32();
                for (int i = 0; i < filterCriteriaCount; ++i)
                {
                    FilterCriteria filterCriteria = new FilterCriteria();
                    FilterCriteria.Add(filterCriteria);
                    filterCriteria.Field = reader.ReadString();
                    filterCriteria.FieldType = Type.GetType(reader.ReadString());
                    filterCriteria.Operator = (FilterOperator)reader.ReadByte();
                    filterCriteria.Value = reader.ReadString();
                    filterCriteria.AndOr = (FilterCriteriaBoolean)reader.ReadByte();
                }

                int sortCriteriaCount = reader.ReadInt32();
                for (int i = 0; i < sortCriteriaCount; ++i)
                {
                    SortCriteria sortCriteria = new SortCriteria();
                    SortCriteria.Add(sortCriteria);
                    sortCriteria.Field = reader.ReadString();
                    sortCriteria.SortOrder = (FieldSortOrder)reader.ReadByte();
                }
            }
            else
            {
                // Clearing first makes the read replace the criteria rather than add to them.
                FilterCriteria.Clear();
                int filterCriteriaCount = reader.ReadInt32();
                for (int i = 0; i < filterCriteriaCount; ++i)
                {
                    FilterCriteria filterCriteria = new FilterCriteria();
                    filterCriteria.Deserialize(reader, context);
                    FilterCriteria.Add(filterCriteria);
                }

                SortCriteria.Clear();
                int sortCriteriaCount = reader.ReadInt32();
                for (int i = 0; i < sortCriteriaCount; ++i)
                {
                    SortCriteria sortCriteria = new SortCriteria();
                    sortCriteria.Deserialize(reader, context);
                    SortCriteria.Add(sortCriteria);
                }
            }

            // Custom SQL exists from schema 15 on; older files leave IsCustomSql and CustomSql
            // unchanged.
            if (context.UdfSchemaVersion > 14)
            {
                IsCustomSql = reader.ReadBoolean();

                if (IsCustomSql)
                    CustomSql = reader.ReadString();
            }

            // Column names exist from schema 37 on; older files keep whatever ColumnNames already
            // holds.
            if (context.UdfSchemaVersion > 36)
            {
                ColumnNames.Clear();
                int columnCount = reader.ReadInt32();
                for (int i = 0; i < columnCount; ++i)
                {
                    string columnName = reader.ReadString();
                    ColumnNames.Add(columnName);
                }
            }

        }
        #endregion
    }
}
