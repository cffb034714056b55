/*
 * Refreshes date/time data bound into a region's text entities and supplies sample date formats.
 * UpdateDateTimeEntities walks the region's rich text entities that have a data scheme, either a
 * date/time scheme or one nested in a MultiSchemeAdapter. Unless the adapter uses a custom value,
 * it stamps the current time into the adapter and its command tokens. RefreshDesignData then
 * re-runs the scheme and pushes each bound cell into its entity. Entities whose row or column
 * falls outside the refreshed table are removed from the region.
 */
using BelneNor.Models;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Databinding.DateTimeData;
using CymeNia.UDF.Databinding.CombinedFields;
using Region = CymeNia.UDF.Region;

namespace BelneNor.Data;

public static class DateTimeUtilities
{
    public static void UpdateDateTimeEntities(this Design design, Region region, bool isPrinting = false)
    {
        foreach (var textEntity in region.LabelEntities.GetAllEntities().OfType<RichTextEntity>())
        {
            if (textEntity.SupportsDataBinding && region.OwnerDesign.HasDataScheme(textEntity.DataSchemeId))
            {
                var scheme = design.GetDataScheme(textEntity.DataSchemeId);
                if (scheme?.TypeId.Equals(BoundDataTypeGuids.DateTimeData) == true)
                {
                    // Proceeds only when printing with RefreshDataBeforePrinted set, or when not
                    // printing with RefreshDataWhenOpened set. Every other combination skips the
                    // entity.
                    if (!(scheme.RefreshDataBeforePrinted && isPrinting) && (!scheme.RefreshDataWhenOpened || isPrinting))
                    {
                        continue;
                    }
                    // One timestamp is shared by the adapter value and all its command tokens, so
                    // they agree with each other.
                    var dateTime = DateTime.Now;
                    if (scheme.DataAdapter is DateTimeDataAdapter adapter && !adapter.UseCustomDateTimeValue)
                    {
                        adapter.DateTimeValue = dateTime;
                        foreach (var token in adapter.Expression.Tokens)
                        {
                            if (token is CommandToken commandToken)
                            {
                                commandToken.Date = dateTime;
                            }
                        }
                        // The check runs per entity, so a scheme bound to several entities is
                        // refreshed once for each of them.
                        RefreshDesignData(region, scheme);
                    }
                }
                else if (scheme?.TypeId.Equals(BoundDataTypeGuids.SerializedData) == true)
                {
                    if (scheme.DataAdapter is MultiSchemeAdapter multiSchem)
                    {
                        foreach (var currScheme in multiSchem.Schemes)
                        {
                            if (currScheme?.TypeId.Equals(BoundDataTypeGuids.DateTimeData) == true)
                            {
                                // This uses the nested scheme's RefreshDataBeforePrinted but the
                                // outer scheme's RefreshDataWhenOpened. The refresh below then
                                // reruns the outer scheme.
                                if (currScheme.RefreshDataBeforePrinted && isPrinting || scheme.RefreshDataWhenOpened && !isPrinting)
                                {
                                    var dateTime = DateTime.Now;
                                    if (currScheme.DataAdapter is DateTimeDataAdapter adapter && !adapter.UseCustomDateTimeValue)
                                    {
                                        adapter.DateTimeValue = dateTime;
                                        foreach (var token in adapter.Expression.Tokens)
                                        {
                                            if (token is CommandToken commandToken)
                                            {
                                                commandToken.Date = dateTime;
                                            }
                                        }
                                        RefreshDesignData(region, scheme);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reruns the scheme, then copies each bound entity's cell from the new ResultTable into that
    /// entity.
    /// </summary>
    private static void RefreshDesignData(Region region, UdfDataScheme udfDataScheme)
    {
        udfDataScheme.RefreshData();
        foreach (var boundedEntity in region.GetDataAllBoundEntites(udfDataScheme.SchemeId).Cast<IDataBoundEntity>())
        {
            //Avoid error when after data refresh the new udfDataScheme has less columns or rows than the previous one
            if (boundedEntity.DataRow < udfDataScheme.ResultTable.RowCount && boundedEntity.DataColumn < udfDataScheme.ResultTable.ColumnCount)
            {
                var row = boundedEntity.DataRow;
                var col = boundedEntity.DataColumn;
                // Negative positions are clamped to the first column and row, so DataRow -1 reads
                // row 0.
                if (col < 0)
                {
                    col = 0;
                }
                if (row < 0)
                {
                    row = 0;
                }
                var newData = udfDataScheme.ResultTable.GetRow(row).GetData(col);
                boundedEntity.SetValueFromData(newData);
            }
            else
            {//the data of the last updated scheme should be fine
             //remove the entity which is visibly outside the region
                region.RemoveLabelEntity((EntityBase)boundedEntity);
            }
        }
    }

    /// <summary>
    /// Builds eight expressions, one for each standard .NET date/time format specifier d, D, t, T,
    /// f, F, g and G, in that order. Each expression holds a single CommandToken for the given
    /// date.
    /// </summary>
    public static IEnumerable<DateTimeExpression> GetDateFormatOptions(DateTime date)
    {
        var commands = new[] { "d", "D", "t", "T", "f", "F", "g", "G" };
        var dateTimeExpressions = new List<DateTimeExpression>();
        foreach (var command in commands)
        {
            var expr = new DateTimeExpression();
            expr.Tokens.Add(new CommandToken(command, true, date, 0));
            dateTimeExpressions.Add(expr);
        }
        return dateTimeExpressions;
    }
}
