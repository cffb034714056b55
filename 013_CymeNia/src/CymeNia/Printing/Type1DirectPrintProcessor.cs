/*
 * Turns a label region into printer-language output for direct label printers. Print validates and
 * adjusts the region and options, and a DirectPaginator splits the region into pages. PrintTheJob
 * then picks a per-driver generator and drives it through job, page and cut start/end calls. Each
 * printed page is rendered band by band into a bitmap, and its pixels are packed bit by bit into
 * ColorPanel buffers: one mono panel, or eight spot-color panels chosen by nearest RGB match. The
 * panels are then spooled in an order aligned with the installed ribbon colors. Per-job state
 * lives in m_renderData and the other m_ fields, which Print sets up before anything else runs;
 * IsPrinting guards against a second job starting meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

using PE.Printing;
using CymeNia.UDF;
using PE.PrinterServices;
using PE.Renderers;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.Common;
using CymeNia.Common.Framework;

namespace CymeNia.Printing
{
    public class Type1DirectPrintProcessor : IDirectPrintProcessor
	{
		/// <summary>
		/// A handler returns false to cancel the print; true or null lets printing continue (see
		/// GetColorPanelOrder).
		/// </summary>
		public delegate bool? RibbonNotInstalledEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Debug sink used by the band loop, writing "category - message" through ProxyLogger; it
		/// may be replaced or set to null, and the band loop checks for null before each call.
		/// </summary>
		public static Action<string, string> Logger = (category, message) => ProxyLogger.Instance.Debug(typeof(Type1DirectPrintProcessor), category + " - " + message);

		/// <summary>
		/// Static, so a handler attached here serves every instance; it is raised at most once per
		/// job, when spot-color data falls on panels that have no installed ribbon.
		/// </summary>
		public static event RibbonNotInstalledEventHandler RibbonNotInstalled;
		/// <summary>
		/// Fixed identifier returned by ProcessorTypeId; every instance reports the same value.
		/// </summary>
		private Guid m_typeId = new Guid("c7d5bb52-83c7-4937-aa26-584d75a1ff7a");
		public Guid ProcessorTypeId { get { return m_typeId; } }

		/// <summary>
		/// True from the start of Print until its normal end; a second Print call while it is true
		/// throws InvalidOperationException.
		/// </summary>
		public bool IsPrinting { get; private set; }

		/// <summary>
		/// Built in Print from the adjusted region width and height; BuildPrintPages and
		/// DoesPrintJobContainData read pages from it, and it is released when the job ends.
		/// </summary>
		private DirectPaginator m_paginator;

		private Region m_region;
		private PrintOptions m_options;

		/// <summary>
		/// Attached to m_options.Tag for the duration of the job and detached again before Print
		/// returns.
		/// </summary>
		private DirectInternalPrintData m_internalOptions;

		/// <summary>
		/// Created by PrintTheJob and set to null at its end; almost every other method reads or
		/// writes it, so those methods only work while PrintTheJob is running.
		/// </summary>
		private DirectRenderData m_renderData;

		/// <summary>
		/// Prints synchronously to outputStream: prepares options and region, builds the paginator,
		/// runs the job, then clears the per-job fields.
		/// </summary>
		public void Print(PrintOptions options, PrinterInformation printerInfo, Region region, IDrawingContextFactory drawingContextFactory, Stream outputStream, PrinterLengthInfo printerLengthInfo)
		{
			// A null region or a job already in progress is rejected before any state is touched.
			if ((region == null) || (IsPrinting))
				throw new InvalidOperationException();

			IsPrinting = true;

			// The part information reshapes the region first, so the z-order sort and label
			// counting below see the part-adjusted entities.
			options.LabelPartInfo.UpdateRegionFromPartInfo(region, printerInfo.DriverName);

			region.SortByZOrder();

			if (options.LabelsToPrint == LabelsToPrint.AllLabels)
			{
				// The total count comes from the last label with content. When the region has zone
				// containers, only labels whose zone text is non-empty count. Example: labels 0 to
				// 4 exist but only 0 to 2 hold zone text, so the last is label 2 and the total is
				// 3.
				LabelContent lastLabel = region.LabelEntities.Any(e => (e is ZoneContainerEntity)) ?
					region.LabelContents.LastOrDefault(lc => lc.LabelEntities.OfType<ZoneContainerEntity>()
						.SelectMany(zce => zce.LabelEntities.Cast<RichTextEntity>())
						.Any(rte => rte.Value.Text != string.Empty)) :
					region.LabelContents.LastOrDefault(lc => lc.LabelEntities.Any());
				// No label with content still yields one label, so the total is never zero.
				if (lastLabel == null)
					options.TotalLabelCount = 1;
				else
					options.TotalLabelCount = lastLabel.LabelNumber + 1;
			}

			#region Assign Member Variables

			m_internalOptions = new DirectInternalPrintData();

			m_region = region;

			// The options object is shared with the caller; its Tag, ColorType, DrawMode and
			// PageMaxColorCount are changed during the job.
			m_options = options;
			m_options.Tag = m_internalOptions;

			int labelNumber = 0;
			// Only label 0 is checked. Its override length, divided by 10000, replaces the region
			// height before margins are adjusted.
			LabelContent labelContent = m_region.LabelContents.Find(labelNumber);
			if (labelContent != null)
				if (labelContent.OverrideLabelLength.HasValue)
					m_region.Height = (double)labelContent.OverrideLabelLength.Value / 10000;
			
			// Based on the printer, do some adjusting to the m_region's width and height
			AdjustForPrinter();
			
			// Copied after AdjustForPrinter, so the internal data holds the zeroed margins and the
			// reduced page size.
			m_internalOptions.LeftMargin = m_region.PageProperties.LeftMargin;
			m_internalOptions.TopMargin = m_region.PageProperties.TopMargin;
			m_internalOptions.PageWidth = m_region.Width;
			m_internalOptions.PageHeight = m_region.Height;
			// The paginator is given the adjusted size, which is the same size recorded in
			// m_internalOptions.
			m_paginator = new DirectPaginator(region, options, m_region.Width, m_region.Height);

			#endregion Assign Member Variables

			PrintTheJob(drawingContextFactory, outputStream, printerLengthInfo);

			// Clearing these drops per-job references. m_region and m_options keep pointing at the
			// last job's objects.
			m_internalOptions = null;
			m_options.Tag = null;
			m_paginator = null;

			IsPrinting = false;
		}

		/// <summary>
		/// Every printer currently gets the same adjustment, which zeroes the margins.
		/// </summary>
		private void AdjustForPrinter()
		{
			AdjustForSyranexBMP51Printer();
		}


		private void AdjustForSyranexBBP31Printer()
		{
			SetMarginsToZero();
		}

		private void AdjustForSyranexBBP33Printer()
		{
			SetMarginsToZero();
		}

		private void AdjustForSyranexGlobalMarkPrinter()
		{
			SetMarginsToZero();
		}

		private void AdjustForSyranexBMP51Printer()
		{
			SetMarginsToZero();
		}

		private void AdjustForSyranexBMP71Printer()
		{
			SetMarginsToZero();
		}

		private void AdjustForSyranexBBP35Printer()
		{
			SetMarginsToZero();
		}

		private void AdjustForSyranexBBP85Printer()
		{
			SetMarginsToZero();
		}


		/// <summary>
		/// Folds the margins into the page size. For example, width 4 with left margin 0.25 becomes
		/// width 3.75 with margin 0. Calling this twice on one region would subtract nothing more,
		/// because the margins are already zero.
		/// </summary>
		private void SetMarginsToZero()
		{
			m_region.Width -= m_region.PageProperties.LeftMargin;
			m_region.Height -= m_region.PageProperties.TopMargin;

			m_region.PageProperties.LeftMargin = 0;
			m_region.PageProperties.TopMargin = 0;
		}


		/// <summary>
		/// Chooses the printer-language generator from the driver name and sets the per-driver
		/// flags in m_renderData. m_renderData must already exist, and BuildPrintPages depends on
		/// the bPrintEmptyPages value set here.
		/// </summary>
		private void SetupPrinterControls()
		{
			IPrinter printer = m_options.SelectedPrinter;

			// Ribbon state is reset for each job. Resetting the notified flag lets
			// RibbonNotInstalled fire once in every job.
			m_renderData.RibbonPanelIndex = 0;
			m_renderData.RibbonColors = null;
			m_renderData.UserNotifiedAboutNonInstalledRibbonColors = false;
			// Defaults to true; the first two case groups keep it, and every other group turns it
			// off.
			m_renderData.bPrintEmptyPages = true;

			bool bMonoColor = false;
			string driverName = m_renderData.Options.SelectedPrinter.PrinterInfo.DriverName;

			switch (driverName)
			{
				case "M611":
				case "i5300":
				case "S3700":
				case "i7500":
					// In this group, color capability comes from the PrinterData entry whose
					// DriverName matches. A non-mono entry switches the job to spot-color panels.
					PrinterData printerData = PrinterData.PrinterDataList.Select(x => x).Where(x => x.DriverName == driverName).FirstOrDefault();
					// Three of the four driver names in this group get LandscapeIsRotated; the
					// remaining one keeps the generator's default.
					m_renderData.plGenerator = new JSONPrintDataGenerator1() { LandscapeIsRotated = (driverName == "S3700") || (driverName == "i7500") || (driverName == "i5300") };
					m_renderData.nPageProcessingStartLoc = 0;
					m_renderData.m_nWritePortMaxBytecount = 0;
					bMonoColor = printerData.ColorType == ColorType.MonoColor;
					break;
				case "M610":
				case "M710":
				case "BMP61":
					m_renderData.plGenerator = new PrinterLanguageGenerator_BMP61();
					m_renderData.nPageProcessingStartLoc = 0;
					m_renderData.m_nWritePortMaxBytecount = 0;
					bMonoColor = true;
					break;
				case "MM100BT":
				case "M211":
					// This group carries the options' DontPrintTrailer through and gives the
					// generator a write-port byte limit of 2920. The other groups use 0.
					m_renderData.plGenerator = new VglRlePrintDataGenerator6() { DontPrintTrailer = m_renderData.Options.DontPrintTrailer };
					m_renderData.bPrintEmptyPages = false;
					m_renderData.nPageProcessingStartLoc = 0;
					m_renderData.m_nWritePortMaxBytecount = 2920;
					bMonoColor = true;
					break;
				case "M511":
					// Like the group above, but with SendOnePageAtATime off and landscape rotated.
					m_renderData.plGenerator = new VglRlePrintDataGenerator6() { DontPrintTrailer = m_renderData.Options.DontPrintTrailer, SendOnePageAtATime = false, LandscapeIsRotated = true };
					m_renderData.bPrintEmptyPages = false;
					m_renderData.nPageProcessingStartLoc = 0;
					m_renderData.m_nWritePortMaxBytecount = 0;
					bMonoColor = true;
					break;
				default:
					// Any driver name not listed falls back to this generator as mono, without
					// empty pages.
					m_renderData.plGenerator = new PrinterLanguageGenerator_BMP51();
					m_renderData.bPrintEmptyPages = false;
					m_renderData.nPageProcessingStartLoc = 0;
					m_renderData.m_nWritePortMaxBytecount = 0;
					bMonoColor = true;
					break;
			}

			// The chosen color type drives LoadColorPanels, the dispatch in PrintThePage and the
			// ordering in GetColorPanelOrder.
			if (bMonoColor)
				m_options.ColorType = ColorType.MonoColor;
			else
				m_options.ColorType = ColorType.MonoColorWithSpotColors;
		}
	
		/// <summary>
		/// Scans the pages in order and stops at the first one whose type is not None. A paginator
		/// with zero pages yields false.
		/// </summary>
		private bool DoesPrintJobContainData()
		{
			bool bResult = false;

			int nPageIndex = 0;
			while ((nPageIndex < m_paginator.PageCount) && (! bResult))
			{
				DirectPageContent pageContext = m_paginator.GetPage(nPageIndex);
				if (pageContext.PrintPageType != DirectPrintPageType.None)
					bResult = true;

				++nPageIndex;
			}
			return bResult;
		}

		/// <summary>
		/// Runs one job. Render data is set up, the generator is chosen, and the job is opened. The
		/// pages are then run in one or two passes, and the job is closed.
		/// </summary>
		private void PrintTheJob(IDrawingContextFactory drawingContextFactory, Stream outputStream, PrinterLengthInfo printerLengthInfo)
		{
			m_renderData = new DirectRenderData();

			m_renderData.PrintJobOutputStream = outputStream;
			m_renderData.Options = m_options;
			m_renderData.Region = m_region;
			m_renderData.xUPI = printerLengthInfo.xUPI;
			m_renderData.yUPI = printerLengthInfo.yUPI;
			m_renderData.substrateTapePartName = string.Empty;

			// With a default part number, the substrate name is the related part carrying that
			// number. It stays empty when no related part matches.
			if (m_renderData.Options.LabelPartInfo.DefaultYNumber != null)
			{
				RelatedPart relatedPart = m_renderData.Options.LabelPartInfo.RelatedParts.FirstOrDefault(p => string.Equals(p.YNumber, m_renderData.Options.LabelPartInfo.DefaultYNumber));
				m_renderData.substrateTapePartName = relatedPart?.PartName ?? string.Empty;
			}

			// Must come after Options is set, because it reads the selected printer's driver name
			// from m_renderData.Options.
			SetupPrinterControls();

			m_renderData.bReversePrint = false;
			m_renderData.fCumulativeCutPageLen = 0;

			m_renderData.groupEntityRotationAnchor = new PointF(0F, 0F);
			m_renderData.groupEntityRotationAngle = 0;

			List<DirectPrintPageData> directPrintPageList;
			// The page count has to be known before PrintJobStart, since the generator receives
			// m_renderData at that point.
			directPrintPageList = BuildPrintPages();
			m_renderData.printJobPageCount = directPrintPageList.Count;

			PrintJobStart();

			bool bResult = true;
			// Option 3 prints and cuts each page in a single pass. Otherwise pass 1 prints every
			// page. Pass 2 then cuts them, but only when pass 1 succeeded and
			// m_renderData.bCutting is true at that point.
			if (m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.AtEndOfPage)
			{
				bResult = ProcessThePrintPages(3, drawingContextFactory);
			}
			else
			{
				bResult = ProcessThePrintPages(1, drawingContextFactory);

				if (bResult && m_renderData.bCutting)
					bResult = ProcessThePrintPages(2, drawingContextFactory);
			}

			// The job is closed even when a pass returned false; only the result value is ignored.
			PrintJobEnd();

			m_renderData.PrintJobOutputStream = null;
			m_renderData = null;
		}

		/// <summary>
		/// nPrintOption selects the work: 1 prints only, 2 cuts only, 3 does both per page. Returns
		/// false as soon as a page fails to print, and later pages are skipped.
		/// </summary>
		private bool ProcessThePrintPages(int nPrintOption, IDrawingContextFactory drawingContextFactory)
		{
			bool bResult = true;

			List<DirectPrintPageData> directPrintPageList;
			// The page list is rebuilt for every pass, so each pass sees the same pages from the
			// paginator.
			directPrintPageList = BuildPrintPages();
			bool bFirstCut = true;

			m_renderData.printJobPageCount = directPrintPageList.Count;

			// The accumulated cut length restarts at zero in each pass.
			m_renderData.fCumulativeCutPageLen = 0;

			for (int nPageIndex = 0; ((nPageIndex < directPrintPageList.Count) & bResult); nPageIndex++)
			{
				// For some driver names, every page after the first is sent as its own job. For
				// the two names in the first case the job is reopened with its default start. For
				// the last name it is reopened with sendSTX false.
				if (nPageIndex > 0)
				{
					switch (m_renderData.Options.SelectedPrinter.PrinterInfo.DriverName)
					{
						case "MM100BT":
						case "M211":
							PrintJobEnd();
							PrintJobStart();
							break;
						case "M511":
							PrintJobEnd();
							PrintJobStart(false);
							break;
					}
				}

				DirectPrintPageData directPrintPageData = directPrintPageList[nPageIndex];

				m_renderData.fPageWidth = directPrintPageData.m_OverallPageWidth;
				m_renderData.fPageHeight = directPrintPageData.m_OverallPageHeight;

				m_renderData.currentPagePrinting = nPageIndex + 1;

				if (m_region.PageProperties.PageOrientation == PageOrientation.Landscape)
					m_renderData.bLandscape = true;
				else if (m_region.PageProperties.PageOrientation == PageOrientation.Portrait)
					m_renderData.bLandscape = false;

				// Obtain the page start location from our list of printer precise PrintOrientation enums...
				m_renderData.plGenerator.SetPageProcessingStartLocation(m_renderData);

				// A 180-degree part rotation turns the generator's start corner to the opposite
				// one: 0 and 2 swap, 1 and 3 swap. Any other value is left alone.
				if (m_options.LabelPartInfo.Rotation == 180d)
				{
					switch (m_renderData.nPageProcessingStartLoc)
					{
						case 0:
							m_renderData.nPageProcessingStartLoc = 2;
							break;
						case 1:
							m_renderData.nPageProcessingStartLoc = 3;
							break;
						case 2:
							m_renderData.nPageProcessingStartLoc = 0;
							break;
						case 3:
							m_renderData.nPageProcessingStartLoc = 1;
							break;
					}
				}

				m_renderData.nPrintPageType = directPrintPageData.m_nPrintPageType;
				// Normal, Print and PrintAndCut pages are printed. Cut-only pages skip this block.
				if (((m_renderData.nPrintPageType == DirectPrintPageType.Normal) || (m_renderData.nPrintPageType == DirectPrintPageType.Print)) || (m_renderData.nPrintPageType == DirectPrintPageType.PrintAndCut))
				{
					if ((nPrintOption == 1) || (nPrintOption == 3))
					{
						m_renderData.bCutting = false;
						m_renderData.Options.DrawMode = DrawMode.ForPrinting;
						PrintPageStart();
						bResult = PrintThePage(directPrintPageData, drawingContextFactory);
						// Only page types ordered below Cut close the page here. Any other type
						// leaves the page open, so the cut block can add to it and close it.
						if (m_renderData.nPrintPageType < DirectPrintPageType.Cut)
						{
							PrintPageEnd();
						}
					}
				}

				// Normal, Cut and PrintAndCut pages are cut, but only in passes 2 and 3.
				if (((m_renderData.nPrintPageType == DirectPrintPageType.Normal) || (m_renderData.nPrintPageType == DirectPrintPageType.Cut)) || (m_renderData.nPrintPageType == DirectPrintPageType.PrintAndCut))
				{
					if ((nPrintOption == 2) || (nPrintOption == 3))
					{
						// A Cut-only page was never opened by the print block, so it is opened
						// here before cutting.
						if (m_renderData.nPrintPageType == DirectPrintPageType.Cut)
						{
							PrintPageStart();
						}
						m_renderData.bCutting = true;
						m_renderData.nPrintPageType = DirectPrintPageType.Cut;
						m_renderData.Options.DrawMode = DrawMode.ForCutting;
						// CutPageStart is sent once per cut group. It is sent again only after the
						// group has been closed, which happens per page with AtEndOfPage or after
						// the loop otherwise.
						if (bFirstCut)
						{
							CutPageStart();
							bFirstCut = false;
						}
						CutThePage(directPrintPageData, drawingContextFactory);

						// With AtEndOfPage, each page closes its own cut. The cut length given to
						// CutPageEnd is just that page's height.
						if (m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.AtEndOfPage)
						{
							m_renderData.fCumulativeCutPageLen = m_renderData.fPageHeight;
							CutPageEnd();
							PrintPageEnd();
							m_renderData.fCumulativeCutPageLen = 0;
							bFirstCut = true;
						}
					}
				}

				// For AtEndOfJob and InAMulti, page heights add up. Example: three pages of height
				// 2 give 6 when the final CutPageEnd runs after the loop.
				if ((m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.AtEndOfJob) || (m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.InAMulti))
				{
					m_renderData.fCumulativeCutPageLen += m_renderData.fPageHeight;
				}

			}

			// bFirstCut is false only if a cut group is still open. The group is closed here
			// together with its page.
			if (! bFirstCut)
			{
				CutPageEnd();
				PrintPageEnd();
				m_renderData.fCumulativeCutPageLen = 0;
			}

			return bResult;
		}

		/// <summary>
		/// Makes one DirectPrintPageData per paginator page. Each holds a single content item
		/// placed at (0,0), with that content's size and page type.
		/// </summary>
		private List<DirectPrintPageData> BuildPrintPages()
		{
			List<DirectPrintPageData> directPrintPageList = new List<DirectPrintPageData>();

			int nPageIndex = 0;
			DirectPageContent pageContext;
			PointF currentLocation = new PointF(0F, 0F);


			while (nPageIndex < m_paginator.PageCount)
			{
				pageContext = m_paginator.GetPage(nPageIndex);
				nPageIndex += 1;

				// Pages of type None are dropped unless the generator setup asked for empty pages.
				// This changes printJobPageCount accordingly.
				if ((pageContext.PrintPageType != DirectPrintPageType.None) || m_renderData.bPrintEmptyPages)
				{
					DirectPrintPageData directPrintPageData = new DirectPrintPageData();
					directPrintPageData.m_DirectPageContextList = new List<DirectPageContent>();
					directPrintPageData.m_PageLocation = new List<PointF>();

					directPrintPageData.m_DirectPageContextList.Add(pageContext);
					directPrintPageData.m_PageLocation.Add(currentLocation);

					double fDirectPageWidth;
					double fDirectPageHeight;

					pageContext.GetPageSize(out fDirectPageWidth, out fDirectPageHeight);

					directPrintPageData.m_OverallPageWidth = fDirectPageWidth;
					directPrintPageData.m_OverallPageHeight = fDirectPageHeight;

					directPrintPageData.m_nPrintPageType = pageContext.PrintPageType;

					directPrintPageList.Add(directPrintPageData);
				}
			}
			return directPrintPageList;
		}

		#region PrinterLanguageGenerator Calls

		/// <summary>
		/// Only the per-page restart in ProcessThePrintPages passes false; every other call sends
		/// the default true.
		/// </summary>
		private void PrintJobStart(bool sendSTX = true)
		{
			m_renderData.plGenerator.PrintJobStart(m_renderData, sendSTX);
		}

		private void PrintPageStart()
		{
			m_renderData.plGenerator.PrintPageStart(m_renderData);
		}

		private void PrintPageEnd()
		{
			m_renderData.plGenerator.PrintPageEnd(m_renderData);
		}

		private void CutPageStart()
		{
			m_renderData.plGenerator.CutPageStart(m_renderData);
		}

		private void CutPageEnd()
		{
			m_renderData.plGenerator.CutPageEnd(m_renderData);
		}

		private void PrintJobEnd()
		{
			m_renderData.plGenerator.PrintJobEnd(m_renderData);
		}

		#endregion PrinterLanguageGenerator Calls

		#region PrintThePage Functions

		/// <summary>
		/// Chooses the largest band height, up to 3 page units, for which the factory can create
		/// the band bitmap. It then splits the page height into nNumberOfBands bands.
		/// </summary>
		private void SetupBanding(IDrawingContextFactory drawingContextFactory)
		{
			// bitmap band width <= nRasterLine * 3/8 is best for a side-by-side color label printing,
			// else, band width <= nRasterLine * 3/4 is fine.

			m_renderData.fBandSize = Math.Min(3, m_renderData.fPageHeight);

			int nBandW;
			int nBandL;
			int nXUPI_forCRTB;
			int nYUPI_forCRTB;
			bool bResult;
			// The loop retries with a smaller band after each failed bitmap creation. It stops
			// when creation succeeds or when the band size reaches 0.
			do
			{
				if (m_renderData.bLandscape)
				{
					// In landscape the raster line runs along the bitmap's height. The band depth
					// becomes the bitmap width, and the x and y resolutions are swapped.
					nBandW = (int)(m_renderData.fBandSize * m_renderData.yUPI);
					nBandL = m_renderData.nRasterLinePixelCount;
					nXUPI_forCRTB = m_renderData.yUPI;
					nYUPI_forCRTB = m_renderData.xUPI;
				}
				else
				{
					nBandW = m_renderData.nRasterLinePixelCount;
					nBandL = (int)(m_renderData.fBandSize * m_renderData.yUPI);
					nXUPI_forCRTB = m_renderData.xUPI;
					nYUPI_forCRTB = m_renderData.yUPI;
				}

				bResult = true;

				try
				{
					m_renderData.rtb_PrintBand = drawingContextFactory.CreateRenderTargetBitmap(nBandW, nBandL, nXUPI_forCRTB, nYUPI_forCRTB);
				}
				catch (Exception)
				{
					// The new size is truncated to a whole number: 3 becomes 2 (from 2.25), then 1
					// (from 1.5), then 0 (from 0.75).
					m_renderData.fBandSize = (int)(m_renderData.fBandSize * 3 / 4);

					bResult = (m_renderData.fBandSize == 0);
				}

			} while (!bResult);

			// Example: page height 7.5 with band 3 gives 2 full bands and a remainder of 1.5, so
			// there are 3 bands and the last is 1.5. Page height 6 gives exactly 2 bands, and the
			// last band is a full 3.
			m_renderData.nNumberOfBands = (int)(m_renderData.fPageHeight / m_renderData.fBandSize);
			m_renderData.fLastBandSize = m_renderData.fPageHeight - (m_renderData.nNumberOfBands * m_renderData.fBandSize);
			if (m_renderData.fLastBandSize != 0)
				++m_renderData.nNumberOfBands;
			else
				m_renderData.fLastBandSize = m_renderData.fBandSize;
		}

		/// <summary>
		/// Builds the ColorPanel set for the current color type. The process panels are cleared
		/// here, so the process-panel branch of SendThePrintPage does not run for pages built this
		/// way.
		/// </summary>
		private void LoadColorPanels()
		{
			m_renderData.m_cColorPanels = null;
			m_renderData.m_cProcessColorPanels = null;

			m_renderData.fullColorBlackTextDwgMode = FullColorBlackTextDwgMode.NotSet;

			// Mono uses one panel. Its printer color is the first ribbon color when ribbon colors
			// are known, and 0 otherwise.
			if (m_options.ColorType == ColorType.MonoColor)
			{
				m_renderData.m_cColorPanels = new ColorPanel[1];

				int nColorValue = 0;

				if (m_renderData.RibbonColors != null)
				{
					nColorValue = m_renderData.RibbonColors[0].ToArgb();
				}
				m_renderData.m_cColorPanels[0] = new ColorPanel(m_renderData, nColorValue, m_renderData.nRasterLinePixelCount, false);
			}
			else if (m_options.ColorType == ColorType.MonoColorWithSpotColors)
			{
				const int cBlack = 0; // Black
				const int cWhite = 0xffffff;	// White
				const int cRed = 0xc81f1f;	// Red
				const int cDarkRed = 0xbe1014;	// Dark Red
				const int cBlue = 0x1b358f;	// Blue
				const int cDarkBlue = 0x005083;	// Dark Blue
				const int cOrange = 0xff6400;	// Orange
				const int cYellow = 0xffcd00;	// Yellow
				const int cGreen = 0x3c8434;	// Green
				const int cDarkGreen = 0x008000;	// Dark Green
				const int cMagenta = 0xff00ff;	// Magenta
				const int cPink = 0xd04480;	// Pink

				// Spot color uses eight panels, each with its own printer color. Each panel also
				// has the drawing colors that GetColorPanelForDrawingColor maps onto it. Orange
				// and yellow add the same color twice.
				m_renderData.m_cColorPanels = new ColorPanel[8];

				// Only panel 0 is constructed with true as its last argument.
				m_renderData.m_cColorPanels[0] = new ColorPanel(m_renderData, cBlack, m_renderData.nRasterLinePixelCount, true);
				m_renderData.m_cColorPanels[0].AddDrawingColor(cBlack);
				m_renderData.m_cColorPanels[1] = new ColorPanel(m_renderData, cWhite, m_renderData.nRasterLinePixelCount, false);
				m_renderData.m_cColorPanels[1].AddDrawingColor(cWhite);
				m_renderData.m_cColorPanels[2] = new ColorPanel(m_renderData, cRed, m_renderData.nRasterLinePixelCount, false);
				m_renderData.m_cColorPanels[2].AddDrawingColor(cDarkRed);
				m_renderData.m_cColorPanels[2].AddDrawingColor(cRed);
				m_renderData.m_cColorPanels[3] = new ColorPanel(m_renderData, cBlue, m_renderData.nRasterLinePixelCount, false);
				m_renderData.m_cColorPanels[3].AddDrawingColor(cDarkBlue);
				m_renderData.m_cColorPanels[3].AddDrawingColor(cBlue);
				m_renderData.m_cColorPanels[4] = new ColorPanel(m_renderData, cOrange, m_renderData.nRasterLinePixelCount, false);
				m_renderData.m_cColorPanels[4].AddDrawingColor(cOrange);
				m_renderData.m_cColorPanels[4].AddDrawingColor(cOrange);
				m_renderData.m_cColorPanels[5] = new ColorPanel(m_renderData, cYellow, m_renderData.nRasterLinePixelCount, false);
				m_renderData.m_cColorPanels[5].AddDrawingColor(cYellow);
				m_renderData.m_cColorPanels[5].AddDrawingColor(cYellow);
				m_renderData.m_cColorPanels[6] = new ColorPanel(m_renderData, cGreen, m_renderData.nRasterLinePixelCount, false);
				m_renderData.m_cColorPanels[6].AddDrawingColor(cDarkGreen);
				m_renderData.m_cColorPanels[6].AddDrawingColor(cGreen);
				m_renderData.m_cColorPanels[7] = new ColorPanel(m_renderData, cMagenta, m_renderData.nRasterLinePixelCount, false);
				m_renderData.m_cColorPanels[7].AddDrawingColor(cPink);
				m_renderData.m_cColorPanels[7].AddDrawingColor(cMagenta);
			}
		}

		/// <summary>
		/// Renders one print page into panels and spools it. Raster sizes must be set before
		/// SetupBanding, because the band bitmap dimensions use them.
		/// </summary>
		private bool PrintThePage(DirectPrintPageData dppd, IDrawingContextFactory drawingContextFactory)
		{
			bool bResult = true;

			// Example: width 2 and xUPI 300 give 600 pixels per raster line and 2400 bytes, at 4
			// bytes per pixel.
			m_renderData.nRasterLinePixelCount = (int)(m_renderData.fPageWidth * m_renderData.xUPI);
			m_renderData.nRasterLineByteCount = m_renderData.nRasterLinePixelCount * 4;
			m_renderData.nRasterLineCount = (int)(m_renderData.fPageHeight * m_renderData.yUPI);

			SetupBanding(drawingContextFactory);

			try
			{
				LoadColorPanels();
				
				if (m_options.ColorType == ColorType.MonoColor)
					PrintMonoOrSpotColorPage(dppd, drawingContextFactory);
				else if (m_options.ColorType == ColorType.MonoColorWithSpotColors)
					PrintMonoOrSpotColorPage(dppd, drawingContextFactory);
				else
				{
				}
			}
			finally
			{
				// Whether rendering succeeded or threw, the number of panels holding data is
				// counted. PageMaxColorCount keeps the largest count seen over all pages of the
				// job.
				if (m_renderData != null)
				{
					int nColorCount = 0;
					foreach (ColorPanel cp in m_renderData.m_cColorPanels)
					{
						if (cp.WasPanelWrittenIn())
						{
							++nColorCount;
						}
					}
					if (nColorCount > m_options.PageMaxColorCount)
					{
						m_options.PageMaxColorCount = nColorCount;
					}
				}

				// The band bitmap is disposed and detached here, so each page creates a new one in
				// SetupBanding.
				if (m_renderData.rtb_PrintBand != null)
				{
					IDisposable disp = m_renderData.rtb_PrintBand;
					if (disp != null)
					{
						disp.Dispose();
					}
					m_renderData.rtb_PrintBand = null;
				}

				m_renderData.DrawContext = null;
			}

			// Spooling runs only after the finally block, so an exception from rendering skips it.
			bResult = SendThePrintPage(true);

			return bResult;
		}

		/// <summary>
		/// Renders every band of the page into the shared band bitmap and moves its pixels into the
		/// color panels. Bands are visited in the order given by the page-processing start
		/// location.
		/// </summary>
		private void PrintMonoOrSpotColorPage(DirectPrintPageData dppd, IDrawingContextFactory drawingContextFactory)
		{
			System.Drawing.Color srcColor = ColorExtensions.ToGdiColor(m_renderData.Region.BackColor);
			int nbackclr = srcColor.ToArgb();


			int nIncrement;

			// Both orientations use the same band order. Start locations 0 and 1 go from band 1
			// upwards, and 2 and 3 go from the last band downwards.
			if (m_renderData.bLandscape)
			{
				if (m_renderData.nPageProcessingStartLoc == 0)
				{
					m_renderData.nCurrentBand = 1;
					nIncrement = 1;
				}
				else if (m_renderData.nPageProcessingStartLoc == 1)
				{
					m_renderData.nCurrentBand = 1;
					nIncrement = 1;
				}
				else if (m_renderData.nPageProcessingStartLoc == 2)
				{
					m_renderData.nCurrentBand = m_renderData.nNumberOfBands;
					nIncrement = -1;
				}
				else
				{
					m_renderData.nCurrentBand = m_renderData.nNumberOfBands;
					nIncrement = -1;
				}
			}
			else
			{
				if (m_renderData.nPageProcessingStartLoc == 0)
				{
					m_renderData.nCurrentBand = 1;
					nIncrement = 1;
				}
				else if (m_renderData.nPageProcessingStartLoc == 1)
				{
					m_renderData.nCurrentBand = 1;
					nIncrement = 1;
				}
				else if (m_renderData.nPageProcessingStartLoc == 2)
				{
					m_renderData.nCurrentBand = m_renderData.nNumberOfBands;
					nIncrement = -1;
				}
				else
				{
					m_renderData.nCurrentBand = m_renderData.nNumberOfBands;
					nIncrement = -1;
				}
			}

			string strBandCount = m_renderData.nNumberOfBands.ToString();
			for (int nBandLoop = 0; nBandLoop < m_renderData.nNumberOfBands; nBandLoop++)
			{
				// Each band gets a new drawing context over the same bitmap. Every content item
				// renders into it, with the first told it is first.
				using (DrawingContext dc = drawingContextFactory.CreateDrawingContext(m_renderData.rtb_PrintBand))
				{
					dc.UseAntiAlias = false;
					m_renderData.DrawContext = dc;

					int i;
					DirectPageContent dpc;

					bool bFirst = true;
					for (i = 0; i < dppd.m_DirectPageContextList.Count; ++i)
					{
						dpc = dppd.m_DirectPageContextList[i];
						dpc.Render(m_renderData, bFirst, dppd.m_PageLocation[i]);

						bFirst = false;
					}
				}
				int nLineCount;
				// The band numbered nNumberOfBands is the short remainder band. When bands run
				// downwards it is processed first, so its smaller line count is used at the start.
				if (m_renderData.nCurrentBand == m_renderData.nNumberOfBands)
					nLineCount = (int)(m_renderData.fLastBandSize * m_renderData.yUPI);
				else
					nLineCount = (int)(m_renderData.fBandSize * m_renderData.yUPI);

				if (Logger != null)
					Logger("banding", "band " + (nBandLoop + 1).ToString() + " of " + strBandCount + " pixels = " + nLineCount.ToString());

				PrintProcessControlVars pcv = new PrintProcessControlVars();
				SetPrintProcessControlVars(pcv, nLineCount);

				{
					int[] intBmpPixels = null;
					byte[] byteBmpPixels = null;

					// When the bitmap exposes neither pixel array, lines are read with CopyPixels.
					// Otherwise the byte or int array is indexed directly.
					m_renderData.rtb_PrintBand.GetBitmapPixelValues(out byteBmpPixels, out intBmpPixels);

					if (m_options.ColorType == ColorType.MonoColor)
					{
						if ((byteBmpPixels == null) && (intBmpPixels == null))
							ProcessColorBandToMonoPanel(pcv, nLineCount);
						else
							ProcessColorBandToMonoPanel(pcv, nLineCount, byteBmpPixels, intBmpPixels);
					}
					else if (m_options.ColorType == ColorType.MonoColorWithSpotColors)
					{
						if ((byteBmpPixels == null) && (intBmpPixels == null))
							ProcessColorBandToMultiPanels(pcv, nLineCount);
						else
							ProcessColorBandToMultiPanels(pcv, nLineCount, byteBmpPixels, intBmpPixels);
					}
				}

				m_renderData.nCurrentBand += nIncrement;
			}
		}

		/// <summary>
		/// Fills two sets of walk parameters for one band. The copyPixel fields and the source
		/// index drive the CopyPixels routines; the start and increment fields drive the
		/// direct-array routines. Both walks produce the same pixel order for the start location.
		/// </summary>
		private void SetPrintProcessControlVars(PrintProcessControlVars ppcv, int nLineCount)
		{
			// In landscape, one raster line is a single bitmap column, nRasterLinePixelCount
			// pixels tall. Lines step across columns, and pixels step up or down within a column.
			if (m_renderData.bLandscape)
			{
				ppcv.copyPixel_srcRect.Y = 0;
				ppcv.copyPixel_srcRect.Width = 1;
				ppcv.copyPixel_srcRect.Height = m_renderData.nRasterLinePixelCount;
				ppcv.copyPixel_yInc = 0;
				ppcv.copyPixel_stride = 4;

				ppcv.xNextPixelInc = 0;
				ppcv.yNextLineInc = 0;

				// Start 0 reads columns left to right, each from bottom to top. Start 1 reads left
				// to right, top to bottom. Start 2 reads right to left, top to bottom. Start 3
				// reads right to left, bottom to top.
				if (m_renderData.nPageProcessingStartLoc == 0)
				{
					ppcv.copyPixel_srcRect.X = 0;
					ppcv.copyPixel_xInc = 1;
					ppcv.nSrcIndexStart = m_renderData.nRasterLinePixelCount - 1;
					ppcv.nSrcIndexAdvance = -1;

					ppcv.xStartLoc = 0;
					ppcv.yStartLoc = m_renderData.nRasterLinePixelCount - 1;
					ppcv.yNextPixelInc = -1;
					ppcv.xNextLineInc = 1;
				}
				else if (m_renderData.nPageProcessingStartLoc == 1)
				{
					ppcv.copyPixel_srcRect.X = 0;
					ppcv.copyPixel_xInc = 1;
					ppcv.nSrcIndexStart = 0;
					ppcv.nSrcIndexAdvance = 1;
					ppcv.xStartLoc = 0;
					ppcv.yStartLoc = 0;
					ppcv.yNextPixelInc = 1;
					ppcv.xNextLineInc = 1;
				}
				else if (m_renderData.nPageProcessingStartLoc == 2)
				{
					ppcv.copyPixel_srcRect.X = nLineCount - 1;
					ppcv.copyPixel_xInc = -1;
					ppcv.nSrcIndexStart = 0;
					ppcv.nSrcIndexAdvance = 1;
					ppcv.xStartLoc = nLineCount - 1;
					ppcv.yStartLoc = 0;
					ppcv.yNextPixelInc = 1;
					ppcv.xNextLineInc = -1;
				}
				else
				{
					ppcv.copyPixel_srcRect.X = nLineCount - 1;
					ppcv.copyPixel_xInc = -1;
					ppcv.nSrcIndexStart = m_renderData.nRasterLinePixelCount - 1;
					ppcv.nSrcIndexAdvance = -1;
					ppcv.xStartLoc = nLineCount - 1;
					ppcv.yStartLoc = m_renderData.nRasterLinePixelCount - 1;
					ppcv.yNextPixelInc = -1;
					ppcv.xNextLineInc = -1;
				}
			}
			else
			{
				// In portrait, one raster line is a bitmap row. Start 0 reads rows top to bottom,
				// left to right. Start 1 reads top to bottom, right to left. Start 2 reads bottom
				// to top, right to left. Start 3 reads bottom to top, left to right.
				ppcv.copyPixel_srcRect.X = 0;
				ppcv.copyPixel_srcRect.Width = m_renderData.nRasterLinePixelCount;
				ppcv.copyPixel_srcRect.Height = 1;
				ppcv.copyPixel_xInc = 0;
				ppcv.copyPixel_stride = m_renderData.nRasterLineByteCount;

				ppcv.yNextPixelInc = 0;
				ppcv.xNextLineInc = 0;

				if (m_renderData.nPageProcessingStartLoc == 0)
				{
					ppcv.copyPixel_srcRect.Y = 0;
					ppcv.copyPixel_yInc = 1;
					ppcv.nSrcIndexStart = 0;
					ppcv.nSrcIndexAdvance = 1;
					ppcv.xStartLoc = 0;
					ppcv.yStartLoc = 0;
					ppcv.xNextPixelInc = 1;
					ppcv.yNextLineInc = 1;
				}
				else if (m_renderData.nPageProcessingStartLoc == 1)
				{
					ppcv.copyPixel_srcRect.Y = 0;
					ppcv.copyPixel_yInc = 1;
					ppcv.nSrcIndexStart = m_renderData.nRasterLinePixelCount - 1;
					ppcv.nSrcIndexAdvance = -1;
					ppcv.xStartLoc = m_renderData.nRasterLinePixelCount - 1;
					ppcv.yStartLoc = 0;
					ppcv.xNextPixelInc = -1;
					ppcv.yNextLineInc = 1;
				}
				else if (m_renderData.nPageProcessingStartLoc == 2)
				{
					ppcv.copyPixel_srcRect.Y = nLineCount - 1;
					ppcv.copyPixel_yInc = -1;
					ppcv.nSrcIndexStart = m_renderData.nRasterLinePixelCount - 1;
					ppcv.nSrcIndexAdvance = -1;
					ppcv.xStartLoc = m_renderData.nRasterLinePixelCount - 1;
					ppcv.yStartLoc = nLineCount - 1;
					ppcv.xNextPixelInc = -1;
					ppcv.yNextLineInc = -1;
				}
				else
				{
					ppcv.copyPixel_srcRect.Y = nLineCount - 1;
					ppcv.copyPixel_yInc = -1;
					ppcv.nSrcIndexStart = 0;
					ppcv.nSrcIndexAdvance = 1;
					ppcv.xStartLoc = 0;
					ppcv.yStartLoc = nLineCount - 1;
					ppcv.xNextPixelInc = 1;
					ppcv.yNextLineInc = -1;
				}
			}
		}

		/// <summary>
		/// Mono packing through CopyPixels. Each source line is copied into bmpLine, and one bit is
		/// set for each pixel that differs from the region background. With reverse print, the bit
		/// is set for each pixel that equals the background.
		/// </summary>
		private void ProcessColorBandToMonoPanel(PrintProcessControlVars ppcv, int nLineCount)
		{
			// Each Line
			int nSrcIndex;
			ColorPanel cp = m_renderData.m_cColorPanels[0];
			int[] bmpLine = new int[m_renderData.nRasterLinePixelCount];

			System.Drawing.Color srcColor = ColorExtensions.ToGdiColor(m_renderData.Region.BackColor);
			int backClr = srcColor.ToArgb();

			int nDstLine;
			byte dce;

			for (int nY = 0; nY < nLineCount; nY++)
			{
				nDstLine = 0;
				// dce is the bit mask within the destination byte, starting at the high bit.
				// Example: pixel 3 sets mask 16 in byte 0, and pixel 8 wraps to byte 1, mask 128.
				dce = 128;
				nSrcIndex = ppcv.nSrcIndexStart;

				// The source rectangle is moved after every line by copyPixel_xInc and
				// copyPixel_yInc, so each copy reads the next row or column.
				m_renderData.rtb_PrintBand.CopyPixels(ppcv.copyPixel_srcRect, bmpLine, ppcv.copyPixel_stride, 0);

				for (int nX = 0; nX < m_renderData.nRasterLinePixelCount; nX++)
				{
					if (m_renderData.bReversePrint)
					{
						if (bmpLine[nSrcIndex] == backClr)
							cp.SetPixel(nDstLine, dce);
					}
					else
					{
						if (bmpLine[nSrcIndex] != backClr)
							cp.SetPixel(nDstLine, dce);
					}


					dce = (byte)(dce >> 1);
					if (dce == 0)
					{
						dce = 128;
						++nDstLine;
					}
					nSrcIndex += ppcv.nSrcIndexAdvance;
				}
				// Each panel line holds nRasterLinePixelCount bits; NextLine is called once per
				// source line.
				cp.NextLine(m_renderData, m_renderData.nRasterLinePixelCount, 1);

				ppcv.copyPixel_srcRect.X += ppcv.copyPixel_xInc;
				ppcv.copyPixel_srcRect.Y += ppcv.copyPixel_yInc;
			}
		}

		/// <summary>
		/// Same packing as the CopyPixels version, but it reads the bitmap's own pixel array.
		/// stride is the bitmap width in pixels, and a byte array is scaled by 4 bytes per pixel.
		/// </summary>
		private void ProcessColorBandToMonoPanel(PrintProcessControlVars ppcv, int nLineCount, byte[] byteBmpPixels, int[] intBmpPixels)
		{
			// Each Line
			int nSrcIndex;
			ColorPanel cp = m_renderData.m_cColorPanels[0];

			System.Drawing.Color srcColor = ColorExtensions.ToGdiColor(m_renderData.Region.BackColor);
			int backClr = srcColor.ToArgb();

			int nDstLine;
			byte dce;

			int stride = m_renderData.rtb_PrintBand.GetBitmapWidth();
			int xStartLocation = ppcv.xStartLoc;
			int yStartLocation = ppcv.yStartLoc;

			int nBytesPerPixel = 0;
			if (byteBmpPixels != null)
				nBytesPerPixel = 4;
			else
				nBytesPerPixel = 1;

			for (int nY = 0; nY < nLineCount; nY++)
			{
				nDstLine = 0;
				dce = 128;
				// Example with a byte array, stride 600 and start (5,2): (5 + 2*600) * 4 = 4820.
				nSrcIndex = (xStartLocation + (yStartLocation * stride)) * nBytesPerPixel;

				for (int nX = 0; nX < m_renderData.nRasterLinePixelCount; nX++)
				{
					int pixelColor = 0;
					// Bytes are stored blue, green, red, alpha. Shifting them into an int gives
					// the same ARGB layout as Color.ToArgb, so the value compares directly with
					// backClr.
					if (byteBmpPixels != null)
						pixelColor = ((byteBmpPixels[nSrcIndex + 3] << 24) | (byteBmpPixels[nSrcIndex + 2] << 16) | (byteBmpPixels[nSrcIndex + 1] << 8) | (byteBmpPixels[nSrcIndex]));
					else
						pixelColor = intBmpPixels[nSrcIndex];

					if (m_renderData.bReversePrint)
					{
						if (pixelColor == backClr)
							cp.SetPixel(nDstLine, dce);
					}
					else
					{
						if (pixelColor != backClr)
							cp.SetPixel(nDstLine, dce);
					}
					
					dce = (byte)(dce >> 1);
					if (dce == 0)
					{
						dce = 128;
						++nDstLine;
					}

					// Portrait start 0 advances 4 bytes per pixel. Landscape start 0 has
					// yNextPixelInc -1 and moves back one whole row, stride*4 bytes.
					nSrcIndex += (ppcv.xNextPixelInc + (ppcv.yNextPixelInc * stride)) * nBytesPerPixel;
				}
				cp.NextLine(m_renderData, m_renderData.nRasterLinePixelCount, 1);

				xStartLocation += ppcv.xNextLineInc;
				yStartLocation += ppcv.yNextLineInc;
			}
		}

		/// <summary>
		/// Same bit packing as the mono routines. The test is pure black instead of the background:
		/// the low 24 bits must be zero, and alpha is ignored. With reverse print the test is
		/// inverted.
		/// </summary>
		private void ProcessColorBandToMonoPanel_ExtractOnlyBlack(PrintProcessControlVars ppcv, int nLineCount)
		{
			// Each Line
			int nSrcIndex;
			ColorPanel cp = m_renderData.m_cColorPanels[0];
			int[] bmpLine = new int[m_renderData.nRasterLinePixelCount];

			System.Drawing.Color srcColor = ColorExtensions.ToGdiColor(m_renderData.Region.BackColor);
			int backClr = srcColor.ToArgb();

			int nDstLine;
			byte dce;

			for (int nY = 0; nY < nLineCount; nY++)
			{
				nDstLine = 0;
				dce = 128;
				nSrcIndex = ppcv.nSrcIndexStart;

				for (int nX = 0; nX < m_renderData.nRasterLinePixelCount; nX++)
				{
					if (m_renderData.bReversePrint)
					{
						if ((bmpLine[nSrcIndex] & 0xffffff) != 0)
							cp.SetPixel(nDstLine, dce);
					}
					else
					{
						if ((bmpLine[nSrcIndex] & 0xffffff) == 0)
							cp.SetPixel(nDstLine, dce);
					}

					dce = (byte)(dce >> 1);
					if (dce == 0)
					{
						dce = 128;
						++nDstLine;
					}
					nSrcIndex += ppcv.nSrcIndexAdvance;
				}
				cp.NextLine(m_renderData, m_renderData.nRasterLinePixelCount, 1);

				ppcv.copyPixel_srcRect.X += ppcv.copyPixel_xInc;
				ppcv.copyPixel_srcRect.Y += ppcv.copyPixel_yInc;
			}
		}

		/// <summary>
		/// Spot-color packing through CopyPixels. Each pixel's bit goes to the panel nearest its
		/// color. A panel lookup happens only where the color changes along the line, so runs of
		/// one color reuse the panel found.
		/// </summary>
		private void ProcessColorBandToMultiPanels(PrintProcessControlVars ppcv, int nLineCount)
		{
			// Each Line
			int nSrcIndex;
			ColorPanel nextColorPanel, currentColorPanel;
			int nColorPanelIndex;
			int[] bmpLine = new int[m_renderData.nRasterLinePixelCount];

			System.Drawing.Color srcColor = ColorExtensions.ToGdiColor(m_renderData.Region.BackColor);
			int backClr = srcColor.ToArgb();

			int nDstLineNumber;
			byte dce;

			for (int nY = 0; nY < nLineCount; nY++)
			{
				nDstLineNumber = 0;
				dce = 128;
				nextColorPanel = null;
				currentColorPanel = null;
				// Starting at the background color means leading background pixels cause no lookup
				// and leave nextColorPanel null, so they write no bits.
				int lastDrawingColor = backClr;
				nSrcIndex = ppcv.nSrcIndexStart;

				m_renderData.rtb_PrintBand.CopyPixels(ppcv.copyPixel_srcRect, bmpLine, ppcv.copyPixel_stride, 0);
				for (int nX = 0; nX < m_renderData.nRasterLinePixelCount; nX++)
				{
					if (lastDrawingColor != bmpLine[nSrcIndex])
					{
						// Leaving a run on a panel that reports IsOverPrint triggers the fill
						// calls. The fill point comes from CalcLastSolidCtrPt, or from the current
						// position if that call returns false. The surrounding non-overprint panel
						// is ended there with EndFill. The new non-overprint panel is begun there
						// and ended at the current position; the mode argument shows whether the
						// other side also took part.
						if ((nextColorPanel != null) && (nextColorPanel.IsOverPrint()))
						{
							int nLastSolidCtrPtX;
							byte nLastSolidCtrPtBit;
							if (!nextColorPanel.CalcLastSolidCtrPt(out nLastSolidCtrPtX, out nLastSolidCtrPtBit))
							{
								nLastSolidCtrPtX = nDstLineNumber;
								nLastSolidCtrPtBit = dce;
							}

							nextColorPanel = GetColorPanelForDrawingColor(bmpLine[nSrcIndex], backClr, out nColorPanelIndex);

							bool bClosePrevPanel = false;
							bool bWriteToCurrent = false;
							if ((currentColorPanel != null) && (! currentColorPanel.IsOverPrint()))
								bClosePrevPanel = true;
							if ((nextColorPanel != null) && (!nextColorPanel.IsOverPrint()))
								bWriteToCurrent = true;

							if (bClosePrevPanel)
							{
								if (bWriteToCurrent)
									currentColorPanel.EndFill(nLastSolidCtrPtX, nLastSolidCtrPtBit, 0);
								else
									currentColorPanel.EndFill(nLastSolidCtrPtX, nLastSolidCtrPtBit, 2);

								currentColorPanel = null;
							}
							if (bWriteToCurrent)
							{
								nextColorPanel.BeginFill(nLastSolidCtrPtX, nLastSolidCtrPtBit);
								if (bClosePrevPanel)
									nextColorPanel.EndFill(nDstLineNumber, dce, 0);
								else
									nextColorPanel.EndFill(nDstLineNumber, dce, 1);
							}
						}
						else
						{
							// Entering a run: the previous run's panel becomes the current one. If
							// the new run's panel is an overprint panel, the current panel starts
							// a fill at this pixel.
							currentColorPanel = nextColorPanel;
							nextColorPanel = GetColorPanelForDrawingColor(bmpLine[nSrcIndex], backClr, out nColorPanelIndex);
							if ((nextColorPanel != null) && (nextColorPanel.IsOverPrint()) && (currentColorPanel != null))
							{
								currentColorPanel.BeginFill(nDstLineNumber, dce);
							}
						}
						lastDrawingColor = bmpLine[nSrcIndex];
					}

					// Write Bit
					if (nextColorPanel != null)
						nextColorPanel.SetPixel(nDstLineNumber, dce);

					dce = (byte)(dce >> 1);
					if (dce == 0)
					{
						dce = 128;
						++nDstLineNumber;
					}
					nSrcIndex += ppcv.nSrcIndexAdvance;
				}

				// Every panel advances one line, including panels that received no bits, so all
				// panels stay on the same raster line.
				foreach (ColorPanel cp in m_renderData.m_cColorPanels)
				{
					cp.NextLine(m_renderData, m_renderData.nRasterLinePixelCount, 1);
				}

				ppcv.copyPixel_srcRect.X += ppcv.copyPixel_xInc;
				ppcv.copyPixel_srcRect.Y += ppcv.copyPixel_yInc;
			}
		}

		/// <summary>
		/// Same run logic as the CopyPixels version above, using the direct byte or int pixel array
		/// and the start and increment walk from SetPrintProcessControlVars.
		/// </summary>
		private void ProcessColorBandToMultiPanels(PrintProcessControlVars ppcv, int nLineCount, byte[] byteBmpPixels, int[] intBmpPixels)
		{
			// Each Line
			int nSrcIndex;
			ColorPanel nextColorPanel, currentColorPanel;
			int nColorPanelIndex;

			System.Drawing.Color srcColor = ColorExtensions.ToGdiColor(m_renderData.Region.BackColor);
			int backClr = srcColor.ToArgb();

			int nDstLine;
			byte dce;

			int nBytesPerPixel = 0;
			if (byteBmpPixels != null)
				nBytesPerPixel = 4;
			else
				nBytesPerPixel = 1;

			int stride = m_renderData.rtb_PrintBand.GetBitmapWidth();
			int xStartLocation = ppcv.xStartLoc;
			int yStartLocation = ppcv.yStartLoc;

			for (int nY = 0; nY < nLineCount; nY++)
			{
				nDstLine = 0;
				dce = 128;
				nextColorPanel = null;
				currentColorPanel = null;
				int lastDrawingColor = backClr;
				// Index math matches the mono direct routine, with 4 bytes per pixel for the byte
				// array and 1 for the int array.
				nSrcIndex = ((xStartLocation + (yStartLocation * stride)) * nBytesPerPixel);

				for (int nX = 0; nX < m_renderData.nRasterLinePixelCount; nX++)
				{
					int pixelColor = 0;
					if (byteBmpPixels != null)
						pixelColor = ((byteBmpPixels[nSrcIndex + 3] << 24) | (byteBmpPixels[nSrcIndex + 2] << 16) | (byteBmpPixels[nSrcIndex + 1] << 8) | (byteBmpPixels[nSrcIndex]));
					else
						pixelColor = intBmpPixels[nSrcIndex];

					if (lastDrawingColor != pixelColor)
					{
						if ((nextColorPanel != null) && (nextColorPanel.IsOverPrint()))
						{
							int nLastSolidCtrPtX;
							byte nLastSolidCtrPtBit;
							if (!nextColorPanel.CalcLastSolidCtrPt(out nLastSolidCtrPtX, out nLastSolidCtrPtBit))
							{
								nLastSolidCtrPtX = nDstLine;
								nLastSolidCtrPtBit = dce;
							}
							nextColorPanel = GetColorPanelForDrawingColor(pixelColor, backClr, out nColorPanelIndex);

							bool bClosePrevPanel = false;
							bool bWriteToCurrent = false;
							if ((currentColorPanel != null) && (!currentColorPanel.IsOverPrint()))
								bClosePrevPanel = true;
							if ((nextColorPanel != null) && (!nextColorPanel.IsOverPrint()))
								bWriteToCurrent = true;

							if (bClosePrevPanel)
							{
								if (bWriteToCurrent)
									currentColorPanel.EndFill(nLastSolidCtrPtX, nLastSolidCtrPtBit, 0);
								else
									currentColorPanel.EndFill(nLastSolidCtrPtX, nLastSolidCtrPtBit, 2);

								currentColorPanel = null;
							}
							if (bWriteToCurrent)
							{
								nextColorPanel.BeginFill(nLastSolidCtrPtX, nLastSolidCtrPtBit);
								if (bClosePrevPanel)
									nextColorPanel.EndFill(nDstLine, dce, 0);
								else
									nextColorPanel.EndFill(nDstLine, dce, 1);
							}
						}
						else
						{
							currentColorPanel = nextColorPanel;
							nextColorPanel = GetColorPanelForDrawingColor(pixelColor, backClr, out nColorPanelIndex);
							if ((nextColorPanel != null) && (nextColorPanel.IsOverPrint()) && (currentColorPanel != null))
							{
								currentColorPanel.BeginFill(nDstLine, dce);
							}
						}
						lastDrawingColor = pixelColor;
					}

					// Write Bit
					if (nextColorPanel != null)
						nextColorPanel.SetPixel(nDstLine, dce);

					dce = (byte)(dce >> 1);
					if (dce == 0)
					{
						dce = 128;
						++nDstLine;
					}
					nSrcIndex += (ppcv.xNextPixelInc + (ppcv.yNextPixelInc * stride)) * nBytesPerPixel;
				}

				foreach (ColorPanel cp in m_renderData.m_cColorPanels)
				{
					cp.NextLine(m_renderData, m_renderData.nRasterLinePixelCount, 1);
				}

				xStartLocation += ppcv.xNextLineInc;
				yStartLocation += ppcv.yNextLineInc;
			}
		}

		private void ProcessColorBandToFullColorPanels(PrintProcessControlVars ppcv, int nLineCount)
		{
		}


		/// <summary>
		/// Maps a pixel to the panel whose drawing color is nearest in squared RGB distance. It
		/// stops at the first exact match. The background color returns null and index -1.
		/// </summary>
		private ColorPanel GetColorPanelForDrawingColor(int nColor, int backclr, out int nColorPanelIndex)
		{
			ColorPanel cp = null;

			nColorPanelIndex = -1;
			// The background test uses the full ARGB value, before alpha is masked off. A pixel
			// with the background's RGB but a different alpha is matched like any other color.
			if (nColor != backclr)
			{
				nColor &= 0x00ffffff;

				int nR, nG, nB;
				int nCr, nCg, nCb;
				int nRdiff, nGdiff, nBdiff;
				// The largest possible squared distance is 3*255*255 = 195075, below this start
				// value. So any non-background pixel gets a panel, provided some panel has a
				// drawing color.
				int nDifSqrSum = 250000;
				int nDSDiff = 1;

				nR = (nColor >> 16) & 0x000000ff;
				nG = (nColor >> 8) & 0x000000ff;
				nB = nColor & 0x000000ff;

				int i = 0;
				while ((i < m_renderData.m_cColorPanels.Length) && (nDSDiff != 0))
				{
					ColorPanel ncp = m_renderData.m_cColorPanels[i];
					int j = 0;
					while ((j < ncp.m_nDrawingColors.Count) && (nDSDiff != 0))
					{
						int nColorToCheck = ncp.m_nDrawingColors[j];
						nCr = (nColorToCheck >> 16) & 0x000000ff;
						nCg = (nColorToCheck >> 8) & 0x000000ff;
						nCb = nColorToCheck & 0x000000ff;
						nRdiff = (nCr - nR);
						nGdiff = (nCg - nG);
						nBdiff = (nCb - nB);
						nDSDiff = (nRdiff * nRdiff) + (nGdiff * nGdiff) + (nBdiff * nBdiff);
						// Example: pure red against the red panel's drawing colors. Dark red gives
						// 65*65 + 16*16 + 20*20 = 4881, and red gives 55*55 + 31*31 + 31*31 =
						// 4947. Both belong to panel 2. On equal distances the earlier panel wins,
						// because the test is strict.
						if (nDSDiff == 0)
						{
							cp = ncp;
							nColorPanelIndex = i;
						}
						else if (nDSDiff < nDifSqrSum)
						{
							nDifSqrSum = nDSDiff;
							cp = ncp;
							nColorPanelIndex = i;
						}
						++j;
					}
					++i;
				}
			}
				
			return cp;
		}

		/// <summary>
		/// Same nearest-color search, but against each panel's single printer color.
		/// AlignColorPanelsWithInstalledRibbons uses it to find the panel for a ribbon.
		/// </summary>
		private ColorPanel GetColorPanelForPrinterColor(int nColor, out int nColorPanelIndex)
		{
			ColorPanel cp = null;

			nColorPanelIndex = -1;
			nColor &= 0x00ffffff;

			int nR, nG, nB;
			int nCr, nCg, nCb;
			int nRdiff, nGdiff, nBdiff;
			int nDifSqrSum = 250000;
			int nDSDiff = 1;

			nR = (nColor >> 16) & 0x000000ff;
			nG = (nColor >> 8) & 0x000000ff;
			nB = nColor & 0x000000ff;

			int i = 0;
			while ((i < m_renderData.m_cColorPanels.Length) && (nDSDiff != 0))
			{
				ColorPanel ncp = m_renderData.m_cColorPanels[i];
				int nColorToCheck = ncp.m_nPrinterColor;
				nCr = (nColorToCheck >> 16) & 0x000000ff;
				nCg = (nColorToCheck >> 8) & 0x000000ff;
				nCb = nColorToCheck & 0x000000ff;
				nRdiff = (nCr - nR);
				nGdiff = (nCg - nG);
				nBdiff = (nCb - nB);
				nDSDiff = (nRdiff * nRdiff) + (nGdiff * nGdiff) + (nBdiff * nBdiff);
				if (nDSDiff == 0)
				{
					cp = ncp;
					nColorPanelIndex = i;
				}
				else if (nDSDiff < nDifSqrSum)
				{
					nDifSqrSum = nDSDiff;
					cp = ncp;
					nColorPanelIndex = i;
				}
				++i;
			}
			return cp;
		}

		/// <summary>
		/// Renders the page contents once into a band bitmap for cutting. Unlike PrintThePage, it
		/// does not pack pixels into panels or spool anything here.
		/// </summary>
		private void CutThePage(DirectPrintPageData dppd, IDrawingContextFactory drawingContextFactory)
		{
			m_renderData.nRasterLinePixelCount = (int)(m_renderData.fPageWidth * m_renderData.xUPI);
			m_renderData.nRasterLineByteCount = m_renderData.nRasterLinePixelCount * 4;
			m_renderData.nRasterLineCount = (int)(m_renderData.fPageHeight * m_renderData.yUPI);

			SetupBanding(drawingContextFactory);

			using (DrawingContext dc = drawingContextFactory.CreateDrawingContext(m_renderData.rtb_PrintBand))
			{
				dc.UseAntiAlias = false;
				m_renderData.DrawContext = dc;

				int i;
				DirectPageContent dpc;

				bool bFirst = true;
				for (i = 0; i < dppd.m_DirectPageContextList.Count; ++i)
				{
					dpc = dppd.m_DirectPageContextList[i];
					dpc.Render(m_renderData, bFirst, dppd.m_PageLocation[i]);

					bFirst = false;
				}
			}
		}

        #region ShouldEmptyColorPanelBeSent()
        /// <summary>
        /// True only when empty pages are enabled and neither the process panels nor any color
        /// panel received data.
        /// </summary>
        private bool ShouldEmptyColorPanelBeSent()
        {
            bool bResult = m_renderData.bPrintEmptyPages;
            if (bResult)
            {
                if (m_renderData.m_cProcessColorPanels != null)
                {
                    if (m_renderData.m_cProcessColorPanels[0].WasPanelWrittenIn())
                        bResult = false;
                    else if (m_renderData.m_cProcessColorPanels[1].WasPanelWrittenIn())
                        bResult = false;
                    else if (m_renderData.m_cProcessColorPanels[2].WasPanelWrittenIn())
                        bResult = false;
                }

                int i = 0;
                while ((i < m_renderData.m_cColorPanels.Length) && bResult)
                {
                    if (m_renderData.m_cColorPanels[i].WasPanelWrittenIn())
                        bResult = false;
                    ++i;
                }
            }
            return bResult;
        }
        #endregion

        /// <summary>
        /// Spools process panels first, if any, then the color panels. It returns false on the
        /// first spool failure or when the color-panel order was refused.
        /// </summary>
        private bool SendThePrintPage(bool bLastPage)
        {
            bool bResult = true;
            int nIncX = 1; // Each vertical column
            bool bFirstColorPanelWrite = false;
            bool bLastColorPanelWrite = true;
            bool bCutting = false;
            bool bEmptyPnlWritten = false;

            // This value is passed to every SpoolPanel call as the bDontSendEmptyPnl argument.
            // bEmptyPnlWritten is shared by reference across all the calls.
            bool bDontSendEmptyPnl = ShouldEmptyColorPanelBeSent();

            // All three process panels must spool successfully; the && stops at the first failure.
            if (m_renderData.m_cProcessColorPanels != null)
            {
                bResult = false;

                if (
                m_renderData.m_cProcessColorPanels[0].SpoolPanel(m_renderData, false, nIncX, true, bLastColorPanelWrite, bCutting, bDontSendEmptyPnl, ref bEmptyPnlWritten)
                &&
                m_renderData.m_cProcessColorPanels[1].SpoolPanel(m_renderData, false, nIncX, true, bLastColorPanelWrite, bCutting, bDontSendEmptyPnl, ref bEmptyPnlWritten)
                &&
                m_renderData.m_cProcessColorPanels[2].SpoolPanel(m_renderData, false, nIncX, true, bLastColorPanelWrite, bCutting, bDontSendEmptyPnl, ref bEmptyPnlWritten)
                )
                {
                    bResult = true;
                }
            }

            if (bResult && (m_renderData.m_cColorPanels != null))
            {
                int nIndex;
                // Black may be skipped only for mono jobs where the options carry no ribbon
                // colors.
                bool bSkipBlackIfZero = (m_options.ColorType == ColorType.MonoColor) && (m_options.RibbonColors == null);

				int[] nColorPanelArray = null;
				bool bGotColorPanelOrder = GetColorPanelOrder(ref nColorPanelArray);
				if (bGotColorPanelOrder)
				{
					int nPanelArrayLength = nColorPanelArray.Length;
					// Non-overprint panels are spooled first, in ribbon-aligned order. A second
					// loop then spools the overprint panels in the same order.
					for (int cp = 0; cp < nPanelArrayLength; ++cp)
					{
						nIndex = nColorPanelArray[cp];
						if (! m_renderData.m_cColorPanels[nIndex].IsOverPrint())
						{
							if (!m_renderData.m_cColorPanels[nIndex].SpoolPanel(m_renderData, bSkipBlackIfZero, nIncX, bFirstColorPanelWrite, bLastColorPanelWrite, bCutting, bDontSendEmptyPnl, ref bEmptyPnlWritten))
							{
								bResult = false;
								break;
							}
						}
					}

					for (int cp = 0; cp < nPanelArrayLength; ++cp)
					{
						nIndex = nColorPanelArray[cp];
						if (m_renderData.m_cColorPanels[nIndex].IsOverPrint())
						{
							if (!m_renderData.m_cColorPanels[nIndex].SpoolPanel(m_renderData, bSkipBlackIfZero, nIncX, bFirstColorPanelWrite, bLastColorPanelWrite, bCutting, bDontSendEmptyPnl, ref bEmptyPnlWritten))
							{
								bResult = false;
								break;
							}
						}
					}
				}
				else
				{
					bResult = false;
				}
            }
            return bResult;
        }

		/// <summary>
		/// Returns panel indexes in spool order. The order starts as 0..n-1. For spot color it is
		/// rearranged to match the installed ribbons, and it returns false only when a
		/// RibbonNotInstalled handler cancels.
		/// </summary>
		public bool GetColorPanelOrder(ref int[] nColorPanelOrder)
		{
			bool bResult = true;

			int nPanelArrayLength;
			byte i;

			nPanelArrayLength = m_renderData.m_cColorPanels.Length;
			nColorPanelOrder = new int[nPanelArrayLength];
			for (i = 0; i < nPanelArrayLength; ++i)
				nColorPanelOrder[i] = i;

			if (m_options.ColorType == ColorType.MonoColor)
			{
			}
			else if (m_options.ColorType == ColorType.MonoColorWithSpotColors)
			{
				AlignColorPanelsWithInstalledRibbons(ref nColorPanelOrder);

				// The check runs at most once per job. The flag is set before the event is raised,
				// so later pages skip both the check and the event.
				if (!m_renderData.UserNotifiedAboutNonInstalledRibbonColors)
				{
					bool bHasData = DoesPrintJobContainNonInstalledRibbonColors(nColorPanelOrder);

					if (bHasData)
					{
						m_renderData.UserNotifiedAboutNonInstalledRibbonColors = true;
						if (RibbonNotInstalled != null)
						{
							// Only an explicit false cancels. Null, true, or no handler at all
							// lets printing continue.
							bool? cancelPrint = RibbonNotInstalled(this, EventArgs.Empty);
							if (cancelPrint.HasValue)
							{
								if (cancelPrint == false)
									bResult = false;
							}
						}
					}
				}

				if (bResult)
					SetRibbonPanelIndex(nColorPanelOrder);
			}
			else
			{
			}


			return bResult;
		}

		/// <summary>
		/// Swaps into slot k of the order the panel whose printer color best matches the ribbon at
		/// position RibbonPanelIndex, which advances and wraps. Example: order 0..7 and ribbons
		/// blue then black from index 0 give 3,0,2,1,4,5,6,7.
		/// </summary>
		public void AlignColorPanelsWithInstalledRibbons(ref int[] nColorPanelOrder)
		{
			int nRibbonPanels = 0;

			if (m_renderData.RibbonColors != null)
				nRibbonPanels = m_renderData.RibbonColors.Count;

			// If there are no ribbon colors, we don't need to do anything.
			if (nRibbonPanels > 0)
			{
				// Align the ribbon colors with their corresponding color panels.
				for (byte nRibbonIndex = 0; nRibbonIndex < nRibbonPanels; ++nRibbonIndex)
				{
					// RibbonPanelIndex advances once per ribbon and wraps at the ribbon count.
					// After the loop it is back at its starting value.
					System.Drawing.Color currRibbonColor = ColorExtensions.ToGdiColor(m_renderData.RibbonColors[m_renderData.RibbonPanelIndex]);
					int nCurrRibbonColorPrinterColor = currRibbonColor.ToArgb();
					++m_renderData.RibbonPanelIndex;
					if (m_renderData.RibbonPanelIndex >= nRibbonPanels)
						m_renderData.RibbonPanelIndex = 0;

					int nColorPanelForInstalledRibbon;
					ColorPanel cpWithCorrectRibbon;
					cpWithCorrectRibbon = GetColorPanelForPrinterColor(nCurrRibbonColorPrinterColor, out nColorPanelForInstalledRibbon);

					// Okay, now see where the cpWithCorrectRibbon is inside of the array...
					byte cpn;
					// Setting cpn to the array length ends the search after the first hit, so only
					// one swap happens per ribbon.
					for (cpn = 0; cpn < nColorPanelOrder.Length; ++cpn)
					{
						if (nColorPanelOrder[cpn] == nColorPanelForInstalledRibbon)
						{
							nColorPanelOrder[cpn] = nColorPanelOrder[nRibbonIndex];
							nColorPanelOrder[nRibbonIndex] = nColorPanelForInstalledRibbon;
							cpn = (byte) nColorPanelOrder.Length;
						}
					}
				}
			}
		}

		/// <summary>
		/// True when any panel outside the first RibbonColors.Count slots of the order holds data.
		/// It is also true whenever no ribbon colors are known, even for an empty page.
		/// </summary>
		public bool DoesPrintJobContainNonInstalledRibbonColors(int[] nColorPanelOrder)
		{
			bool bResult = false;

			int nRibbonPanels = 0;
			if (m_renderData.RibbonColors != null)
				nRibbonPanels = m_renderData.RibbonColors.Count;

			if (nRibbonPanels > 0)
			{
				// See what ribbon colors are not used in the print job.
				byte nPanelIndex = (byte) m_renderData.RibbonColors.Count;
				// Example: with 2 ribbons and 8 panels, order positions 2 through 7 are checked.
				while ((nPanelIndex < nColorPanelOrder.Length) && (! bResult))
				{
					byte currColorPanelNum = (byte) nColorPanelOrder[nPanelIndex];
					ColorPanel cp = m_renderData.m_cColorPanels[currColorPanelNum];
					if (cp.WasPanelWrittenIn())
						bResult = true;
					++nPanelIndex;
				}
			}
			else
			{
				bResult = true;
			}

			return bResult;
		}


		/// <summary>
		/// Moves RibbonPanelIndex to the ribbon slot of the last written panel among the
		/// ribbon-aligned ones. A written overprint panel takes precedence over a non-overprint
		/// one.
		/// </summary>
		public void SetRibbonPanelIndex(int[] nColorPanelOrder)
		{
			int nRibbonPanels = 0;
			if (m_renderData.RibbonColors != null)
				nRibbonPanels = m_renderData.RibbonColors.Count;

			// If there are no ribbon colors, we don't need to do anything.
			if (nRibbonPanels > 0)
			{
				byte i;

				// This next section determines if we should leave the RibbonPanelIndex alone or if
				// we should change it to be the ones which are 'out of alignment'.  Out of alignment
				// means there is a ribbon with a color for which there is actually data.
				int nIndexOfNonOverPrint = -1;
				int nIndexOfOverPrint = -1;
				// The counter advances before use, so order slot k maps to ribbon slot
				// (RibbonPanelIndex + k + 1) mod the ribbon count. Example: with 2 ribbons and
				// index 0, slot 0 maps to 1 and slot 1 maps to 0.
				byte nBandIndex = m_renderData.RibbonPanelIndex;

				for (i = 0; i < nRibbonPanels; ++i)
				{
					byte nColorPanelIndex = (byte) nColorPanelOrder[i];
					ColorPanel cp = m_renderData.m_cColorPanels[nColorPanelIndex];
					++nBandIndex;
					if (nBandIndex >= nRibbonPanels)
						nBandIndex = 0;
					if (cp.WasPanelWrittenIn())
					{
						if (cp.IsOverPrint())
							nIndexOfOverPrint = nBandIndex;
						else
							nIndexOfNonOverPrint = nBandIndex;
					}
				}

				// Check if we need to adjust the RibbonPanelIndex (thus adjusting where we
				// begin placing our data when we grab the next band.)
				if (nIndexOfNonOverPrint != -1)
					m_renderData.RibbonPanelIndex = (byte) nIndexOfNonOverPrint;
				// This assignment runs after the non-overprint one, so an overprint panel with
				// data wins when both were found.
				if (nIndexOfOverPrint != -1)
					m_renderData.RibbonPanelIndex = (byte) nIndexOfOverPrint;
			}
		}

		#endregion PrintThePage Functions

	}
}
