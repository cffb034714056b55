/*
 * Reads entity metadata: whether a dynamic-property entity carries a MultiLabel string key, and
 * adds a mirror-linked rotation onto an entity's rotation.
 */
using CymeNia.UDF;

namespace PE.LabelEditor.Mobile.ExtensionMethods
{
    public static class EntityBaseExtensions
    {
        public static bool HasMultiLabelDataSetKey(this EntityBase source)
        {
            return source is EntityWithDynamicProperties dynamic && dynamic.ContainsStringPropertyKey("MultiLabel");
        }

        /// <summary>
		/// Set the Rotation property if it's relevant.
		/// </summary>
		public static void SetMirroredRotation(this EntityBase entity)
		{
			var mirroredRotation = entity.GetMirrorLinkedRotation();
			// A zero mirror rotation leaves Rotation untouched; otherwise one wrap is applied,
			// e.g. 270 plus 180 gives 450, stored as 90.
			if (mirroredRotation != 0)
			{
				mirroredRotation += entity.Rotation;
				if (mirroredRotation >= 360)
				{
					mirroredRotation -= 360;
				}

				entity.Rotation = mirroredRotation;
			}
		}
	}
}
