/*
 * Holds the length settings of an auto-sized marker, with the measured length exposed as a whole
 * number.
 */
namespace Pipemarkers.UkPipemarker;
public class AutoSizedLengthUKPipemarker
{
    public bool IsUserDesired { get; set; }
    public double ActualValue { get; set; }
    public double UserDesiredValue { get; set; }
    public double PipemarkerMaximumLength { get; set; }
    public double? LastMeasuredSize { get; set; }
    public double AutoSizeLength { get; set; }

    public double ActualLength
    {
        // An unmeasured size gives 0, and 2.9 truncates to 2.
        get { return (int)(this.LastMeasuredSize ?? 0); }
    }
}
