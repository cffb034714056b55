/*
 * Draws or cuts the entities of one label. Render looks the label up in the region's contents. On
 * a printing pass it renders each printable entity through a translated drawing context. On a
 * cutting pass it temporarily moves renderData.Location to the label's place in the cut job and
 * hands each cuttable entity, or group holding one, to the direct cut renderers. Location is
 * restored afterwards, so the caller's label position is kept.
 */
using System.Linq;
using CymeNia.UDF;
using PE.Renderers;
using System.Drawing;

namespace CymeNia.Printing
{
    public class DirectLabelRenderer
    {
        private int LabelNumber { get; set; }
        private DirectRenderData RenderData { get; set; }
        private int nPrintPageType { get; set; }

        public void Render(DirectRenderData renderData, int labelNumber, int nPrintPageType)
        {
            // A label number of -1 renders nothing.
            if (labelNumber == -1)
                return;

            LabelNumber = labelNumber;
            RenderData = renderData;
            this.nPrintPageType = nPrintPageType;
            RenderLabelContent(renderData);
        }

        private void RenderLabelContent(DirectRenderData renderData)
        {
            if (RenderData.Region.LabelContents.Count > 0)
            {
                LabelContent labelContent = RenderData.Region.LabelContents.Find(LabelNumber);

                // Label numbers missing from the region also render nothing.
                if (labelContent == null)
                    return;

                // draw background
                DrawLabelBackground(renderData);

                if (!RenderData.bCutting)
                {
                    // Shifts the content back by all earlier bands: band 1 gives 0, and band 3
                    // with fBandSize 0.5 gives 2 * 0.5 * 96 = 96.
                    double adjust = ((renderData.nCurrentBand - 1) * renderData.fBandSize) * 96;
                    double dx, dy;
                    // In landscape the band offset moves x instead of y, and Location.Y feeds x
                    // while Location.X feeds y; both are divided by the UPI factors and scaled by
                    // 96 like the band offset.
                    if (renderData.bLandscape)
                    {
                        dx = -adjust;
                        dy = 0;
                        dx += (renderData.Location.Y / renderData.xUPI) * 96;
                        dy += (renderData.Location.X / renderData.yUPI) * 96;
                    }
                    else
                    {
                        dx = 0;
                        dy = -adjust;
                        dx += (renderData.Location.X / renderData.xUPI) * 96;
                        dy += (renderData.Location.Y / renderData.yUPI) * 96;
                    }
                    // The transform is pushed before and popped after the entities, so it applies
                    // only to this label.
                    renderData.DrawContext.PushTransform(new PE.Renderers.TranslateTransform(dx, dy));

                    // do rendering
                    foreach (EntityBase labelEntity in labelContent.LabelEntities)
                    {
                        if (labelEntity.CanPrint)
                        {
                            RenderPrintEntity(labelEntity);
                        }
                    }
                     renderData.DrawContext.Pop();
                }
                else
                {
                    // The cut offset stays in the units of Location: fCumulativeCutPageLen times
                    // the UPI factor plus the label location, placed on x in landscape and on y
                    // otherwise.
                    double csMarkOffset, lenMarkOffset;
                    if (renderData.bLandscape)
                    {
                        csMarkOffset = renderData.fCumulativeCutPageLen * renderData.xUPI;
                        lenMarkOffset = 0;
                        csMarkOffset += (double)(renderData.Location.Y);
                        lenMarkOffset += (double)(renderData.Location.X);

                    }
                    else
                    {
                        csMarkOffset = 0;
                        lenMarkOffset = renderData.fCumulativeCutPageLen * renderData.yUPI;
                        csMarkOffset += (double)(renderData.Location.X);
                        lenMarkOffset += (double)(renderData.Location.Y);
                    }
                    PointF sPoint = renderData.Location;
                    renderData.Location = new PointF((float)csMarkOffset, (float)lenMarkOffset);
                    foreach (EntityBase labelEntity in labelContent.LabelEntities)
                    {
                        if (labelEntity.CanCut)
                        {
                            RenderCutEntity(labelEntity);
                        }
                        else
                        {
                            // A group that cannot be cut itself is still passed whole to the cut
                            // renderer when any of its members can be cut.
                            GroupEntity groupEntity = labelEntity as GroupEntity;
                            if (groupEntity != null)
                            {
                                if (groupEntity.EntityList.Any(entity => entity.CanCut))
                                {
                                    RenderCutEntity(labelEntity);
                                }
                            }
                        }
                    }
                    renderData.Location = sPoint;
                }
            }
        }

        #region PrintJob Methods
        private void RenderPrintEntity(EntityBase labelEntity)
        {
            // Entity types without a renderer from the factory are skipped.
            IRenderer renderer = RendererFactory.GetRenderer(labelEntity.TypeId);
            if (renderer != null)
                renderer.Render(RenderData.DrawContext, labelEntity, DrawMode.Generating);
        }

        private void RenderCutEntity(EntityBase labelEntity)
        {
            // Uses the shared RenderData, whose Location RenderLabelContent has set to the cut
            // offset.
            IDirectLabelObjectRenderer labelObjectRenderer = DirectRenderersFactory.GetRenderer(labelEntity);
            labelObjectRenderer.Render(labelEntity, RenderData);
        }
        #endregion

        private void DrawLabelBackground(DirectRenderData renderData)
        {
        }
    }
}
