// Stand-in only (no real feedback service): the app's feedback function, POST
// https://labels-service-funcs.example/api/PostFeedback (the host CloudAppConstants.AzureFunctionsBaseUrl names), which
// takes the in-app feedback as the app's AzureFunctionsFeedbackDto is sent ({"AppVersion": …, "Email": …, "Message": …,
// "ClientId": …}, header x-functions-key). Each feedback it accepts is kept in its folder (BELNENOR_FEEDBACK_FOLDER) as
// received, a JSON file a feedback (feedback-<UTC time>-<n>.json), and answered 200 with an empty body. A request
// without the function key gets 401, as the function host answers it; a body that is not a JSON feedback with a message
// gets 400 and is not kept.
using System.Text.Json;

namespace WebServicesStandIn
{
    public sealed class FeedbackService
    {
        sealed class Feedback
        {
            public string AppVersion { get; set; }
            public string Email { get; set; }
            public string Message { get; set; }
            public string ClientId { get; set; }
        }

        readonly string _folder;
        int _received;

        public FeedbackService(string folder)
        {
            _folder = folder;
        }

        public StandInResponse Handle(StandInRequest request)
        {
            if (request.Method != "POST" || request.Path != "/api/PostFeedback")
                return new StandInResponse(404, "Not Found");
            if (request.Header("x-functions-key") == null)
                return new StandInResponse(401, "Unauthorized");
            Feedback feedback;
            try
            {
                feedback = JsonSerializer.Deserialize<Feedback>(request.Body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (JsonException)
            {
                return StandInResponse.Error(400, "Bad Request", "The feedback could not be read.");
            }
            if (string.IsNullOrWhiteSpace(feedback?.Message))
                return StandInResponse.Error(400, "Bad Request", "The feedback has no message.");

            Directory.CreateDirectory(_folder);
            File.WriteAllBytes(Path.Combine(_folder, $"feedback-{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Interlocked.Increment(ref _received)}.json"), request.Body);
            return new StandInResponse(200, "OK");
        }
    }
}
