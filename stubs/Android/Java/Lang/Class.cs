// Stand-in for Mono.Android's Java.Lang.Class: reflection over the stand-in's own members.
namespace Java.Lang
{
    public sealed class Class : Object
    {
        static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, Class> s_classes = new System.Collections.Concurrent.ConcurrentDictionary<Type, Class>();

        Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public string Name => Type.FullName;

        internal static Class ForType(Type type) => s_classes.GetOrAdd(type, t => new Class(t));

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            // This stub never throws, unlike Java, which throws NoSuchMethodException for a
            // missing method.
            return new Reflect.Method(name, parameterTypes?.Length ?? 0);
        }
    }
}
