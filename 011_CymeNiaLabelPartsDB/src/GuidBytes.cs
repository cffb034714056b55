using System;
using System.Runtime.InteropServices;

namespace CymeNia.LabelPartsDB
{
  // Overlays a Guid with its first byte, which serves as a cheap hash
  [StructLayout(LayoutKind.Explicit)]
  internal struct GuidBytes
  {
    /// <summary>
    /// Both fields start at offset 0, so _hash reads the first byte of the Guid's in-memory layout.
    /// </summary>
    [FieldOffset(0)]
    private Guid _guid;
    [FieldOffset(0)]
    private byte _hash;

    public Guid Guid
    {
      set
      {
        _guid = value;
      }
    }

    public byte Hash
    {
      get { return _hash; }
    }
  }
}
