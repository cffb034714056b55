/*
 * Feedback payload with four string properties. Each raises change notification through the
 * ViewModel base's SetProperty and serializes under an explicit JSON name. ToJson builds the body
 * that PostFeedback sends.
 */
using BelneNor.ViewModels;
using Newtonsoft.Json;

namespace BelneNor.Helpers
{
	public class AzureFunctionsFeedbackDto : ViewModel
	{
		string appVersion;
		/// <summary>
		/// The JsonProperty name fixes the wire key, so renaming the C# property leaves the JSON
		/// unchanged.
		/// </summary>
		[JsonProperty("AppVersion")]
		public string AppVersion {
			get => appVersion;
			set => SetProperty(ref appVersion, value);
		}

		string email;
		[JsonProperty("Email")]
		public string Email {
			get => email;
			set => SetProperty(ref email, value);
		}

		string message;
		[JsonProperty("Message")]
		public string Message {
			get => message;
			set => SetProperty(ref message, value);
		}

		string clientId;
		[JsonProperty("ClientId")]
		public string ClientId {
			get => clientId;
			set => SetProperty(ref clientId, value);
		}

		public static AzureFunctionsFeedbackDto FromJson(string json) => JsonConvert.DeserializeObject<AzureFunctionsFeedbackDto>(json);

		public static string ToJson(AzureFunctionsFeedbackDto self) => JsonConvert.SerializeObject(self);

	}
}
