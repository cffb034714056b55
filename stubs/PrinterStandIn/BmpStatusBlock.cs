// Stand-in only (no real printer): the 168-byte status block a BMP printer answers a properties query (ESC I)
// with: status, total length, machine type, three reserved bytes, cell versions, part numbers, Y numbers, supply
// flags and sizes, four zones, label and ribbon colour, supply and ribbon lengths (little-endian).
namespace PrinterStandIn
{
    public static class BmpStatusBlock
    {
        public const int Length = 168;

        public static byte[] Build(string partNumber, int partYNumber)
        {
            var block = new byte[Length];
            var w = new BinaryWriter(new MemoryStream(block));
            w.Write((byte)0);            // printer status
            w.Write((byte)Length);       // total length, these two bytes included
            w.Write((byte)1);            // machine type
            w.Write(new byte[3]);        // reserved
            w.Write((byte)1);            // label cell version
            w.Write((byte)1);            // ribbon cell version
            w.Write(Ascii(partNumber, 24));
            w.Write(Ascii("", 24));      // ribbon part number
            w.Write(partYNumber);
            w.Write(0);                  // ribbon Y number
            w.Write((ushort)0);          // not custom
            w.Write((ushort)0);          // not pre-printed
            w.Write((ushort)1);          // sensor: die cut, gapped
            w.Write((ushort)25);         // temperature
            w.Write((ushort)100);        // print speed percentage
            for (var i = 0; i < 5; i++)
                w.Write((ushort)0);      // liner width, liner to label, notch to label, notch repeat, notch height
            w.Write((ushort)1);          // labels per row
            w.Write((ushort)0);          // x gap
            w.Write((ushort)500);        // label width
            w.Write((ushort)500);        // print width
            w.Write((ushort)250);        // label height
            w.Write((ushort)250);        // print height
            w.Write((ushort)0);          // x offset
            w.Write((ushort)0);          // y offset
            w.Write((ushort)0);          // zone count
            w.Write(new byte[44]);       // four zones: widths, heights, x and y offsets (two bytes each), shapes, types, rotations
            w.Write(new byte[] { 255, 255, 255 }); // label colour: white
            w.Write(new byte[] { 0, 0, 0 });       // ribbon colour: black
            w.Write(1000);               // supply length
            w.Write(800);                // supply remaining
            w.Write(1000);               // ribbon length
            w.Write(600);                // ribbon remaining
            return block;
        }

        static byte[] Ascii(string text, int length)
        {
            var bytes = new byte[length];
            var s = System.Text.Encoding.ASCII.GetBytes(text ?? "");
            Array.Copy(s, bytes, Math.Min(s.Length, length));
            return bytes;
        }
    }
}
