/*
 * Declares how cut outlines reach a printer: per page, a start call, point-array paths and an end
 * call, all sharing one DirectRenderData.
 */
using System.Drawing;

namespace CymeNia.Printing;

[CLSCompliant(false)]
public interface ICutDataPrinterLanguageGenerator
{
  void CutPageStart(DirectRenderData renderData);

  void CutPageEnd(DirectRenderData renderData);

  void CutPath(
      DirectRenderData renderData,
      Point[] points,
      int nNumPoints,
      bool bClosePath);
}
