// Stand-in for Mono.Android's Java.Util.UUID, over System.Guid (kept in Java's big-endian text form).
namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name)
        {
            // Guid.TryParse also accepts forms that Java's fromString rejects, such as 32 hex
            // digits without hyphens.
            if (!Guid.TryParse(name, out var g))
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            return new UUID(g);
        }

        public static UUID RandomUUID() => new UUID(Guid.NewGuid());

        public override bool Equals(object obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString("D");
    }
}
