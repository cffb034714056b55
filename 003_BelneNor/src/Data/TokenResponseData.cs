/*
 * Carries an access token, refresh token, expiry and token type, all as strings.
 */
namespace BelneNor.Data
{
    public class TokenResponseData
    {
        public string Access_Token { get; set; }

        public string Refresh_Token { get; set; }

        public string Expires_In { get; set; }

        public string Token_Type { get; set; }
    }
}
