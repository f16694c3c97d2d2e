/*
 * Declares the request operations a client offers, grouped by what the reply is decoded into:
 * nothing, a Guid, a string, one JSON object or a read-only collection of them. Each exists for
 * calls with and without a request payload, and again with and without an onError callback.
 * JwtApiClient overrides every one but CheckHealth with a version that checks the token first.
 */
namespace GallaTor.Net.Http
{
    public interface IApiRequests
    {
        /// <summary>
        /// Takes no call argument, unlike every other member, and returns a plain string rather
        /// than an Api response wrapper.
        /// </summary>
        Task<string> CheckHealth();
        Task<ApiEmptyResponse> RequestEmptyAsync(EmptyApiCall apiCall);
        Task<ApiEmptyResponse> RequestEmptyAsync(EmptyApiCall apiCall, Action<ApiError>? onError);
        Task<ApiEmptyResponse> RequestEmptyAsync<TRequest>(RequestApiCall<TRequest> apiCall);
        Task<ApiEmptyResponse> RequestEmptyAsync<TRequest>(RequestApiCall<TRequest> apiCall, Action<ApiError>? onError);
        Task<ApiGuidResponse> RequestGuidAsync(ResponseApiCall<Guid> apiCall);
        Task<ApiGuidResponse> RequestGuidAsync(ResponseApiCall<Guid> apiCall, Action<ApiError>? onError);
        Task<ApiGuidResponse> RequestGuidAsync<TRequest>(FullApiCall<TRequest, Guid> apiCall);
        Task<ApiGuidResponse> RequestGuidAsync<TRequest>(FullApiCall<TRequest, Guid> apiCall, Action<ApiError>? onError);
        /// <summary>
        /// JSON members constrain TResponse to a reference type. RequestManyAsync takes the same
        /// call type as RequestSingleAsync, and its reply is read as a collection of TResponse.
        /// </summary>
        Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall) where TResponse : class;
        Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall, Action<ApiError>? onError) where TResponse : class;
        Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TResponse>(ResponseApiCall<TResponse> apiCall) where TResponse : class;
        Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TResponse>(ResponseApiCall<TResponse> apiCall, Action<ApiError>? onError) where TResponse : class;
        Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall) where TResponse : class;
        Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TRequest, TResponse>(FullApiCall<TRequest, TResponse> apiCall, Action<ApiError>? onError) where TResponse : class;
        Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TResponse>(ResponseApiCall<TResponse> apiCall) where TResponse : class;
        Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TResponse>(ResponseApiCall<TResponse> apiCall, Action<ApiError>? onError) where TResponse : class;
        Task<ApiStringResponse> RequestStringAsync(ResponseApiCall<string> apiCall);
        Task<ApiStringResponse> RequestStringAsync(ResponseApiCall<string> apiCall, Action<ApiError>? onError);
        Task<ApiStringResponse> RequestStringAsync<TRequest>(FullApiCall<TRequest, string> apiCall);
        Task<ApiStringResponse> RequestStringAsync<TRequest>(FullApiCall<TRequest, string> apiCall, Action<ApiError>? onError);
    }
}
