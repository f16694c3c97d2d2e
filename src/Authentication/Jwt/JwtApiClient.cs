/*
 * Wraps every API request so that, before it is sent, the shared JWT is renewed when it is within
 * five minutes of expiring and then attached to the call, unless the call is anonymous. Login
 * posts a login request to its endpoint as an anonymous string request. It then stores the
 * returned token in the singleton session store and rebuilds the claim dictionary from it. Renewal
 * replays the endpoint and request kept from the last successful login, so LogInAsync must succeed
 * before authenticated calls can renew. All instances share the same store and claim dictionary,
 * and that dictionary is the lock taken when the session is stored or cleared and when claims are
 * read.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using GallaTor.Domain.Authentication.DTOs;
using System.Collections.Generic;
using GallaTor.Security;

namespace GallaTor.Net.Http.Authentication.Jwt
{
    public class JwtApiClient : ApiClient
    {
        /// <summary>
        /// Renewal margin in minutes: IsTokenExpired is true once now plus this margin passes the
        /// token's expiry. For example, an expiry of 10:03 checked at 10:00 gives 10:05 &gt; 10:03,
        /// so the token is renewed three minutes early.
        /// </summary>
        private const int MinutesTokenExpireTrigger = 5;
        /// <summary>
        /// Resolved from the container as a singleton, so every transient client instance shares
        /// the same token, saved credentials and claims.
        /// </summary>
        private readonly JwtSessionStore _jwtSessionStore;
        /// <summary>
        /// Claims of the current token keyed by claim type, held by the shared session store so a
        /// client resolved after another logged in reads them too; rebuilt from scratch after each
        /// successful login under a lock on the dictionary, so it never mixes claims of two tokens.
        /// </summary>
        private readonly Dictionary<ClaimId, string> _claims;

        /// <summary>
        /// Each transient instance resolves the same store and aliases its Claims dictionary, so
        /// clearing or rebuilding it through one instance is seen by every other instance.
        /// </summary>
        public JwtApiClient(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            _jwtSessionStore = serviceProvider.GetRequiredService<JwtSessionStore>();
            _claims = _jwtSessionStore.Claims;
        }

        /// <summary>
        /// True from the first successful login until LogOut, since StoreSession and ClearSession
        /// are the only members of the store that change the token.
        /// </summary>
        public bool IsLoggedIn => _jwtSessionStore.Token != null;

        /// <summary>
        /// Returns true when the login reply was stored as the new session and false when the reply
        /// was null; onError is handed on to the underlying request.
        /// </summary>
        public async Task<bool> LogInAsync(IRequestApiCall<LoginRequest> call, Action<ApiError>? onError)
            => await InternalLogIn(call.Endpoint, call.Payload, onError);

        public string? GetClaim(ClaimId claimId)
        {
            // Short-circuits while no token is stored, so a logged-out session never reads
            // leftover claims.
            if (!IsLoggedIn)
                return null;

            // Locked so a read cannot see the dictionary half rebuilt by a concurrent login. A
            // missing claim type gives null, and a repeated claim type comes back as one
            // comma-joined value.
            lock (_claims)
                return _claims.TryGetValue(claimId, out var stringValue) ? stringValue : null;
        }

        /// <summary>
        /// Ends the session: the token, the saved credentials and the claims are dropped, so
        /// IsLoggedIn turns false and GetClaim returns null.
        /// </summary>
        public void LogOut()
        {
            // Takes the same lock as login, so a logout cannot interleave with a login that is
            // storing a new token and its claims.
            lock (_claims)
            {
                _jwtSessionStore.ClearSession();
                _claims.Clear();
            }
        }

        /// <summary>
        /// Adds nothing to the base headers; the token travels with each call through
        /// CheckTokenAsync instead.
        /// </summary>
        protected override void PopulateHeaders(HttpClient httpClient)
            => base.PopulateHeaders(httpClient);

        /// <summary>
        /// Runs before each non-anonymous request: it renews the token when within the trigger
        /// margin, then attaches whatever token the store holds. If renewal fails, the store is
        /// left unchanged, so the previous token is attached.
        /// </summary>
        private async Task CheckTokenAsync(IApiCall call, Action<ApiError>? onError)
        {
            if (call.IsAnonymous)
                return;

            // Renouveller le token, si besoin
            if (_jwtSessionStore.IsTokenExpired(MinutesTokenExpireTrigger))
                await RenewToken(onError);

            // Ajout du nouveau token à la requête courante.
            call.AddJwtToken(_jwtSessionStore.Token);
        }

        /// <summary>
        /// Replays the endpoint and request saved by the last successful login. Without a stored
        /// token it returns false before sending anything.
        /// </summary>
        private async Task<bool> RenewToken(Action<ApiError>? onError)
        {
            if (!IsLoggedIn)
                return false;

            var request = _jwtSessionStore.LoginRequest;

            Logger.LogInformation("JwtApiClient : Renouvellement automatique {Min} minutes avant expiration du JwtToken pour l'utilisateur {Login}.", 
                MinutesTokenExpireTrigger, request.Login);

            return await InternalLogIn(_jwtSessionStore.LoginEndpoint, request, onError);
        }

        /// <summary>
        /// Shared by LogInAsync and RenewToken. The call is marked anonymous because this class's
        /// RequestStringAsync runs CheckTokenAsync first; an authenticated login call would see the
        /// expiring token and start another renewal, recursing without end.
        /// </summary>
        private async Task<bool> InternalLogIn(string loginEndpoint, LoginRequest loginRequest, Action<ApiError>? onError)
        {
            var loginCall = new FullApiCall<LoginRequest, string>(HttpMethod.Post, loginEndpoint, 1, loginRequest);
            loginCall.SetAnonymous(); // Pas besoin de fournir un JWT pour le login !

            // Resolves to this class's FullApiCall string overload; the reply's Data is the raw
            // token string that is passed to StoreSession.
            var loginReply = await RequestStringAsync(loginCall, onError);

            // A null reply returns before the lock, leaving the previous session and claims
            // untouched.
            if (loginReply == null)
                return false;

            // The session is stored before the claims are rebuilt, because the loop below reads
            // the token from the store; the lock keeps concurrent logins from interleaving them.
            lock (_claims)
            {
                _jwtSessionStore.StoreSession(loginEndpoint, loginRequest, loginReply.Data);
                _claims.Clear();

                // The Token read here is the one StoreSession just parsed. A malformed string
                // throws inside StoreSession before Clear runs, so the old claims survive.
                foreach (var claim in _jwtSessionStore.Token.Claims)
                {
                    var claimId = new ClaimId(claim.Type);

                    // Repeated claim types are joined, so two role claims with the values admin
                    // and user become the single value admin,user.
                    if (_claims.ContainsKey(claimId))
                        _claims[claimId] += "," + claim.Value;
                    else
                        _claims[claimId] = claim.Value;
                }
            }

            return true;
        }

        /// <summary>Envoie une requête POST/PUT/DELETE/... vers l'API</summary>
        public override async Task<ApiEmptyResponse> RequestEmptyAsync(EmptyApiCall apiCall)
        {
            // Null is rejected before CheckTokenAsync, so no renewal request is sent for a call
            // that cannot proceed. Every override below follows the same three steps: null check,
            // token check, then the base request.
            ArgumentNullException.ThrowIfNull(apiCall);

            // The overloads without onError pass null both to the renewal and to the base request.
            await CheckTokenAsync(apiCall, null);

            return await base.RequestEmptyAsync(apiCall, null);
        }

        /// <summary>Envoie une requête POST/PUT/DELETE/... vers l'API</summary>
        public override async Task<ApiEmptyResponse> RequestEmptyAsync(EmptyApiCall apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, onError);

            return await base.RequestEmptyAsync(apiCall, onError);
        }

        public override async Task<ApiStringResponse> RequestStringAsync(ResponseApiCall<string> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, null);

            return await base.RequestStringAsync(apiCall, null);
        }

        public override async Task<ApiStringResponse> RequestStringAsync(ResponseApiCall<string> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, onError);

            return await base.RequestStringAsync(apiCall, onError);
        }

        public override async Task<ApiGuidResponse> RequestGuidAsync(ResponseApiCall<Guid> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, null);

            return await base.RequestGuidAsync(apiCall, null);
        }

        public override async Task<ApiGuidResponse> RequestGuidAsync(ResponseApiCall<Guid> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, onError);

            return await base.RequestGuidAsync(apiCall, onError);
        }

        public override async Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TResponse>(ResponseApiCall<TResponse> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, null);

            return await base.RequestSingleAsync(apiCall, null);
        }

        public override async Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TResponse>(ResponseApiCall<TResponse> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, onError);

            return await base.RequestSingleAsync(apiCall, onError);
        }

        public override async Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TResponse>(ResponseApiCall<TResponse> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, null);

            return await base.RequestManyAsync(apiCall, null);
        }

        public override async Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TResponse>(ResponseApiCall<TResponse> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, onError);

            return await base.RequestManyAsync(apiCall, onError);
        }

        /// <summary>Envoie une requête POST/PUT/DELETE/... vers l'API</summary>
        public override async Task<ApiEmptyResponse> RequestEmptyAsync<TRequest>(RequestApiCall<TRequest> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, null);

            return await base.RequestEmptyAsync(apiCall, null);
        }

        /// <summary>Envoie une requête POST/PUT/DELETE/... vers l'API</summary>
        public override async Task<ApiEmptyResponse> RequestEmptyAsync<TRequest>(RequestApiCall<TRequest> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, onError);

            return await base.RequestEmptyAsync(apiCall, onError);
        }

        /// <summary>
        /// This is the overload InternalLogIn uses; its anonymous login call skips the token check
        /// and goes straight to the base request.
        /// </summary>
        public override async Task<ApiStringResponse> RequestStringAsync<TRequest>(FullApiCall<TRequest, string> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, null);

            return await base.RequestStringAsync(apiCall, null);
        }

        public override async Task<ApiStringResponse> RequestStringAsync<TRequest>(FullApiCall<TRequest, string> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, onError);

            return await base.RequestStringAsync(apiCall, onError);
        }

        public override async Task<ApiGuidResponse> RequestGuidAsync<TRequest>(FullApiCall<TRequest, Guid> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, null);

            return await base.RequestGuidAsync(apiCall, null);
        }

        public override async Task<ApiGuidResponse> RequestGuidAsync<TRequest>(FullApiCall<TRequest, Guid> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, onError);

            return await base.RequestGuidAsync(apiCall, onError);
        }

        public override async Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, null);

            return await base.RequestSingleAsync(apiCall, null);
        }

        public override async Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, onError);

            return await base.RequestSingleAsync(apiCall, onError);
        }

        public override async Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, null);

            return await base.RequestManyAsync(apiCall, null);
        }

        public override async Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            await CheckTokenAsync(apiCall, onError);

            return await base.RequestManyAsync(apiCall, onError);
        }
    }
}
