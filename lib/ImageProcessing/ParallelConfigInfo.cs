namespace ImageProcessing;

/// <summary>
/// How much of the work may run in parallel: at most <see cref="MaxThreadCount"/> workers, and only
/// for images of at least <see cref="ParallelismThresholdMinByteCount"/> bytes.
/// </summary>
public class ParallelConfigInfo
{
    public ParallelConfigInfo(int maxThreadCount, int parallelismThresholdMinByteCount)
    {
        MaxThreadCount = Math.Max(1, maxThreadCount);
        ParallelismThresholdMinByteCount = parallelismThresholdMinByteCount;
    }

    public int MaxThreadCount { get; }

    public int ParallelismThresholdMinByteCount { get; }
}
