using Newtonsoft.Json.Linq;

namespace SelsaVex.Managers
{
    /// <summary>
    /// The sign-in state kept by UserInfoStorage, and the account the service reports for it.
    /// </summary>
    internal static class AuthenticationManager
    {
        /// <summary>
        /// Accounts at the product's own domain are internal and see full error details.
        /// </summary>
        private const string INTERNAL_EMAIL_DOMAIN = "@velvono.example";

        public static string ApiToken => UserInfoStorage.ApiToken;

        public static bool IsAuthenticated => !string.IsNullOrEmpty(ApiToken);

        /// <summary>
        /// False when signed out, when the service cannot be reached or rejects the token.
        /// </summary>
        public static bool IsInternal()
        {
            if (!IsAuthenticated) return false;
            try
            {
                object response = Utils.GetRequest("users/me");
                UserInfo user = (response as JObject)?.ToObject<UserInfoResponse>()?.data;
                return user?.email?.EndsWith(INTERNAL_EMAIL_DOMAIN, StringComparison.OrdinalIgnoreCase) == true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
