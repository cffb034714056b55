/*
 * Turns a spoken request into a ready label. The transcription service's completion event passes
 * the text to the chat service, the first label returned is stored, and a wrap or custom app
 * launcher opens the editor. LabelReady then lays that stored label into the editor, either by
 * filling the numbered lines of the existing wrap template or by adding one rich-text shape, and
 * sets copies and, where it applies, length. _currentLabel and IsInSetUpMode carry state between
 * those two steps, so LabelReady must follow a successful completion. Each completion or error
 * path sends the transcription service through WeakReferenceMessenger.
 */
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Models.AppLaunchers;
using BelneNor.Pages;
using BelneNor.PartialViews;
using BelneNor.Services;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using PE.UDF.Enumerations;
using CommunityToolkit.Mvvm.Messaging;
using HorizontalAlignment = PE.UDF.Enumerations.HorizontalAlignment;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;

namespace BelneNor.Full.Services
{
    public class SyranexVoiceService : ISyranexVoiceService
    {
        private readonly ITranscriptionService _transcriptionService;
        private readonly IChatService _chatService;
        /// <summary>
        /// Holds the first label from the last successful request. It is set before the launcher
        /// runs and read by LabelReady.
        /// </summary>
        private OpenAILabel _currentLabel;
        /// <summary>
        /// True from a successful intent request until LabelReady runs; both error handlers reset
        /// it to false.
        /// </summary>
        public bool IsInSetUpMode { get; private set; }

        public SyranexVoiceService(ITranscriptionService transcriptionService, IChatService chatService)
        {
            _chatService = chatService;
            _transcriptionService = transcriptionService;
            // Results arrive through these events rather than from StartListening, so the voice
            // flow continues in TranscriptionComplete or TranscriptionError.
            _transcriptionService.TranscriptionError += TranscriptionError;
            _transcriptionService.TranscriptionComplete += TranscriptionComplete;
            IsInSetUpMode = false;
        }

        public void StartListening()
        {
            _transcriptionService.StartTranscription();
        }

        /// <summary>
        /// Clears set-up mode, then picks the wrap or custom layout from the stored label's IsWrap
        /// flag, the same flag that chose the launcher in TranscriptionComplete.
        /// </summary>
        public void LabelReady(EditorPage editorPage, PrinterStatusView printerStatusView)
        {
            IsInSetUpMode = false;
            if (_currentLabel.IsWrap)
                SetUpWrapLabel(editorPage, printerStatusView, _currentLabel);
            else
                SetUpCustomLabel(editorPage, printerStatusView, _currentLabel);
        }

        #region private methods

        /// <summary>
        /// Fills an existing wrap template: it sets length and copies, collects the rich-text
        /// entities inside the first zone container of the active region, and writes text line i
        /// into the entity whose LineNumber is i.
        /// </summary>
        private void SetUpWrapLabel(EditorPage editorPage, PrinterStatusView printerStatusView, OpenAILabel label)
        {
            var editorSurface = editorPage.EditorControlInstance.EditorSurfaceInstance;
            SetLength(label.Length, editorPage);
            printerStatusView.SetLabelCopies(label.Copies);
            var container = editorSurface.ActiveRegion.LabelEntities.OfType<CymeNia.UDF.ZoneContainerEntity>().FirstOrDefault();
            var richTextEntity = new List<CymeNia.UDF.RichTextEntity>();
            foreach (var entity in container.LabelEntities)
            {
                if (entity is CymeNia.UDF.RichTextEntity richTextEntityItem)
                    richTextEntity.Add(richTextEntityItem);
            }

            for (var i = 0; i < label.Textlines.Count; i++)
            {
                var line = richTextEntity.Where(l => l.LineNumber == i).FirstOrDefault();
                if (line == null)
                    break;
                // AutoFit is off only for a continuous part with length 0. That is the same case
                // in which SetLength allows the label to resize on auto size.
                line.AutoFit = (label.Length != 0 || !editorSurface.PartInfo.IsContinuous) ? true : false; // for wrap labels, fit is default
                // Selecting the shape makes SelectionPropertiesInstance act on this line. When no
                // shape maps to the entity, the next line in line mode is selected instead.
                var currentLine = editorSurface.CurrentSelectedLabel?.GetShapeFromEntity(line);
                if (currentLine != null)
                    editorSurface.CurrentSelectedLabel?.SelectShape(currentLine);
                else
                    editorSurface.SelectNextLineInLineMode();
                var selectionProperties = editorSurface.SelectionPropertiesInstance; 
                SetUpWrapLabelAlignment(label.TextAlignment, selectionProperties);               
                // Text and alignment are only staged on the selection properties and take effect
                // at ApplyChanges.
                selectionProperties.RichTextProperties.Value = label.Textlines[i];
                selectionProperties.ApplyChanges();
            }
            editorSurface.DeselectAllLabelSurfaces();
        }

        /// <summary>
        /// Builds a custom label by adding one new rich-text shape sized to the printable zone,
        /// holding all text lines joined by newlines.
        /// </summary>
        private void SetUpCustomLabel(EditorPage editorPage, PrinterStatusView printerStatusView, OpenAILabel label)
        {
            var editorSurface = editorPage.EditorControlInstance.EditorSurfaceInstance;
            editorPage.CurrentSettingsModel.FitToContent = true;

            printerStatusView.SetLabelCopies(label.Copies);
            // Die-cut parts skip SetLength and get centred default rich-text alignment instead;
            // other parts receive the requested length.
            bool isDieCut = editorSurface.PartInfo.FamilyInfo.Id == LabelFamilyInfo.DieCutPartFamilyId;

            if (isDieCut)
            {
                var defaults = editorSurface.GetDefaultProperties();
                defaults.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Center;
                defaults.RichTextProperties.VerticalAlignment = VerticalAlignment.Center;
            }
            else
                SetLength(label.Length, editorPage);

            // First throws if the selected label has no printable zone, and the new shape takes
            // that zone's bounds.
            var zone = editorSurface.CurrentSelectedLabel.Zones.First(z => z.Type == ZoneType.Printable);
            var text = GetText(label);
            // Example: text lines "A" and "B" give "A" + NewLine + "B", so hasNewLine is true and
            // AutoFit is turned on below; a single line leaves AutoFit off.
            var hasNewLine = text.Contains(Environment.NewLine);
            // Content fitting applies to die-cut parts or to any non-zero requested length.
            var fitContent = isDieCut || label.Length != 0;
            // The result is cast with as, so shape is null if the created shape is not a
            // RichTextShape.
            var shape = editorSurface.CreateNewShapeAndAddToSelectedLabel("CFBE4EB0-037B-11DE-8C30-0800200C9A66", zone.BoundsRectInInches,
                text, false, fitContent, false, false, hasNewLine) as RichTextShape;
            editorSurface.CurrentSelectedLabel?.SelectShape(shape);
            var selectionProperties = editorSurface.SelectionPropertiesInstance;
            selectionProperties.RichTextProperties.AutoFit = hasNewLine;
            SetUpAlignment(label.TextAlignment, selectionProperties);
            selectionProperties.ApplyChanges(true);
            editorSurface.DeselectAllLabelSurfaces();
        }


        /// <summary>
        /// errorMessage is used as a localization key. The alert runs on the main thread, and then
        /// the service is broadcast so listeners know the attempt has ended.
        /// </summary>
        private void TranscriptionError(object sender, string errorMessage)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Common.CustomNavigation.DisplayAlertMessage("SyranexVoice".Localize(), errorMessage.Localize());
                WeakReferenceMessenger.Default.Send(_transcriptionService);
            });
        }

        /// <summary>
        /// As an async void event handler, this method cannot pass exceptions back to the event
        /// raiser, so the whole body is wrapped and failures become alerts.
        /// </summary>
        private async void TranscriptionComplete(object sender, string transcription)
        {
            try
            {
                // A null or empty transcription ends without a request and only sends the
                // completion message.
                if (string.IsNullOrEmpty(transcription))
                {
                    WeakReferenceMessenger.Default.Send(_transcriptionService);
                    return;
                }

                // PrintAsNumeral is true when the saved display setting equals the localized
                // option text before its first '-', trimmed. Example: if that text were "X - Y",
                // the setting must equal "X".
                var voiceInput = new VoiceInput { Transcription = transcription, PrintAsNumeral = AppSettings.VoiceDisplaySetting == "Voice_Setting_Option1".Localize().Split('-')[0].Trim() };
                var result = await _chatService.GetLabelIntent(voiceInput);
                if (result == null || result.Count() == 0)
                {
                    await Common.CustomNavigation.DisplayAlertMessage("SyranexVoice".Localize(), "SyranexVoiceServerErrorConnection".Localize());
                    WeakReferenceMessenger.Default.Send(_transcriptionService);
                    return;
                }

                // Only the first label is used, and any further labels in the list are ignored.
                _currentLabel = result.FirstOrDefault();
                IsInSetUpMode = true;

                bool forceGraphicsMode = false;
                BaseAppLauncher appLauncher;
                // Wrap labels open the cable-wrap launcher. Other labels open the custom launcher
                // with graphics mode forced. LabelReady later reads the _currentLabel set above.
                if (_currentLabel.IsWrap)
                    appLauncher = new CableWrapAppLauncher();
                else
                {
                    appLauncher = new CustomAppLauncher();
                    forceGraphicsMode = true;
                }
                // The completion message is sent before the launch is awaited. If the launch
                // throws, the catch sends the message a second time.
                WeakReferenceMessenger.Default.Send(_transcriptionService);
                await appLauncher.LaunchAppAsync(forceGraphicsMode);
            }
            catch (HttpRequestException httpException)
            {
                // Lost connectivity is recognised by finding ConnectedService's error text inside
                // the exception message; any other HTTP failure shows the server-error alert.
                if (httpException.Message.Contains(ConnectedService.NoInternetConnectionError))
                    await Common.CustomNavigation.DisplayAlertMessage("SyranexVoice".Localize(), "SyranexVoiceNoInternetConnection".Localize());
                else
                    await Common.CustomNavigation.DisplayAlertMessage("SyranexVoice".Localize(), "SyranexVoiceServerErrorConnection".Localize());
                // Clearing set-up mode stops a failed attempt from still reporting that a label is
                // pending.
                IsInSetUpMode = false;
                WeakReferenceMessenger.Default.Send(_transcriptionService);
            }
            catch (Exception)
            {
                await Common.CustomNavigation.DisplayAlertMessage("SyranexVoice".Localize(), "SyranexVoiceGeneralError".Localize());
                IsInSetUpMode = false;
                WeakReferenceMessenger.Default.Send(_transcriptionService);
            }
        }

        /// <summary>
        /// Only continuous parts are resized. A length of 0 lets the label resize to its content.
        /// Any other length is clamped to the printer's limits and written as the part and zone
        /// height, and the editor is then redrawn.
        /// </summary>
        private void SetLength(double length, EditorPage editorPage)
        {
            LabelPartInfo partInfo = LabelDesignFile.Instance.PartInfo;
            if (partInfo.IsContinuous)
            {
                var editorControl = editorPage.EditorControlInstance;
                if (length == 0) // zero length is considered to be Fit To Content
                {
                    editorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = true;
                }
                else
                {
                    var printerInformation = AppSettings.SelectedPrinterInformation;
                    var defaultOrientation = editorPage.CurrentSettingsModel.Orientation;
                    var min = EditorSurface.GetMinLabelLength(partInfo.DefaultYNumber, printerInformation);
                    var max = EditorSurface.GetMaxLabelLength(printerInformation);
                    // Example: with min 1.0 and max 40.0, a request of 0.5 becomes 1.0 and a
                    // request of 50 becomes 40.
                    if (length < min)
                        length = min;
                    else if (length > max)
                        length = max;
                    editorControl.EditorSurfaceInstance.AllowResizeLabelOnAutoSize = false;
                    foreach (var contents in LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents)
                        contents.OverrideLabelLength = null;
                    // The unprintable top is subtracted once in portrait and twice in any other
                    // orientation, after the length is converted to ten-thousandths.
                    var fudge = defaultOrientation == LabelOutputOrientation.Portrait ? 1 : 2;
                    partInfo.Height = length.PartDimensionInTenThousandths() - partInfo.UnPrintableTop * fudge;
                    foreach (var zone in partInfo.Zones)
                        zone.Height = partInfo.Height;

                    // The modified part info is assigned back before the editor is rebuilt. The
                    // frame is refreshed only when one exists.
                    LabelDesignFile.Instance.PartInfo = partInfo;
                    editorControl.UpdateLabel(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo);
                    if (editorControl.EditorSurfaceInstance.Frame != null)
                        editorControl.EditorSurfaceInstance.UpdateFrame();
                }
            }
        }

        /// <summary>
        /// Matches the alignment word without regard to case. Left, Right and Center keep vertical
        /// centring, while Top and Bottom keep horizontal centring. A blank or unknown word gives
        /// centre-centre, and an unknown word also logs a warning. Example: "bottom" gives Center
        /// horizontally and Bottom vertically.
        /// </summary>
        private void SetUpAlignment(string alignment, PE.LabelProperties.SelectionProperties selectionProperties)
        {
            if (!string.IsNullOrWhiteSpace(alignment))
            {
                if (alignment.Equals("Center", StringComparison.OrdinalIgnoreCase))
                {
                    selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Center;
                    selectionProperties.RichTextProperties.VerticalAlignment = VerticalAlignment.Center;
                }
                else if (alignment.Equals("Right", StringComparison.OrdinalIgnoreCase))
                {
                    selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Right;
                    selectionProperties.RichTextProperties.VerticalAlignment = VerticalAlignment.Center;
                }
                else if (alignment.Equals("Left", StringComparison.OrdinalIgnoreCase))
                {
                    selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Left;
                    selectionProperties.RichTextProperties.VerticalAlignment = VerticalAlignment.Center;
                }
                else if (alignment.Equals("Top", StringComparison.OrdinalIgnoreCase))
                {
                    selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Center;
                    selectionProperties.RichTextProperties.VerticalAlignment = VerticalAlignment.Top;
                }
                else if (alignment.Equals("Bottom", StringComparison.OrdinalIgnoreCase))
                {
                    selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Center;
                    selectionProperties.RichTextProperties.VerticalAlignment = VerticalAlignment.Bottom;
                }
                else
                {
                    ProxyLogger.Instance.Warn("Unknown alignment value for voice print: " + alignment);
                    selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Center;
                    selectionProperties.RichTextProperties.VerticalAlignment = VerticalAlignment.Center;
                }
            }
            else
            {
                selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Center;
                selectionProperties.RichTextProperties.VerticalAlignment = VerticalAlignment.Center;
            }
        }

        /// <summary>
        /// Wrap lines get only a horizontal alignment. Top, Bottom, blank or unknown values all
        /// fall back to Center, and no warning is logged.
        /// </summary>
        private void SetUpWrapLabelAlignment(string alignment, PE.LabelProperties.SelectionProperties selectionProperties)
        {
            if(!string.IsNullOrWhiteSpace(alignment))
            {
                if (alignment.Equals("Right", StringComparison.OrdinalIgnoreCase))
                {
                    selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else if (alignment.Equals("Left", StringComparison.OrdinalIgnoreCase))
                {
                    selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Left;
                }
                else
                {
                    selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }
            else
            {
                selectionProperties.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// Joins the text lines with Environment.NewLine. A null label, a null list or an empty
        /// list gives an empty string. Example: "A", "B", "C" gives A, newline, B, newline, C.
        /// </summary>
        private string GetText(OpenAILabel label)
        {
            if (label?.Textlines == null || label.Textlines.Count == 0)
                return string.Empty;

            var text = label.Textlines[0];
            for (var i = 1; i < label.Textlines.Count; i++)
                text += Environment.NewLine + label.Textlines[i];

            return text;
        }

        #endregion
    }
}
