/*
 * Carries the placement settings that MakeCoreEntities passes field by field to
 * Region.AddLabelEntity; SetDefaults resets them to start 0, end 0, every label, horizontal,
 * override 1.
 */
namespace CymeNia.UDF
{
    public class LabelPlacementParam
    {
        public int StartLabelNumber { get; set; }
        public int EndLabelNumber { get; set; }
        public int EveryNLabels { get; set; }
        public LabelProcessingDirection LabelProcessingDirection { get; set; }
        public int VerticalOverride { get; set; }

        public void SetDefaults()
        {
            StartLabelNumber = 0;
            EndLabelNumber = 0;
            EveryNLabels = 1;
            LabelProcessingDirection = LabelProcessingDirection.Horizontal;
            VerticalOverride = 1;
        }
    }
}
