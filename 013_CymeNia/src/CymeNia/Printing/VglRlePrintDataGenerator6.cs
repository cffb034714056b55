using System;

namespace CymeNia.Printing
{
    /// <summary>
    /// The VglRlePrintDataGenerator6 printer driver is the same as the VglRlePrintDataGenerator5
    /// printer driver except that VglRlePrintDataGenerator driver handles binary files very
    /// differently.  It adds a custom header for each print job/file added to the binary print
    /// file.
    /// </summary>
    public class VglRlePrintDataGenerator6 : VglRlePrintDataGenerator5
    {
        /// <summary>
        /// Replaces Default rather than adding to it, so PrintJobStart skips the label size
        /// commands for this variant.
        /// </summary>
        protected override VglVariant VglVariantFlag => VglVariant.Apollo;

        /// <summary>
        /// Reused scratch buffer; BitConverter writes in machine byte order, which is little-endian
        /// on the usual platforms.
        /// </summary>
        private readonly byte[] _int32bytes = new byte[4];

        private long _printJobStreamOffset;
        private System.IO.Stream _printJobBinaryStream;
        /// <summary>
        /// The label count is written once per generator instance, ahead of the first job header
        /// only.
        /// </summary>
        private bool _wroteNumberOfLabels = false;

        /// <summary>
        /// Per-job header of two int32 fields: the job size at offset 0 and the name-section size
        /// at offset 4.
        /// </summary>
        private const long _headerSize = 2 * 4;

        /// <summary>
        /// The output stream must be seekable, because both header fields are filled in later by
        /// seeking back.
        /// </summary>
        protected override void OnPrintJobStart(DirectRenderData renderData)
        {
            _printJobBinaryStream = renderData.PrintJobOutputStream;

            if (!_wroteNumberOfLabels)
            {
                BitConverter.TryWriteBytes(new Span<byte>(_int32bytes), renderData.printJobPageCount);

                _printJobBinaryStream.Write(_int32bytes);
                _wroteNumberOfLabels = true;
            }

            _printJobStreamOffset = _printJobBinaryStream.Position;

            BitConverter.TryWriteBytes(new Span<byte>(_int32bytes), 0);

            // Placeholder for the size of the print job
            _printJobBinaryStream.Write(_int32bytes);

            // Second placeholder, later filled in with the size of the job name section.
            _printJobBinaryStream.Write(_int32bytes);
        }

        protected override void OnWritePrintJobName(DirectRenderData renderData)
        {
            // At this point this is the number of bytes written after the header, normally 0.
            long positionOfSavedSizeField = _printJobBinaryStream.Position - _printJobStreamOffset - _headerSize;

            // Uses the client id instead of the document name, which the Default variant writes.
            VglStxCommands.SendPrintJobName(_printJobBinaryStream, renderData.Options.PrintJobClientId);

            long last = _printJobBinaryStream.Position;

            _printJobBinaryStream.Position = _printJobStreamOffset + 4;

            // Includes the 4-byte "STX K 00 0A" prefix, but not the name text or its CR.
            var fileSize = (int)(positionOfSavedSizeField + 4);

            BitConverter.TryWriteBytes(new Span<byte>(_int32bytes), fileSize);

            _printJobBinaryStream.Write(_int32bytes);

            _printJobBinaryStream.Position = last;
        }

        protected override void OnPrintJobEnd(DirectRenderData renderData)
        {
            long last = _printJobBinaryStream.Position;

            // The size excludes the 8-byte header, so it counts only the command bytes of this
            // job.
            long size = last - _printJobStreamOffset - _headerSize;

            long savedEnd = _printJobBinaryStream.Position;
            _printJobBinaryStream.Position = _printJobStreamOffset;

            BitConverter.TryWriteBytes(new Span<byte>(_int32bytes), (int)size);

            // Write the size of the print job
            _printJobBinaryStream.Write(_int32bytes);

            _printJobBinaryStream.Position = savedEnd;
        }
    }
}
