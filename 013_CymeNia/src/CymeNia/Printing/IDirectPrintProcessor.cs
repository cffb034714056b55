/*
 * Declares a print processor that is identified by ProcessorTypeId and reports through IsPrinting
 * whether it is busy; Print receives the options, printer details, region, drawing-context factory
 * and a destination Stream.
 */
using PE.Printing;

using PE.PrinterServices;
using PE.Renderers;

using CymeNia.Common;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;

namespace CymeNia.Printing;

/// <summary>
/// Interface to all direct print language generators
/// </summary>
public interface IDirectPrintProcessor
{
  Guid ProcessorTypeId { get; }

  bool IsPrinting { get; }

  void Print(
    PrintOptions options,
    PrinterInformation printInfo,
    Region region,
    IDrawingContextFactory iDrawingContextFactory,
    Stream stream,
    PrinterLengthInfo printerLengthInfo);
}
