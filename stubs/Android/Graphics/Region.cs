// Stand-in for Mono.Android's Android.Graphics.Region (its clip operations).
namespace Android.Graphics
{
    public class Region : Java.Lang.Object
    {
        public enum Op
        {
            Difference = 0, Intersect = 1, Union = 2, Xor = 3, ReverseDifference = 4, Replace = 5,
        }
    }
}
