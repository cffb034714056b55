// Stand-in for Mono.Android's Android.Database.MatrixCursor: rows held in memory.
namespace Android.Database
{
    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<object[]> _rows;
        int _position = -1;

        public MatrixCursor(string[] columnNames, IEnumerable<object[]> rows = null)
        {
            _columns = columnNames;
            _rows = rows?.ToList() ?? new List<object[]>();
        }

        /// <summary>
        /// The row's length is not checked; Android throws IllegalArgumentException when it differs
        /// from the column count.
        /// </summary>
        public void AddRow(object[] columnValues) => _rows.Add(columnValues);
        public int Count => _rows.Count;
        public bool MoveToFirst() { _position = 0; return _rows.Count > 0; }
        public bool MoveToNext() { _position++; return _position < _rows.Count; }
        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

        public int GetColumnIndexOrThrow(string columnName)
        {
            var index = GetColumnIndex(columnName);
            if (index < 0)
                throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
            return index;
        }

        object Value(int column)
        {
            if (_position < 0 || _position >= _rows.Count)
                throw new CursorIndexOutOfBoundsException($"Index {_position} requested, with a size of {_rows.Count}");
            return _rows[_position][column];
        }

        public string GetString(int columnIndex) => Value(columnIndex)?.ToString();
        public long GetLong(int columnIndex) => Convert.ToInt64(Value(columnIndex) ?? 0L);
        public int GetInt(int columnIndex) => Convert.ToInt32(Value(columnIndex) ?? 0);
        public void Close() { }
    }
}
