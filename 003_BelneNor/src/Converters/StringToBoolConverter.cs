namespace BelneNor.Converters
{
    //This converter will return a bool if a string is equail to the given parameter
    public class StringToBoolConverter : IValueConverter
    {
        /// <summary>
        /// True when both sides render the same text; two nulls also compare equal.
        /// </summary>
        public object? Convert(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            return value?.ToString() == parameter?.ToString();
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            // Unchecking returns null rather than a value, so the source is cleared; a null value
            // here throws on the unboxing cast.
            if(! (bool)value)
                return null;
            if(parameter == null)
                return null;

            return parameter.ToString();
        }
    }
}
