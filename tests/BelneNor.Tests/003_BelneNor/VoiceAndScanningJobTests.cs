using System.Net;
using System.Net.Sockets;
using System.Text;
using BelneNor.Tests.Full;
using SkiaSharp;
using Xunit;

namespace BelneNor.Tests.App;

/// <summary>
/// Voice and scanning jobs through the program as it starts: voice labels (speech heard by the Android host, the label data
/// from the voice label service's stand-in), the RFID reader's barcode trigger in the text input, and camera scanning.
/// </summary>
[Collection("Android host")]
public class VoiceAndScanningJobTests
{
    static string[] Then(params string[] commands) => Phone.FirstRun.Concat(commands).ToArray();

    static WebServicesStandIn.StandInWebServices StartVoiceService(Phone phone)
    {
        // The proxy setting uses the port the service reports after it starts.
        var services = new WebServicesStandIn.StandInWebServices().Start(0, Path.Combine(phone.Folder, "cabletest"), Path.Combine(phone.Folder, "certs"));
        phone.Settings["HTTPS_PROXY"] = $"http://127.0.0.1:{services.Port}";
        phone.Settings["SSL_CERT_FILE"] = services.CertificatePath;
        return services;
    }

    [Fact]
    public void SpokenLabelIsBuiltInTheEditorFromTheVoiceServicesAnswer()
    {
        using var phone = new Phone();
        using var services = StartVoiceService(phone);
        phone.Settings["BELNENOR_SPEECH_TEXT"] = "make 2 labels that say rack two new line port 5 aligned left";

        // The mic, the four walkthrough pages, then the editor the voice service opened: saved through its menu.
        phone.Run(Then("tap 12", "tap 15", "tap 14", "tap 14", "tap 14", "wait 4000", "wait 1000",
            "tap 6", "tap 19", "type 1 rack2.BWS", "tap 3", "wait 1000"));

        // Exactly one rack2.BWS is expected anywhere under the folder. Joining its Latin-1 and
        // UTF-16 decodings lets the text be found whichever way it is stored.
        var saved = File.ReadAllBytes(Directory.GetFiles(phone.Folder, "rack2.BWS", SearchOption.AllDirectories).Single());
        var text = Encoding.Latin1.GetString(saved) + Encoding.Unicode.GetString(saved);
        Assert.Contains("rack 2", text); // "two" written as a numeral, the app's default voice setting
        Assert.Contains("port 5", text);
    }

    [Fact]
    public void WordsChosenInTheVoiceOptionsWriteTheSpokenNumbersAsWords()
    {
        using var phone = new Phone();
        using var services = StartVoiceService(phone);
        phone.Settings["BELNENOR_SPEECH_TEXT"] = "make a label that says rack 2 new line port 15";

        // The menu's voice options: words chosen; then the mic as above, the label saved.
        var output = phone.Run(Then("tap 1", "tap \"Voice labeling\"", "tap \"Words - numbers are shown as words\"", "back",
            "tap 12", "tap 15", "tap 14", "tap 14", "tap 14", "wait 4000", "wait 1000", "tap 6", "tap 19", "type 1 rack2.BWS", "tap 3", "wait 1000"));

        // The pattern requires the Digits button, unchecked, on a line before the Words button,
        // checked.
        Assert.Matches("RadioButton \"Digits - numbers are shown as digits\" unchecked\n.*RadioButton \"Words - numbers are shown as words\" checked", Phone.Screen(output, "tap 2"));
        var saved = File.ReadAllBytes(Directory.GetFiles(phone.Folder, "rack2.BWS", SearchOption.AllDirectories).Single());
        var text = Encoding.Latin1.GetString(saved) + Encoding.Unicode.GetString(saved);
        Assert.Contains("rack two", text);
        Assert.Contains("port fifteen", text);
    }

    [Fact]
    public void NothingHeardShowsTheTranscriptionServicesMessage()
    {
        using var phone = new Phone();
        using var services = StartVoiceService(phone);

        // No BELNENOR_SPEECH_TEXT is set, so the mic hears nothing.
        var output = phone.Run(Then("tap 12", "tap 14", "wait 2000"));

        var screen = Phone.LastScreen(output);
        Assert.StartsWith("--- dialog over BelneNor.Pages.HomePage \"Voice labeling\"", screen);
        Assert.Contains("\"No match found.\"", screen);
    }

    [Fact]
    public async Task AServerErrorFromTheVoiceServiceComesAsAnHttpError()
    {
        // Installed before ChatService is made.
        Microsoft.Maui.ApplicationModel.AndroidEssentials.Install();
        var chat = new BelneNor.Full.Services.ChatService(new OneClient(new HttpClient(new ServerError())));

        await Assert.ThrowsAsync<HttpRequestException>(() => chat.GetLabelIntent(new BelneNor.Services.VoiceInput { Transcription = "rack two" }));
    }

    /// <summary>
    /// Returns the same client whatever name is asked for, so every request ChatService sends goes
    /// through ServerError.
    /// </summary>
    sealed class OneClient(HttpClient client) : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => client;
    }

    /// <summary>
    /// Every request is answered with 500 and a JSON message body. The test expects that status to
    /// surface as HttpRequestException.
    /// </summary>
    sealed class ServerError : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError) { Content = new StringContent("{\"message\":\"down\"}") });
    }

    [Fact]
    public void ReadersTriggerReadsBarcodesIntoTheTextBeingTyped()
    {
        // The listener holds the port for the whole run, and finally stops it even when an
        // assertion fails.
        var reader = new TcpListener(IPAddress.Loopback, 6734); // the phone's own reader service
        reader.Start();
        try
        {
            using var phone = new Phone();
            phone.Settings["BELNENOR_ANDROID_MANUFACTURER"] = "SoltaLin";
            // The two tags are separated by ';', and each one is expected to show up as the text
            // input's value.
            phone.Settings["BELNENOR_NUR_TAGS"] = "CAB-0042;CAB-0043";
            phone.Settings["BELNENOR_NUR_TRIGGER_MS"] = "3000";

            // A blank label, a text object added, its text input open while the trigger is pressed.
            var output = phone.Run(Then("tap 5", "wait 2000", "tap 18", "wait 500", "tap 18", "wait 2000", "wait 2000", "wait 2000", "wait 2000"));

            Assert.Contains("[Nordic Barcode Reader Connected]", output);
            Assert.Contains("EditorEx \"CAB-0042\"", output);
            Assert.Contains("EditorEx \"CAB-0043\"", output);
            Assert.Contains("I/NurApi: beep 50 ms", output);
        }
        finally
        {
            reader.Stop();
        }
    }

    [Fact]
    public void CameraScanLandsInTheNewTextObject()
    {
        using var phone = new Phone();
        var image = Path.Combine(phone.Folder, "panel.png");
        // Draws a Code 128 of "PANEL-7B" at 400 by 160 pixels with a margin of 10.
        var pixels = new ZXing.BarcodeWriterPixelData
        {
            Format = ZXing.BarcodeFormat.CODE_128,
            Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 160, Margin = 10 },
        }.Write("PANEL-7B");
        using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
        using (var file = File.Create(image))
        {
            // The writer's raw pixel bytes are copied straight into a Bgra8888 bitmap of the same
            // size, so their layout must match that colour type.
            System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        }
        // The camera is pointed at this PNG, so the scan reads PANEL-7B.
        phone.Settings["BELNENOR_CAMERA_IMAGE"] = image;

        // A blank label, Add, Scan Data, a text box: the scanner page opens the camera.
        var output = phone.Run(Then("tap 5", "wait 2000", "tap 18", "wait 500", "tap 45", "wait 500", "tap 19", "wait 2000"));

        Assert.Contains("EditorEx \"PANEL-7B\"", Phone.LastScreen(output));
    }
}
