// Stand-in for Mono.Android's Android.Util.SparseArray: int keys kept in ascending order.
namespace Android.Util
{
    public class SparseArray : Java.Lang.Object
    {
        readonly SortedList<int, Java.Lang.Object> _items = new SortedList<int, Java.Lang.Object>();

        public int Size() => _items.Count;
        public int KeyAt(int index) => _items.Keys[index];
        public Java.Lang.Object ValueAt(int index) => _items.Values[index];
        public Java.Lang.Object Get(int key) => _items.TryGetValue(key, out var v) ? v : null;
        public void Put(int key, Java.Lang.Object value) => _items[key] = value;
    }
}
