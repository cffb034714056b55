/*
 * Builds one color plane of a raster print job one line at a time. Callers set bits in a single
 * line buffer with SetPixel or BeginFill/EndFill. NextLine then encodes that line into a private
 * MemoryStream and clears the buffer. For RLE output, NextLine run-length compresses each line,
 * folds identical consecutive lines into a repeat count and counts blank lines instead of writing
 * them, and these pending counts are flushed in order before any later data. For JSON output each
 * line goes to the generator at full width. SpoolPanel flushes the pending counts, copies or hands
 * the buffered stream to the job, optionally preceded by a ribbon color, and resets the panel for
 * the next page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PE.Common;

namespace CymeNia.Printing
{
    public class ColorPanel
    {
        /// <summary>
        /// Start of a pending horizontal fill, stored as a byte index plus a one-bit mask; 0 and 0
        /// mean no fill has been started.
        /// </summary>
        private int m_idxBeginFill;
        private byte m_mskBeginFill;

        /// <summary>
        /// Last line written in RLE mode, kept so that identical following lines can be detected;
        /// it is allocated only when the generator supports line repeats and stays null otherwise.
        /// </summary>
        byte[] m_pRepeatLine;
        /// <summary>
        /// Number of valid bytes in the saved line.
        /// </summary>
        int m_nRepeatLineByteCnt;
        /// <summary>
        /// Identical lines seen after the saved one that have not yet been written as a repeat
        /// command.
        /// </summary>
        int m_nRepeatLineCount;

        public bool m_bOverPrint;
        /// <summary>
        /// Line width in bytes, eight pixels per byte, with the first pixel of each byte in the
        /// 0x80 bit.
        /// </summary>
        private int m_nRasterLineByteCount;
        private int m_nRasterLinePixelCount;
        private byte[] m_RasterLineData;
        /// <summary>
        /// Blank RLE lines waiting to be written as a single empty-lines command.
        /// </summary>
        private int m_nEmptyLineCount;
        private int m_nEmptyLineCount_When_SpoolPanel;
        private int m_cWritten; // index to highest written byte+1
        /// <summary>
        /// Byte index of the first SetPixel call on the current line, which is not necessarily the
        /// leftmost byte.
        /// </summary>
        private int m_cFirstWritten;
        private byte m_bWrittenMask;
        /// <summary>
        /// Per-panel buffer; the encoded lines stay here until SpoolPanel copies them to the job
        /// stream or discards them.
        /// </summary>
        private Stream m_PrintJobOutputStream;
        private int m_nRasterLineCount;

        public int m_nPrinterColor;
        public List<int> m_nDrawingColors;
        private PrinterLanguageImageType m_plImageType;
        /// <summary>
        /// Set once any line of this panel had pixels or a process-color line was added; SpoolPanel
        /// clears it.
        /// </summary>
        private bool m_panelHasWrittenPixel;

        public ColorPanel(DirectRenderData renderData, int nPrinterColor, int nRasterLinePixelCount, bool bIsOverPrint)
        {
            m_nPrinterColor = nPrinterColor;
            m_nRasterLinePixelCount = nRasterLinePixelCount;
            m_bOverPrint = bIsOverPrint;
            m_nDrawingColors = new List<int>();

            m_idxBeginFill = 0;
            m_mskBeginFill = 0;

            m_nEmptyLineCount = 0;
            m_cWritten = 0;
            m_cFirstWritten = 0;
            m_bWrittenMask = 0;
            m_nRasterLineCount = 0;
            m_panelHasWrittenPixel = false;

            // Rounds up to whole bytes: 100 pixels need (100 + 7) / 8 = 13 bytes, and the last
            // byte holds 4 pixels.
            this.m_nRasterLineByteCount = (this.m_nRasterLinePixelCount + 7) / 8;
            m_RasterLineData = new byte[m_nRasterLineByteCount];
            for (int i = 0; i < m_nRasterLineByteCount; i++)
                this.m_RasterLineData[i] = (byte)0;

            m_pRepeatLine = null;
            m_nRepeatLineByteCnt = 0;
            m_nRepeatLineCount = 0;
            // Without a repeat buffer, CheckForLineRepeat reports every line as new, so no repeat
            // commands are produced.
            if (renderData.plGenerator.SupportsLineRepeat())
            {
                m_pRepeatLine = new byte[m_nRasterLineByteCount];
                for (int i = 0; i < m_nRasterLineByteCount; i++)
                    this.m_pRepeatLine[i] = 0;
            }
            // The image type chosen here decides how NextLine, SendGraphicsLine, WasPanelWrittenIn
            // and SpoolPanel treat the data.
            m_plImageType = renderData.plGenerator.PrinterLanguageImageTypeSupported();
            m_PrintJobOutputStream = new MemoryStream();
        }

        public void AddDrawingColor(int nDrawingColor)
        {
            m_nDrawingColors.Add(nDrawingColor);
        }

        public bool IsOverPrint()
        {
            return m_bOverPrint;
        }

        /// <summary>
        /// Only records the start point; nothing is drawn until EndFill walks from here to its end
        /// point.
        /// </summary>
        public void BeginFill(int Index, byte mask) {
            m_idxBeginFill = Index;
            m_mskBeginFill = mask;
        }

        /// <summary>
        /// Sets every pixel from the BeginFill point to the given end point inclusive, moving right
        /// one bit at a time and rolling from mask 0x01 to mask 0x80 of the next byte.
        /// </summary>
        public void EndFill(int Index, byte mask, int nFillTrim)
        {
            // The trim modes keep only about four bytes of a longer span. Left trimming moves the
            // start to the end's bit four bytes earlier, and right trimming moves the end to the
            // start's bit four bytes later, so 33 pixels remain. Example: a fill from byte 2 to
            // byte 10 at mask 0x20 with left trim starts at byte 6, mask 0x20.
            if (nFillTrim == (int)FillTrimMode.TrimOnLeftSide)
            {
                if (Index - m_idxBeginFill > 4)
                {
                    m_idxBeginFill = Index - 4;
                    m_mskBeginFill = mask;
                }
            }
            else if (nFillTrim == (int)FillTrimMode.TrimOnRightSide)
            {
                if (Index - m_idxBeginFill > 4)
                {
                    Index = m_idxBeginFill + 4;
                    mask = m_mskBeginFill;
                }
            }
 
            // The walk stops on reaching the end bit, or when the start passes the end byte, which
            // also ends it if the end mask is never hit exactly.
            while (true) 
            {
                if (m_idxBeginFill > Index)
                    break;
                SetPixel(m_idxBeginFill, m_mskBeginFill);
                if ((m_idxBeginFill == Index) && (m_mskBeginFill == mask))
                    break;
                m_mskBeginFill >>= 1;
                if (m_mskBeginFill == 0)
                {
                    m_idxBeginFill++;
                    m_mskBeginFill = 0x80;
                }
            }
            // Resets the start so each fill needs its own BeginFill.
            m_idxBeginFill = 0;
            m_mskBeginFill = 0;
        }

        /// <summary>
        /// Locates the rightmost run of set pixels on the current line. It scans the last written
        /// byte from mask 0x01 toward 0x80 for the rightmost set bit, counts set bits leftward
        /// until a clear bit, then steps right from that clear bit by half the count. Example: with
        /// byte 1 = 0x0F and m_cWritten 2, the run has four pixels, the scan stops at (1, 0x10),
        /// and stepping 2 gives (1, 0x04). Returns false when nothing is written, when the last
        /// written byte has no set bit, or when the run reaches the start of the line.
        /// </summary>
        public bool CalcLastSolidCtrPt(out int pIndex, out byte pMask) 
        {
            pIndex = 0;
            pMask = 0;
            if (m_cWritten == 0)
                return false;
 
            int nByteCount = 0;
 
            int idxStart = m_cWritten - 1;
            byte mskStart = 0x01;
            while (mskStart != 0) 
            {
                if ((mskStart & m_RasterLineData[idxStart]) != 0)
                    break;
                mskStart <<= 1;
            }
            while (true)
            {
                if (idxStart < 0)
                    break;
                if ((m_RasterLineData[idxStart] & mskStart) == 0)
                    break;
                nByteCount++;
                // Shifting a byte past 0x80 yields 0, which moves the scan to bit 0x01 of the byte
                // on the left.
                if ((mskStart <<= 1) == 0)
                {
                    idxStart--;
                    mskStart = 0x01;
                }
            }
            if (mskStart == 0 || idxStart < 0)
                return false;
            // The count is in pixels; integer halving rounds down, so runs of 4 and 5 both step
            // two pixels from the clear bit.
            nByteCount /= 2;
            while (nByteCount-- > 0) 
            {
                if ((mskStart >>= 1) == 0) 
                {
                    mskStart = 0x80;
                    idxStart++;
                }
            }
            pMask = mskStart;
            pIndex = idxStart;
            return true;
        }

        /// <summary>
        /// ORs the mask into the line, so setting a bit twice leaves it set, and records the
        /// written span that NextLine and CalcLastSolidCtrPt use.
        /// </summary>
        public void SetPixel(int nIndex, byte mask) 
        {
            if (m_cWritten == 0)
                m_cFirstWritten = nIndex;
            m_RasterLineData[nIndex] |= mask;
            // Keeps the highest index seen, so a SetPixel further left never shortens the span
            // that is sent.
            if (nIndex + 1 > m_cWritten)
                m_cWritten = nIndex+1;	// index to highest written byte+1
            // Keeps only the mask of the most recent call.
            m_bWrittenMask = mask;
        }

        /// <summary>
        /// Ends the current line, counts it nLineRepeatCount times, encodes it according to the
        /// image type and clears the buffer for the next line.
        /// </summary>
        public void NextLine(DirectRenderData renderData, int nPixelCount, int nLineRepeatCount)
        {
            if (m_cWritten != 0) m_panelHasWrittenPixel = true;

            if (m_plImageType == PrinterLanguageImageType.RLE)
            {
                // In RLE mode only the first m_cWritten bytes are sent; the bytes past the highest
                // written one are all zero.
                if (m_cWritten != 0)
                {
                    // Pending blank lines go out first so the output keeps the page's line order.
                    if (m_nEmptyLineCount != 0)
                        SendEmptyLines(renderData);
                    // A match was already counted once inside CheckForLineRepeat, so only the
                    // remaining nLineRepeatCount - 1 copies are added here; a new line is instead
                    // written out nLineRepeatCount times.
                    if (CheckForLineRepeat(renderData, m_RasterLineData, m_cWritten) == false)
                    {
                        for (int i = 0; i < nLineRepeatCount; i++)
                            CompressAddLine(renderData, m_RasterLineData, (short)m_cWritten);
                    }
                    else
                        m_nRepeatLineCount += nLineRepeatCount - 1;

                    for (int i = 0; i < m_nRasterLineByteCount; i++)
                        m_RasterLineData[i] = 0;
                    m_cWritten = 0;
                    m_cFirstWritten = 0;
                }
                else
                {
                    // A blank line ends any run of repeats: the pending repeat count is written
                    // and the saved pattern is cleared before the blank is counted.
                    SendLineRepeat(renderData, true);
                    m_nEmptyLineCount += nLineRepeatCount;
                }
            }
            else if (m_plImageType == PrinterLanguageImageType.JSON)
            {
                // JSON output always sends the full line width, blank or not, and sends it once;
                // nLineRepeatCount only advances m_nRasterLineCount.
                renderData.plGenerator.SendGraphicsLine(m_PrintJobOutputStream, m_RasterLineData, (short)m_nRasterLineByteCount);

                for (int i = 0; i < m_nRasterLineByteCount; i++)
                    m_RasterLineData[i] = 0;
                m_cWritten = 0;
                m_cFirstWritten = 0;
            }
            else
            {
                // Other image types keep nothing; the line is only cleared.
                for (int i = 0; i < m_nRasterLineByteCount; i++)
                    m_RasterLineData[i] = 0;
                m_cWritten = 0;
                m_cFirstWritten = 0;
            }
            // An unfinished fill does not carry over to the next line.
            m_idxBeginFill = 0;
            m_mskBeginFill = 0;
            m_nRasterLineCount += nLineRepeatCount;
        }

        /// <summary>
        /// Writes a ready-made line straight to the panel stream, bypassing the line buffer,
        /// compression, repeat detection and blank-line counting; 12 pixels give (12 + 7) / 8 = 2
        /// bytes.
        /// </summary>
        public void FillProcessColorLine(DirectRenderData renderData, byte[] pByte, short nPixelCount)
        {
            m_panelHasWrittenPixel = true;
 
            short nByteCount = (short)((nPixelCount+7)/8);
            SendGraphicsLine(renderData, pByte, nByteCount);
        }

        /// <summary>
        /// Writes the pending repeat count before the blank-line count, because the repeats belong
        /// to the line above the gap, then zeroes the blank count.
        /// </summary>
        private void SendEmptyLines(DirectRenderData renderData)
        {
            SendLineRepeat(renderData, true);
 
            renderData.plGenerator.SendEmptyLines(m_PrintJobOutputStream, m_nEmptyLineCount);

            m_nEmptyLineCount = 0;
        }

        private void SendLineRepeat(DirectRenderData renderData, bool clearRepeatLine)
        {
            // The length is read before the reset below zeroes m_nRepeatLineByteCnt, so the clear
            // still covers the saved bytes.
            int nRepeatLineByteCount = m_nRepeatLineByteCnt;
            if (this.m_nRepeatLineCount > 0)
            {
                renderData.plGenerator.SendLineRepeat(m_PrintJobOutputStream, m_nRepeatLineCount);
                m_nRepeatLineCount = 0;
                m_nRepeatLineByteCnt = 0;
            }
            // Callers pass false only when the saved line is about to be overwritten anyway.
            if (clearRepeatLine)
            {
                for (int i = 0; i < nRepeatLineByteCount; i++)
                    m_pRepeatLine[i] = 0;

            }
        }

        /// <summary>
        /// Returns true when the line has the same length and bytes as the saved line, and in that
        /// case just increments the repeat count. Otherwise it writes out any pending repeats,
        /// saves this line as the new pattern and returns false so that the caller writes it.
        /// Example: with three identical lines, the first is saved and written, the next two raise
        /// the count to 2, and the next different line, blank line or spool emits one repeat
        /// command for 2. With no repeat buffer it always returns false.
        /// </summary>
        private bool CheckForLineRepeat(DirectRenderData renderData, byte[] pBuff, int nBuffByteCount)
        {
            bool bResult = true;
      
            if (m_pRepeatLine != null)
            {
                if (nBuffByteCount == m_nRepeatLineByteCnt) 
                {
                    bResult = false;	// assume lines are the same
                    int idx = nBuffByteCount;
                    // Compares from the last byte toward the first and stops at the first
                    // difference.
                    while (--idx >= 0 && bResult == false) 
                    {
                        if (m_pRepeatLine[idx] != pBuff[idx])
                            bResult = true;		// scan and compare both lines
                    }
                }
                if (bResult) 
                {
                    SendLineRepeat(renderData, false);	// send any previous repeated lines
                    m_nRepeatLineByteCnt = nBuffByteCount;			// length of new pattern
                    for (int i = 0; i < m_nRepeatLineByteCnt; i++)
                        m_pRepeatLine[i] = pBuff[i];		// save new repeated pattern
                }
                else
                {
                    m_nRepeatLineCount++;	// just increment repeat count
                }
            }

            return (bResult) ? false : true;
        }

        /// <summary>
        /// For RLE the test is whether the panel stream holds bytes, so blank lines or repeats that
        /// are still only counted do not make the panel written. For JSON the test is the pixel
        /// flag, and other image types report false.
        /// </summary>
        public bool WasPanelWrittenIn()
        {
            bool panelWasWrittenIn = false;

            if (m_plImageType == PrinterLanguageImageType.RLE)
            {
                if (m_PrintJobOutputStream.Length != 0)
                    panelWasWrittenIn = true;
            }
            else if (m_plImageType == PrinterLanguageImageType.JSON)
            {
                panelWasWrittenIn = m_panelHasWrittenPixel;
            }
            return panelWasWrittenIn;
        }

        public bool SpoolPanel(DirectRenderData renderData, bool bMono, int nPromptType, 
            bool bPrintInOrderSent, bool bPageEnd, bool bDiscardPanel, bool bSendEmptyColorPanel, 
            ref bool bEmptyColorPanelWasSent)
        {
            bool bSpooled = false;

            // Keeps the blank-line count as it was on entry, before the resets below.
            m_nEmptyLineCount_When_SpoolPanel = m_nEmptyLineCount;

            // discard panel (default to false)
            if (bDiscardPanel)
            {
                // Discarding drops the buffered stream and all pending counts and reports success
                // without writing anything.
                m_nEmptyLineCount = 0;
                m_nRasterLineCount = 0;
                m_nRepeatLineCount = 0;
                m_nRepeatLineByteCnt = 0;
                m_PrintJobOutputStream.SetLength(0);
                m_panelHasWrittenPixel = false;
                return true;
            }

            bool panelWasWrittenIn = WasPanelWrittenIn();
            // A panel with no data is skipped unless empty panels are requested, blank lines are
            // pending and no empty panel has been sent yet through the shared
            // bEmptyColorPanelWasSent flag; JSON mono output never takes this path.
            if (!(m_plImageType == PrinterLanguageImageType.JSON && bMono) && !panelWasWrittenIn)
            {
                if ((!bSendEmptyColorPanel || (m_nEmptyLineCount == 0)) || (bEmptyColorPanelWasSent))
                {
                    m_nEmptyLineCount = 0;
                    m_nRasterLineCount = 0;
                    return true;
                }
                // Setting the caller's flag makes later calls that pass the same variable skip
                // their empty panels.
                bEmptyColorPanelWasSent = true;
            }

            // next send any line repeats
            SendLineRepeat(renderData, true);

            // next send empty lines
            if (m_nEmptyLineCount != 0)
                SendEmptyLines(renderData);

            // A panel with nothing buffered returns false, though its counters are still reset
            // below.
            if (m_PrintJobOutputStream.Length != 0)
            {
                // send the raster graphics
                if (bMono || panelWasWrittenIn == false)
                {
                    // Mono jobs and panels with no written pixels are sent without a color: JSON
                    // passes a null color and RLE copies the stream as is.
                    if (m_plImageType == PrinterLanguageImageType.JSON)
                    {
                        renderData.plGenerator.SendMonoBitmap(renderData, null, m_PrintJobOutputStream);
                        bSpooled = true;
                    }
                    else
                    {
                        bSpooled = SendRasterData(renderData);
                    }
                }
                else
                {
                    // In RLE mode a color panel gets a ribbon color command written to the job
                    // stream first, so it comes before the raster data copied after it; in JSON
                    // mode the printer color is passed to the bitmap call.
                    if (m_plImageType == PrinterLanguageImageType.JSON)
                    {
                        renderData.plGenerator.SendMonoBitmap(renderData, m_nPrinterColor, m_PrintJobOutputStream);
                        bSpooled = true;
                    }
                    else
                    {
                        renderData.plGenerator.SetRibbonColor(renderData.PrintJobOutputStream,
                            m_bOverPrint, nPromptType, bPrintInOrderSent, m_nPrinterColor);
                        bSpooled = SendRasterData(renderData);
                    }
                }
            }

            // Clears the counters and the memory stream, so the next spool starts with an empty
            // panel.
            m_PrintJobOutputStream.SetLength(0);
            m_nRasterLineCount = 0;
            m_panelHasWrittenPixel = false;
            return bSpooled;
        }

        /// <summary>
        /// Announces how many run bytes follow for one compressed line; CompressLine computes that
        /// count before writing the bytes.
        /// </summary>
        private void StartRunLengthLine(DirectRenderData renderData, int num)
        {
            renderData.plGenerator.StartRunLengthLine(this.m_PrintJobOutputStream, num);
        }

        /// <summary>
        /// Falls back to the uncompressed line when CompressLine declines, so each line is written
        /// one way or the other.
        /// </summary>
        private void CompressAddLine(DirectRenderData renderData, byte[] ptr, short cnt)
        {
            if (CompressLine(renderData, ptr, cnt) == false)
                SendGraphicsLine(renderData, ptr, cnt);
        }

        /// <summary>
        /// In RLE mode the generator either writes only a line header, with the panel appending the
        /// raw bytes, or writes the whole line itself. In JSON mode the line is always left to the
        /// generator, and other image types write nothing.
        /// </summary>
        private void SendGraphicsLine(DirectRenderData renderData, byte[] pData, short nByteCount)
        {
            if (m_plImageType == PrinterLanguageImageType.RLE)
            {
                if (renderData.plGenerator.UseStartGraphicsLine())
                {
                    renderData.plGenerator.StartGraphicsLine(this.m_PrintJobOutputStream, nByteCount);
                    this.m_PrintJobOutputStream.Write(pData, 0, nByteCount);
                }
                else
                {
                    renderData.plGenerator.SendGraphicsLine(this.m_PrintJobOutputStream, pData, nByteCount);
                }
            }
            
            if(m_plImageType == PrinterLanguageImageType.JSON)
            {
                renderData.plGenerator.SendGraphicsLine(this.m_PrintJobOutputStream, pData, nByteCount);
            }
        }

        /// <summary>
        /// Run-length encodes a line of bits into the panel stream, returning false without writing
        /// when it finds at least as many runs as the line has bytes. The first pass walks pixels
        /// from bit 0x80 of each byte and keeps the current color as 0 or all ones, so an XOR shows
        /// the changed bits; each color change stores the finished run length, with bit 0x8000 set
        /// for a run of set pixels. The second pass splits runs into pieces of up to 128 pixels,
        /// one output byte per piece, with bit 0x80 holding the color and the low 7 bits the length
        /// minus one.
        /// </summary>
        private bool CompressLine(DirectRenderData renderData, byte[] dataPtr, short cnt)
        {
            uint[] dataBuf = new uint[1536];
            uint nybbleCount;
            uint uiDataBufCount;
            uint nCount;
            uint pData;
            uint nCurrColor;
            uint nOrigColor;
            uint uiWord;
            int nDataI = 0;

            nCurrColor = 0;
            nCount = 0;
            uiDataBufCount = 0;
            nybbleCount = (uint)cnt;

            for (; cnt > 0; cnt--, nDataI++)
            {
                uint nXorResult;
                // A zero XOR means all eight pixels continue the current run, so the byte is
                // counted without inspecting its bits.
                if ((nXorResult = dataPtr[nDataI] ^ nCurrColor) != 0)
                {
                    if ((nXorResult & 0x80) != 0)
                    {
                        // Flipping nXorResult together with the color keeps its remaining bits
                        // relative to the new run color. A set pixel at the very start of a line
                        // first stores a clear run of length 0, which later produces no output
                        // bytes.
                        dataBuf[(int)uiDataBufCount++] = nCount | (nCurrColor & 0x8000);
                        nCount = 0;
                        nCurrColor = ~nCurrColor;
                        nXorResult = ~nXorResult;
                    }
                    nCount++;

                    if ((nXorResult & 0x40) != 0)
                    {
                        dataBuf[(int)uiDataBufCount++] = nCount | (nCurrColor & 0x8000);
                        nCount = 0;
                        nCurrColor = ~nCurrColor;
                        nXorResult = ~nXorResult;
                    }
                    nCount++;
                
                    if ((nXorResult & 0x20) != 0)
                    {
                        dataBuf[(int)uiDataBufCount++] = nCount | (nCurrColor & 0x8000);
                        nCount = 0;
                        nCurrColor = ~nCurrColor;
                        nXorResult = ~nXorResult;
                    }
                    nCount++;
                
                    if ((nXorResult & 0x10) != 0)
                    {
                        dataBuf[(int)uiDataBufCount++] = nCount | (nCurrColor & 0x8000);
                        nCount = 0;
                        nCurrColor = ~nCurrColor;
                        nXorResult = ~nXorResult;
                    }
                    nCount++;

                    if ((nXorResult & 0x08) != 0)
                    {
                        dataBuf[(int)uiDataBufCount++] = nCount | (nCurrColor & 0x8000);
                        nCount = 0;
                        nCurrColor = ~nCurrColor;
                        nXorResult = ~nXorResult;
                    }
                    nCount++;

                    if ((nXorResult & 0x04) != 0)
                    {
                        dataBuf[(int)uiDataBufCount++] = nCount | (nCurrColor & 0x8000);
                        nCount = 0;
                        nCurrColor = ~nCurrColor;
                        nXorResult = ~nXorResult;
                    }
                    nCount++;

                    if ((nXorResult & 0x02) != 0)
                    {
                        dataBuf[(int)uiDataBufCount++] = nCount | (nCurrColor & 0x8000);
                        nCount = 0;
                        nCurrColor = ~nCurrColor;
                        nXorResult = ~nXorResult;
                    }
                    nCount++;

                    if ((nXorResult & 0x01) != 0)
                    {
                        dataBuf[(int)uiDataBufCount++] = nCount | (nCurrColor & 0x8000);
                        nCount = 0;
                        nCurrColor = ~nCurrColor;
                        nXorResult = ~nXorResult;
                    }
                    nCount++;
                    
                    // Gives up as soon as the run count reaches the input byte count.
                    if (uiDataBufCount >= nybbleCount)
                        return false;
                }
                else
                {
                    nCount += 8;
                }
            }
            // A trailing run of clear pixels is not stored; only a trailing run of set pixels is.
            if ((nCurrColor & 0x8000) != 0)
            {
                dataBuf[(int)uiDataBufCount++] = nCount | (nCurrColor & 0x8000);
            }
        
            if (uiDataBufCount >= nybbleCount)
                return false;

            uint uiWordCnt = uiDataBufCount;
            uiDataBufCount = 0;
            nybbleCount = 0;
 
            // Each run needs one byte per 128 pixels, rounded up: a run of 300 needs (300 + 127)
            // >> 7 = 3 bytes.
            for (; uiDataBufCount < uiWordCnt; uiDataBufCount++)
                nybbleCount += ((dataBuf[(int)uiDataBufCount] & 0x7FFF) + 127) >> 7;
            this.StartRunLengthLine(renderData, (int)nybbleCount);
       
            uiDataBufCount = 0;
            for (; uiDataBufCount < uiWordCnt; uiDataBufCount++)
            {
                pData = (dataBuf[(int)uiDataBufCount] & 0x7FFF);
                nOrigColor = ((dataBuf[(int)uiDataBufCount] & 0x8000) >> 8);
                for (; pData > 0; pData -= nybbleCount+1)
                {
                    nybbleCount = pData - 1;
                    if (nybbleCount > 127)
                        nybbleCount = 127;
                    uiWord = nybbleCount | nOrigColor;
                    this.m_PrintJobOutputStream.WriteByte((byte)uiWord);
                }
            }
            return true;
        }
        
        /// <summary>
        /// Rewinds the panel stream before copying, because writing leaves its position at the end
        /// and CopyTo starts from the current position; it returns true whenever the copy does not
        /// throw.
        /// </summary>
        private bool SendRasterData(DirectRenderData renderData)
        {
            bool bSuccess = true;
            m_PrintJobOutputStream.Position = 0;
            m_PrintJobOutputStream.CopyTo(renderData.PrintJobOutputStream);
            return bSuccess;
        }
    }
}
