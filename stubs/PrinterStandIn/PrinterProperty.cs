// Stand-in only (no real printer): one property the stand-in printer reports, addressed as the app asks for it:
// the component id and "group id:property id".
namespace PrinterStandIn
{
    public sealed class PrinterProperty
    {
        public PrinterProperty(string component, string guid, string value, string name = null)
        {
            Component = component;
            Guid = guid;
            Value = value;
            Name = name;
        }

        public string Component { get; }

        public string Guid { get; }

        public string Value { get; set; }

        public string Name { get; }
    }
}
