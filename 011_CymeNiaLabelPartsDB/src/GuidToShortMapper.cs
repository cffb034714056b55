/*
 * Maps Guids to their position in an array by bucketing them on each Guid's first byte in memory,
 * read through the GuidBytes overlay. Setup counts, sizes and fills 256 buckets. MapToShortIndex
 * then scans only the one bucket a Guid falls in.
 */
using System;

namespace CymeNia.LabelPartsDB
{
  internal struct GuidAndIndex
  {
    private Guid _guid;
    private int _index;

    public Guid Guid
    {
      get { return _guid; }
      private set { _guid = value; }
    }
    public int Index
    {
      get { return _index; }
      private set { _index = value; }
    }

    /// <summary>
    /// Returns the struct by value, so callers use the returned copy, as in new
    /// GuidAndIndex().Setup(...).
    /// </summary>
    public GuidAndIndex Setup(Guid guid, int index)
    {
      Guid = guid;
      Index = index;
      return this;
    }
  }

  internal class GuidToIndexMapper
  {
    private GuidAndIndex[][] _guidToIndexMap = new GuidAndIndex[256][];
    private GuidBytes _guidBytes = new GuidBytes();

    public void Setup(Guid[] guids)
    {
      // Stepping 1: Get counts of first bytes to create arrays
      int[] indexCount = new int[256];
      for (int cnt = 0; cnt < guids.Length; cnt++)
      {
        _guidBytes.Guid = guids[cnt];
        byte first = _guidBytes.Hash;
        indexCount[first]++;
      }

      // Stepping 2: Create arrays
      for (int cnt = 0; cnt < 256; cnt++)
      {
        int count = indexCount[cnt];
        if (count > 0) _guidToIndexMap[cnt] = new GuidAndIndex[count];
      }

      // Stepping 3: Scatter arrays
      int[] scatterCounts = new int[256];
      for (int cnt = 0; cnt < guids.Length; cnt++)
      {
        _guidBytes.Guid = guids[cnt];
        byte first = _guidBytes.Hash;
        // Filling in input order keeps each bucket sorted by index, so a duplicate Guid maps to
        // its first position.
        _guidToIndexMap[first][scatterCounts[first]] = new GuidAndIndex().Setup(guids[cnt], cnt);
        scatterCounts[first]++;
      }
    }

    public short MapToShortIndex(Guid guid)
    {
      _guidBytes.Guid = guid;
      byte first = _guidBytes.Hash;

      GuidAndIndex[] guidAndIndices = _guidToIndexMap[first];
      if (guidAndIndices == null)
      {
        return -1;
      }

      foreach (GuidAndIndex item in guidAndIndices)
      {
        if (item.Guid == guid)
        {
          // Returns -1 for an unknown Guid. The short cast fits only indices up to 32767.
          return (short)item.Index;
        }
      }
      return -1;
    }
  }
}
