using System.IdentityModel.Tokens.Jwt;

namespace GallaTor.Net.Http.Authentication.Jwt
{
    /// <summary>
    /// Attaches the session's JWT to a call.
    /// </summary>
    internal static class ApiCallJwtExtensions
    {
        /// <summary>
        /// Sets the bearer header from the token, replacing an earlier one since the same call may be
        /// sent again. Without a token the call is left as it is: the API answers 401 and onError
        /// hears of it.
        /// </summary>
        public static void AddJwtToken(this IApiCall call, JwtSecurityToken? token)
        {
            if (token == null)
                return;

            call.HttpHeaders["Authorization"] = $"Bearer {token.RawData}";
        }
    }
}
