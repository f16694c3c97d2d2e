/*
 * Sends typed HTTP calls through a shared base client and exposes them under the IApiRequests
 * contract. Each request method takes a call object, rejects a null one, and hands it to the
 * base's matching Internal method, chosen by the response shape: empty, string, Guid, single JSON
 * object or JSON collection. Every shape has overloads for calls without a request body and for
 * calls carrying a TRequest body, each with and without an onError callback. CheckHealth builds
 * its own anonymous call on top of RequestStringAsync and folds every outcome into a string that
 * is empty only when healthy.
 */
namespace GallaTor.Net.Http
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// The public methods are virtual, so a subclass can change how one response shape is handled;
    /// an override that does not call down to these keeps the null check only if it repeats it.
    /// </summary>
    public class ApiClient : BaseApiClient, IApiRequests
    {
        /// <summary>
        /// Holds no state of its own; the service provider goes straight to the base constructor.
        /// </summary>
        public ApiClient(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        /// <inheritdoc cref="IApiRequests.CheckHealth()" />
        public async Task<string> CheckHealth()
        {
            // The catch turns any failure raised while building or sending the call into its
            // message, so this method does not throw and a caller only has to test whether the
            // result is empty.
            try
            {
                // A GET to the relative path healthz with no request body, expecting a string
                // reply.
                ResponseApiCall<string> call = new(HttpMethod.Get, "healthz");
                // Set before the call reaches RequestStringAsync, so the call goes out already
                // marked anonymous.
                call.SetAnonymous();

                // Goes through the virtual one-argument RequestStringAsync rather than the
                // Internal method, so a subclass override of that overload also applies to the
                // health check.
                ApiStringResponse result = await RequestStringAsync(call);

                // An empty string means the service answered exactly "Healthy"; any other body is
                // passed back to the caller as the reason it is not healthy, and an empty or null
                // one is replaced by a message so that it is not read as healthy.
                if (result.Data != "Healthy")
                {
                    // For example, a body of "Degraded" is returned as is, while an empty body
                    // returns the fixed message, keeping the empty string for the healthy case
                    // alone.
                    return string.IsNullOrEmpty(result.Data) ? "Réponse vide du service." : result.Data;
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Leaves the HttpClient's headers as they are; no extra headers are added for this client.
        /// </summary>
        protected override void PopulateHeaders(HttpClient httpClient)
        {
        }

        /// <inheritdoc cref="IApiRequests.RequestEmptyAsync(EmptyApiCall)" />
        public virtual async Task<ApiEmptyResponse> RequestEmptyAsync(EmptyApiCall apiCall)
        {
            // Inside an async method this ArgumentNullException is stored in the returned Task
            // rather than thrown at the call site, so it surfaces when the caller awaits; the same
            // holds for every wrapper below.
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestEmptyAsync(apiCall);
        }

        /// <inheritdoc cref="IApiRequests.RequestEmptyAsync(EmptyApiCall, Action{ApiError})" />
        public virtual async Task<ApiEmptyResponse> RequestEmptyAsync(EmptyApiCall apiCall, Action<ApiError>? onError)
        {
            // onError may be null and is passed on unchanged; how it is invoked, and what happens
            // when it is null, is decided by the Internal method.
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestEmptyAsync(apiCall, onError);
        }

        /// <inheritdoc cref="IApiRequests.RequestStringAsync(ResponseApiCall{string})" />
        public virtual async Task<ApiStringResponse> RequestStringAsync(ResponseApiCall<string> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestStringAsync(apiCall);
        }

        /// <inheritdoc cref="IApiRequests.RequestStringAsync(ResponseApiCall{string}, Action{ApiError})" />
        public virtual async Task<ApiStringResponse> RequestStringAsync(ResponseApiCall<string> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestStringAsync(apiCall, onError);
        }

        /// <inheritdoc cref="IApiRequests.RequestGuidAsync(ResponseApiCall{Guid})" />
        public virtual async Task<ApiGuidResponse> RequestGuidAsync(ResponseApiCall<Guid> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestGuidAsync(apiCall);
        }

        /// <inheritdoc cref="IApiRequests.RequestGuidAsync(ResponseApiCall{Guid}, Action{ApiError})" />
        public virtual async Task<ApiGuidResponse> RequestGuidAsync(ResponseApiCall<Guid> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestGuidAsync(apiCall, onError);
        }

        /// <inheritdoc cref="IApiRequests.RequestSingleAsync{TResponse}(ResponseApiCall{TResponse})" />
        public virtual async Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TResponse>(ResponseApiCall<TResponse> apiCall)
            where TResponse : class
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            // The call's type argument is the type the JSON body is decoded into, and the class
            // constraint carries through to the Internal method.
            return await this.InternalRequestJsonAsync<TResponse>(apiCall);
        }

        /// <inheritdoc cref="IApiRequests.RequestSingleAsync{TResponse}(ResponseApiCall{TResponse}, Action{ApiError})" />
        public virtual async Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TResponse>(ResponseApiCall<TResponse> apiCall, Action<ApiError>? onError)
            where TResponse : class
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestJsonAsync<TResponse>(apiCall, onError);
        }

        /// <inheritdoc cref="IApiRequests.RequestManyAsync{TResponse}(ResponseApiCall{TResponse})" />
        public virtual async Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TResponse>(ResponseApiCall<TResponse> apiCall)
            where TResponse : class
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            // The call names the element type while the body is decoded as a collection of it; for
            // example RequestManyAsync<Order> yields an
            // ApiJsonResponse<IReadOnlyCollection<Order>>.
            return await this.InternalRequestJsonAsync<IReadOnlyCollection<TResponse>>(apiCall);
        }

        /// <inheritdoc cref="IApiRequests.RequestManyAsync{TResponse}(ResponseApiCall{TResponse}, Action{ApiError})" />
        public virtual async Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TResponse>(ResponseApiCall<TResponse> apiCall, Action<ApiError>? onError)
            where TResponse : class
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestJsonAsync<IReadOnlyCollection<TResponse>>(apiCall, onError);
        }

        /// <inheritdoc cref="IApiRequests.RequestEmptyAsync{TRequest}(RequestApiCall{TRequest})" />
        public virtual async Task<ApiEmptyResponse> RequestEmptyAsync<TRequest>(RequestApiCall<TRequest> apiCall)
        {
            // From here the overloads take calls that carry a TRequest body; they mirror the
            // bodyless ones above, differing only in the call type handed on.
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestEmptyAsync(apiCall);
        }

        /// <inheritdoc cref="IApiRequests.RequestEmptyAsync{TRequest}(RequestApiCall{TRequest}, Action{ApiError})" />
        public virtual async Task<ApiEmptyResponse> RequestEmptyAsync<TRequest>(RequestApiCall<TRequest> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestEmptyAsync(apiCall, onError);
        }

        /// <inheritdoc cref="IApiRequests.RequestStringAsync{TRequest}(FullApiCall{TRequest, string})" />
        public virtual async Task<ApiStringResponse> RequestStringAsync<TRequest>(FullApiCall<TRequest, string> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            // The string response path is the same as for bodyless calls; only the call type
            // differs, so the request body travels with it.
            return await this.InternalRequestStringAsync(apiCall);
        }

        /// <inheritdoc cref="IApiRequests.RequestStringAsync{TRequest}(FullApiCall{TRequest, string}, Action{ApiError})" />
        public virtual async Task<ApiStringResponse> RequestStringAsync<TRequest>(FullApiCall<TRequest, string> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestStringAsync(apiCall, onError);
        }

        /// <inheritdoc cref="IApiRequests.RequestGuidAsync{TRequest}(FullApiCall{TRequest, Guid})" />
        public virtual async Task<ApiGuidResponse> RequestGuidAsync<TRequest>(FullApiCall<TRequest, Guid> apiCall)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestGuidAsync(apiCall);
        }

        /// <inheritdoc cref="IApiRequests.RequestGuidAsync{TRequest}(FullApiCall{TRequest, Guid}, Action{ApiError})" />
        public virtual async Task<ApiGuidResponse> RequestGuidAsync<TRequest>(FullApiCall<TRequest, Guid> apiCall, Action<ApiError>? onError)
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestGuidAsync(apiCall, onError);
        }

        /// <inheritdoc cref="IApiRequests.RequestSingleAsync{TRequest, TResponse}(FullApiCall{TRequest, TResponse})" />
        public virtual async Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall)
            where TResponse : class
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            // Both type arguments are given explicitly, since the Internal method needs the body
            // type as well as the response type.
            return await this.InternalRequestJsonAsync<TRequest, TResponse>(apiCall);
        }

        /// <inheritdoc cref="IApiRequests.RequestSingleAsync{TRequest, TResponse}(FullApiCall{TRequest, TResponse}, Action{ApiError})" />
        public virtual async Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall, Action<ApiError>? onError)
            where TResponse : class
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            return await this.InternalRequestJsonAsync<TRequest, TResponse>(apiCall, onError);
        }

        /// <inheritdoc cref="IApiRequests.RequestManyAsync{TRequest, TResponse}(FullApiCall{TRequest, TResponse})" />
        public virtual async Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall)
            where TResponse : class
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            // As with the bodyless collection overload, TResponse is the element type and the
            // response is read as a read-only collection of it.
            return await this.InternalRequestJsonAsync<TRequest, IReadOnlyCollection<TResponse>>(apiCall);
        }

        /// <inheritdoc cref="IApiRequests.RequestManyAsync{TRequest, TResponse}(FullApiCall{TRequest, TResponse}, Action{ApiError})" />
        public virtual async Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall, Action<ApiError>? onError)
            where TResponse : class
        {
            ArgumentNullException.ThrowIfNull(apiCall);

            // Same as the overload above, with onError handed on unchanged.
            return await this.InternalRequestJsonAsync<TRequest, IReadOnlyCollection<TResponse>>(apiCall, onError);
        }
    }
}
