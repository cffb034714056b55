/*
 * Model for a pipe instance that adds a settable US-standard pipe-marker builder to the shared
 * arrow-and-pipe base model.
 */
using CymeNia.Common;

using Font = Microsoft.Maui.Font;
using Path = System.IO.Path;

using CymeNia.UDF;
using Microsoft.Maui.Graphics;
using RectangleF = Microsoft.Maui.Graphics.Rect;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Platform;
using static Microsoft.Maui.ApplicationModel.Permissions;
using PE.Renderers;
using Pipemarkers.UsPipemarker;

namespace BelneNor.Models
{
    public class PipeInstanceModel : ArrowAndPipeInstanceModelBase
    {
        public PipemarkerBuilderUsStandard BuilderModel { get; set; }
    }
}
