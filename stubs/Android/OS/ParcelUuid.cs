// Stand-in for Mono.Android's Android.OS.ParcelUuid.
namespace Android.OS
{
    public sealed class ParcelUuid : Java.Lang.Object, IParcelable
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }

        public static ParcelUuid FromString(string uuid) => new ParcelUuid(Java.Util.UUID.FromString(uuid));

        public override bool Equals(object obj) => obj is ParcelUuid other && Equals(other.Uuid, Uuid);

        public override int GetHashCode() => Uuid.GetHashCode();

        public override string ToString() => Uuid.ToString();
    }
}
