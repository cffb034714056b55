/*
 * Collects printer analytics and posts them to a cloud endpoint. GetPrinterAnalyticsFileAsync
 * decides two things: whether to run a printer-side analytics step through the BLE engine or the
 * PICL BMP service, and whether to post a local file to the web under "/snapshot" or "/lifetime".
 * A snapshot .lz4 file in the user files directory takes priority. Otherwise the printer step is
 * limited to once per 24 hours per printer name, using a timestamp stored through
 * PrinterConnectionHelper. UploadPrinterAnalyticsToWeb merges app metadata with the file's JSON
 * into one object, posts it, and deletes the file after success or a 400 response.
 */
using System.IO;
using System.Globalization;
using System.Text;
using BelneNor.PlatformDependencies;
using Mindscape.Raygun4Net;
using Newtonsoft.Json;
using PE.Ble;
using PE.MonitoringEngine;
using PE.PrinterServices;
using CymeNia.Logging;
using System.Reflection.Metadata;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;

namespace BelneNor.Helpers
{
    internal class PrinterAnalytics
    {
        #region Private Fields
        private const string _errorBase = "While processing printer analytics (class PrinterAnalytics),";
        private const string _uploadFileSource = "ExpressLabels";
        private const string _uploadKey = "YOUR_API_KEY";

        /// <summary>
        /// Shared by all instances so that repeated uploads reuse one client.
        /// </summary>
        private static HttpClient _httpClient = new HttpClient();
        #endregion Private Fields

        #region Private Properties

        private PrinterInformation PrinterInformation { get; set; }
        /// <summary>
        /// Sent as the GAClientID field of every web upload.
        /// </summary>
        private string GAClientID { get; set; }

        #endregion Private Properties
        #region Constructor
        /// <summary>
        /// Only the client ID is validated; printerInformation is stored as given and dereferenced
        /// later by every upload path.
        /// </summary>
        public PrinterAnalytics(PrinterInformation printerInformation, string gAClientId)
        {
            if (string.IsNullOrWhiteSpace(gAClientId))
            {
                throw new ArgumentException( $"{_errorBase} analytics client ID cannot be empty or null");
            }

            PrinterInformation = printerInformation;
            GAClientID = gAClientId;
        }
        #endregion Constructor 
        #region Internal Methods

        /// <summary>
        /// Runs the printer step first and the web step second; only errors from the web step reach
        /// the caller.
        /// </summary>
        public async Task GetPrinterAnalyticsFileAsync()
        {
            bool uploadPrinter = false;
            bool uploadWeb = false;
            string url = CloudAppConstants.FileUploadBaseUrl;
            string printerAnalyticsFileNameOnPrinter = null;
            string printerAnalyticsFilePathOnPhone = AppSettings.ApplicationUserFilesDirectoryPath;
            string filePathWeb = null;
            PiclBmpService piclBmpService = PrinterConnectionHelper.PiclBmpServiceInstance;

            // Takes the first .lz4 file the file system enumerates, so at most one snapshot is
            // handled per call.
            string analyticsReportReleaseMode = Directory.EnumerateFiles(printerAnalyticsFilePathOnPhone, "*.lz4").FirstOrDefault();
            if (analyticsReportReleaseMode != null && !analyticsReportReleaseMode.Contains("Lifetime"))
            {
                uploadWeb = true;
                // The directory, not the file, is passed on; UploadPrinterAnalyticsToWeb resolves
                // it back to the first .lz4 file inside.
                filePathWeb = printerAnalyticsFilePathOnPhone;
                url = CloudAppConstants.FileUploadBaseUrl + "/snapshot";
            }
            else
            {
                // If the service or its list is null, the lifted comparison yields false, so no
                // printer step is queued from here.
                uploadPrinter = piclBmpService?.AnalyticsArchivedFiles?.Count > 0;
            }


            string fileOnPrinter = "/Store/Analytics/AnalyticsLog.json";
            string lifetimeFile = "Analytics_Lifetime.json";
            // Printers without PICL use a different file identifier on the printer and an .lz4
            // lifetime file on the phone.
            if(!PrinterInformation.IsPiclEnabled)
            {
                fileOnPrinter = "0099".ToString();
                lifetimeFile = "Analytics_Lifetime.lz4";
            }

            // Upload the Printer Analytics file only if there is no snapshot.  
            // Limit this to once per day, to avoid constant uploading of the file,
            // unless there is a snapshot processed (analyticsReportReleaseMode != null)
            if (!uploadPrinter)
            {
                string printerSettingsKey = "PrintControl.LastPrinterAnalyticsUploadHours_" + PrinterInformation.InitialPrinterName + "_Lifetime";
                printerAnalyticsFileNameOnPrinter = fileOnPrinter;
                printerAnalyticsFilePathOnPhone = Path.Combine(AppSettings.ApplicationUserFilesDirectoryPath, lifetimeFile);

                // The timed printer step is considered only while no lifetime file is waiting
                // locally, so a pending file blocks fetching another one.
                if (!File.Exists(printerAnalyticsFilePathOnPhone))
                {
                    DateTime dateTime;
                    // Returns true when no timestamp was stored yet; otherwise the elapsed-time
                    // test below decides.
                    uploadPrinter = GetPrinterAnalyticsTimestamp(printerSettingsKey, out dateTime);
                    TestPrinterAnalyticsTimestamp(dateTime, ref uploadPrinter);

                    if (uploadPrinter)
                    {
                        // Recording the current time here makes the next call within 24 hours skip
                        // this step.
                        PrinterConnectionHelper.SetLastAnalyticsUploadTimeByPrinterModel(printerSettingsKey, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }

            if (!uploadWeb)
            {
                filePathWeb = Path.Combine(AppSettings.ApplicationUserFilesDirectoryPath, lifetimeFile);
                // This existence check runs before the printer step, so a lifetime file that
                // appears only during that step is not posted until a later call.
                if(File.Exists(filePathWeb))
                {
                    uploadWeb = true;
                    url = CloudAppConstants.FileUploadBaseUrl + "/lifetime";
                }
            }

            if (uploadPrinter)
            {
                try
                {
                    // Upload errors are logged and swallowed so the web step still runs.
                    if (BleGenericPrinterInformationHelper.IsBlePrinter(PrinterInformation))
                    {
                        BleMonitoringEngine.UploadAnalyticsFile(printerAnalyticsFilePathOnPhone, PrinterInformation, printerAnalyticsFileNameOnPrinter);
                    }
                    else
                    {
                        await piclBmpService.UploadAnalyticsFileAsync(
                            printerAnalyticsFilePathOnPhone, printerAnalyticsFileNameOnPrinter);
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(typeof(PrinterAnalytics), ex, "Error uploading Analytics file: " + printerAnalyticsFileNameOnPrinter);
                }
            }

            if (uploadWeb)
            {
                await UploadPrinterAnalyticsToWeb(filePathWeb, url);
            }
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Returns true only on first use for this key, storing the current time. Otherwise it
        /// parses the stored en-US text into dateTime and returns false.
        /// </summary>
        private bool GetPrinterAnalyticsTimestamp(string printerSettingsKey, out DateTime dateTime)
        {
            bool updatePrinter = false;
            string lastPrinterAnalyticsUploadHours = PrinterConnectionHelper.GetLastAnalyticsUploadTimeForPrinter(printerSettingsKey);

            if (lastPrinterAnalyticsUploadHours != null)
                dateTime = DateTime.Parse(lastPrinterAnalyticsUploadHours, new CultureInfo("en-US"));
            else
            {
                dateTime = DateTime.Now;
                PrinterConnectionHelper.SetLastAnalyticsUploadTimeByPrinterModel(printerSettingsKey,
                    dateTime.ToString(new CultureInfo("en-US")));
                updatePrinter = true;
            }

            return updatePrinter;
        }

        /// <summary>
        /// Sets the flag only if it is still false and more than 1440 minutes have passed; for
        /// example, 25 hours since the last upload sets it, while 23 hours leaves it false.
        /// </summary>
        private void TestPrinterAnalyticsTimestamp(DateTime dateTime, ref bool uploadFlag)
        {
            const int MinutesInDay = 1440;
            if (!uploadFlag)
            {
                if (DateTime.Now.Subtract(dateTime) > TimeSpan.FromMinutes(MinutesInDay))
                    uploadFlag = true;
            }
        }

        private async Task UploadPrinterAnalyticsToWeb(string filePath, string printerAnalyticsFileUploadBaseUrl)
        {
            // When filePath is a directory, as in the snapshot case, the first .lz4 file inside it
            // is used instead.
            bool fileExists = File.Exists(filePath);
            if (!fileExists)
            {
                filePath = Directory.EnumerateFiles(filePath, "*.lz4").FirstOrDefault();
                fileExists = filePath != null;
            }

            if (fileExists)
            {
                // An empty file is deleted without sending a request.
                if (new FileInfo(filePath).Length == 0)
                {
                    ProxyLogger.Instance.Warn(typeof(PrinterAnalytics), "Zero length Analytics file: " + filePath);
                    File.Delete(filePath);
                    return;
                }
                
                try
                {
                    var piclBmpService = PrinterConnectionHelper.PiclBmpServiceInstance;
                    // For example, a lifetime upload goes to
                    // {base}/lifetime/{DriverName}/{PrinterSerialNumber}.
                    string url = $"{printerAnalyticsFileUploadBaseUrl}/{PrinterInformation.DriverName}/{piclBmpService.PrinterSerialNumber}";

                    using (var request = new HttpRequestMessage(new HttpMethod("POST"), url))
                    {
                        request.Headers.TryAddWithoutValidation("accept", "application/json");
                        request.Headers.TryAddWithoutValidation("x-api-key", _uploadKey);

                        AnalyticsEventsForUpload analyticsEvent = new()
                        {
                            FileSource = _uploadFileSource,
                            OSRegion = CultureInfo.CurrentCulture.Name,
                            GAClientID = GAClientID
                        };

                        string jsonString = JsonConvert.SerializeObject(analyticsEvent, Formatting.None);
                        // The closing brace of the serialized metadata is replaced by a comma. For
                        // example, {"FileSource":"ExpressLabels",...} becomes
                        // {"FileSource":"ExpressLabels",..., and is later followed by the file's
                        // JSON minus its opening brace, giving one object.
                        int p = jsonString.LastIndexOf("}");
                        StringBuilder b = new StringBuilder(jsonString);
                        b[p] = ',';
                        jsonString = b.ToString();

                        string analyticsText;
                        if (filePath.EndsWith("lz4"))
                        {
                            byte[] remEventsfile = File.ReadAllBytes(filePath);
                            // The first four bytes hold the compressed length as an Int32, and the
                            // compressed payload starts at offset 4.
                            int sourceLength = BitConverter.ToInt32(remEventsfile);
                            // The buffer is at least 48000 bytes. For example, a length of 100
                            // gives max(48000, 25500) = 48000, and a length of 1000 gives 255000.
                            byte[] uncompressed = new byte[Math.Max(48000, sourceLength * 255)];
                            int decodedLength;

                            try
                            {
                                decodedLength = LZ4ps.LZ4Codec.Decode32(remEventsfile, 4, sourceLength, uncompressed, 0, uncompressed.Length, false);
                            }
                            catch (Exception ex)
                            {
                                ProxyLogger.Instance.Error(typeof(PrinterAnalytics), ex, "Error decompressing Analytics file: " + filePath);
                                // A file that fails to decode is deleted before rethrowing, so it
                                // is not retried; the outer catch then wraps the error.
                                File.Delete(filePath);
                                throw;
                            }
                            
                            // Only the decodedLength bytes actually produced are turned into text.
                            analyticsText = Encoding.ASCII.GetString(uncompressed, 0, decodedLength);
                        }
                        else
                        {
                            analyticsText = File.ReadAllText(filePath);
                        }

                        // The file text is expected to begin with "{"; dropping it lets the text
                        // continue the metadata object opened above.
                        analyticsText = analyticsText.Remove(0, 1); //remove brace
                        string json = jsonString + analyticsText;
                        request.Content = new StringContent(json);
                        request.Content.Headers.ContentType =
                            System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

                        var response = await _httpClient.SendAsync(request);

                        // A 400 response deletes the file, so the same content is not sent again.
                        if (response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            ProxyLogger.Instance.Warn(typeof(PrinterAnalytics), "Bad request to web with Analytics file: " + filePath);
                            File.Delete(filePath);
                            return;
                        }

                        // Any other non-success status keeps the file, so a later call tries it
                        // again.
                        if (response.IsSuccessStatusCode)
                            File.Delete(filePath);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure inside the upload, including HTTP errors, leaves as a plain
                    // Exception whose message embeds the original exception text.
                    throw new Exception($"{_errorBase} exception related to web upload: {ex}");
                }
            }
            else
            {
                // Reached when the path is not a file and the directory holds no .lz4 file.
                throw new FileNotFoundException($"While processing printer analytics (class PrinterAnalytics), file was not found before web upload: " + filePath);
            }
        }

        /// <summary>
        /// Its three properties are serialized first and form the leading fields of the merged JSON
        /// body.
        /// </summary>
        class AnalyticsEventsForUpload
        {
            public string FileSource { get; set; }

            public string OSRegion { get; set; }

            public string GAClientID { get; set; }

        }
        #endregion Private Methods
    }
}
