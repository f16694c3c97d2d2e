using System.IdentityModel.Tokens.Jwt;
using GallaTor.Domain.Authentication.DTOs;
using GallaTor.Security;

namespace GallaTor.Net.Http.Authentication.Jwt
{
    /// <summary>
    /// Holds the single session: the endpoint, the login request used to obtain the token, the
    /// parsed token and its claims. Registered as a singleton, so its state outlives each client.
    /// </summary>
    internal class JwtSessionStore
    {
        private string _loginEndpoint;
        private JwtSecurityToken _token;
        private LoginRequest _loginRequest;

        public string LoginEndpoint => _loginEndpoint;
        public JwtSecurityToken Token => _token;
        public LoginRequest LoginRequest => _loginRequest;

        /// <summary>
        /// Claims of the stored token keyed by claim type, shared by every client like the token.
        /// </summary>
        public Dictionary<ClaimId, string> Claims { get; } = [];

        /// <summary>
        /// True when no token is held, or when the token expires within the given number of minutes
        /// from now.
        /// </summary>
        public bool IsTokenExpired(int minutesBeforeExpirationTrigger)
        {
            if (_token == null)
                return true;

            // ValidTo is in UTC; it is converted to local time to compare it with DateTime.Now.
            var expiry = _token.ValidTo.ToLocalTime();

            return DateTime.Now.AddMinutes(minutesBeforeExpirationTrigger) > expiry;
        }

        public void StoreSession(string loginEndpoint, LoginRequest loginRequest, string token)
        {
            // Parses the raw string first; a malformed token throws here and leaves the stored
            // session as it was.
            var parsedToken = new JwtSecurityToken(token);
            _loginEndpoint = loginEndpoint;
            _token = parsedToken;
            _loginRequest = loginRequest;
        }

        /// <summary>
        /// Resets to the logged-out state; IsLoggedIn turns false and IsTokenExpired returns true
        /// afterwards.
        /// </summary>
        public void ClearSession()
        {
            _loginEndpoint = string.Empty;
            _token = null!;
            _loginRequest = null!;
        }
    }
}
