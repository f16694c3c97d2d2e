using GallaTor.Domain.Primitives;
using GallaTor.Extensions;
using GallaTor.Net.Http.Exceptions;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;

namespace GallaTor.Net.Http;

/// <summary>
/// Encapsule les différents états pouvant découler d’un appel à l’API, qu’il soit un succès ou une erreur.
/// </summary>
public sealed class ApiResponse
{
    /// <summary>
    /// The two private constructors are the only way to set SuccessResponse or ErrorResponse, so
    /// exactly one of them is non-null and IsSuccess tells which, as the MemberNotNullWhen
    /// attributes promise.
    /// </summary>
    private ApiResponse(HttpRequestMessage request, HttpSuccessResponse successResponse)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(successResponse);

        // Only the URI, method and content are kept from the request, so logging after the call
        // never needs the request object itself.
        RequestUri = request.RequestUri;
        RequestMethod = request.Method;
        RequestContent = request.Content;

        SuccessResponse = successResponse;
        IsSuccess = true;
    }

    private ApiResponse(HttpRequestMessage request, HttpErrorResponse errorResponse)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(errorResponse);

        RequestUri = request.RequestUri;
        RequestMethod = request.Method;
        RequestContent = request.Content;

        ErrorResponse = errorResponse;
        IsSuccess = false;
    }

    /// <summary>
    /// Spécifie si la requête a abouti à une réponse de succès.
    /// </summary>
    [MemberNotNullWhen(true, nameof(SuccessResponse)), MemberNotNullWhen(false, nameof(ErrorResponse))]
    public bool IsSuccess { get; init; }

    /// <summary>
    /// Spécifie si la requête a abouti à une réponse d’erreur.
    /// </summary>
    [MemberNotNullWhen(false, nameof(SuccessResponse)), MemberNotNullWhen(true, nameof(ErrorResponse))]
    public bool IsError => !IsSuccess;

    /// <summary>
    /// Retourne la réponse de succès.
    /// </summary>
    public HttpSuccessResponse? SuccessResponse { get; init; }

    /// <summary>
    /// Retourne la réponse d’erreur.
    /// </summary>
    public HttpErrorResponse? ErrorResponse { get; init; }

    /// <summary>
    /// Retourne l’URI de la requête.
    /// </summary>
    public Uri RequestUri { get; init; }
    /// <summary>
    /// Retourne la méthode de la requête.
    /// </summary>
    public HttpMethod RequestMethod { get; init; }
    /// <summary>
    /// Retourne le contenu de la requête.
    /// </summary>
    public HttpContent? RequestContent { get; init; }

    #region Builders
    /// <summary>
    /// Précise qu’une réponse de succès a été produite suite à la requête transmise.
    /// </summary>
    /// <param name="request">La requête transmise.</param>
    /// <param name="response">La réponse produite.</param>
    public static ApiResponse FromSuccessResponse(HttpRequestMessage request, HttpResponseMessage response)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(response);

        // A failing status code must go through an error builder instead; letting it through would
        // make IsSuccess true for a failed call.
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(CB_Net_Http.ApiResponse_FromSuccessResponse_InvalidOperationException.ToFormatInvariant(response.StatusCode));
        }
        var successResponse = new HttpSuccessResponse(response);
        return new ApiResponse(request, successResponse);
    }

    /// <summary>
    /// Précise qu’une erreur de type « ProblemDetailsException » a été produite suite à la requête transmise.
    /// </summary>
    /// <param name="request">La requête transmise.</param>
    /// <param name="pbEx">L’exception survenue et valant erreur.</param>
    public static ApiResponse FromProblemDetailsException(HttpRequestMessage request, ProblemDetailsException pbEx)
    {
        // The request is not checked here because the private constructor rejects a null request
        // anyway.
        ArgumentNullException.ThrowIfNull(pbEx);

        // Problem is the only error type that carries a status code, and HttpErrorResponse throws
        // if it is missing, so the code is taken from the exception's response.
        var errorResponse = new HttpErrorResponse(pbEx.Message, pbEx.Errors, HttpErrorType.Problem, pbEx.Response.StatusCode);
        return new ApiResponse(request, errorResponse);
    }

    /// <summary>
    /// Précise qu’une erreur de type « InvalidOperationException » a été produite suite à la requête transmise.
    /// </summary>
    /// <param name="request">La requête transmise.</param>
    /// <param name="invalidOpEx">L’exception survenue et valant erreur.</param>
    public static ApiResponse FromInvalidOperationException(HttpRequestMessage request, InvalidOperationException invalidOpEx)
    {
        ArgumentNullException.ThrowIfNull(invalidOpEx);

        // These error types have no detail list and no status code, so an empty list and null are
        // passed, which HttpErrorResponse accepts for any type but Problem.
        var errorResponse = new HttpErrorResponse(invalidOpEx.Message, [], HttpErrorType.InvalidOperationException, null);
        return new ApiResponse(request, errorResponse);
    }

    /// <summary>
    /// Précise qu’une erreur de type « HttpRequestException » a été produite suite à la requête transmise.
    /// </summary>
    /// <param name="request">La requête transmise.</param>
    /// <param name="httpRequestEx">L’exception survenue et valant erreur.</param>
    public static ApiResponse FromHttpRequestException(HttpRequestMessage request, HttpRequestException httpRequestEx)
    {
        ArgumentNullException.ThrowIfNull(httpRequestEx);

        var errorResponse = new HttpErrorResponse(httpRequestEx.Message, [], HttpErrorType.HttpRequestException, null);
        return new ApiResponse(request, errorResponse);
    }

    /// <summary>
    /// Précise qu’une erreur de type « TaskCanceledException » a été produite suite à la requête transmise.
    /// </summary>
    /// <param name="request">La requête transmise.</param>
    /// <param name="taskCanceledEx">L’exception survenue et valant erreur.</param>
    public static ApiResponse FromTaskCanceledException(HttpRequestMessage request, TaskCanceledException taskCanceledEx)
    {
        ArgumentNullException.ThrowIfNull(taskCanceledEx);

        var errorResponse = new HttpErrorResponse(taskCanceledEx.Message, [], HttpErrorType.TaskCanceledException, null);
        return new ApiResponse(request, errorResponse);
    }

    /// <summary>
    /// Précise qu’une erreur de type « Exception » a été produite suite à la requête transmise.
    /// </summary>
    /// <param name="request">La requête transmise.</param>
    /// <param name="ex">L’exception survenue et valant erreur.</param>
    public static ApiResponse FromUnhandledException(HttpRequestMessage request, Exception ex)
    {
        ArgumentNullException.ThrowIfNull(ex);

        var errorResponse = new HttpErrorResponse(ex.Message, [], HttpErrorType.UnhandledException, null);
        return new ApiResponse(request, errorResponse);
    }
    #endregion

    /// <summary>
    /// Tente d’accéder au contenu de la réponse en tant que string.
    /// </summary>
    /// <returns>La chaîne de caractères contenu dans la réponse.</returns>
    /// <exception cref="InvalidOperationException">L’accès est impossible pour l’une des raisons suivantes :
    /// • <see cref="SuccessResponse"/> est null
    /// • Le <see cref="HttpResponseMessage.RequestMessage"/> est null.</exception>
    /// <exception cref="ResponseMismatchException">Le contenu de la réponse n’est pas de type « text/plain ».</exception>
    public string GetContentAsString()
    {
        var content = CheckAndGetContent("text/plain");
        // Result blocks the calling thread until the whole body has been read.
        return content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Tente d’accéder au contenu de la réponse en tant que Guid.
    /// </summary>
    /// <returns>Le <see cref="Guid"/> contenu dans la réponse.</returns>
    /// <exception cref="InvalidOperationException">L’accès est impossible pour l’une des raisons suivantes :
    /// • <see cref="SuccessResponse"/> est null
    /// • Le <see cref="HttpResponseMessage.RequestMessage"/> est null.</exception>
    /// <exception cref="ResponseMismatchException">Le contenu de la réponse n’est pas de type « text/plain ».</exception>
    /// <exception cref="Exception">La chaîne retournée par l’appel n’est pas un Guid.</exception>
    public Guid GetContentAsGuid()
    {
        var content = CheckAndGetContent("text/plain");
        var guidString = content.ReadAsStringAsync().Result;

        // Guid.Parse throws if the body is not a Guid, including on an empty body.
        return Guid.Parse(guidString);
    }

    /// <summary>
    /// Tente d’accéder au contenu de la réponse en tant que <see cref="T"/>.
    /// </summary>
    /// <returns>Le <see cref="T"/> contenu dans la réponse.</returns>
    /// <exception cref="InvalidOperationException">L’accès est impossible pour l’une des raisons suivantes :
    /// • <see cref="SuccessResponse"/> est null
    /// • Le <see cref="HttpResponseMessage.RequestMessage"/> est null.</exception>
    /// <exception cref="ResponseMismatchException">Le contenu de la réponse n’est pas de type « application/json ».</exception>
    public async Task<T> GetContentAsJsonAsync<T>() where T: class
    {
        // The media type has to match exactly, so a header such as "application/problem+json" is
        // rejected with ResponseMismatchException.
        var content = CheckAndGetContent("application/json");
        var jsonResponse = await content.ReadFromJsonAsync<T>();

        // A body of the JSON literal null deserializes to null; it is turned into an exception so
        // callers always receive a non-null T.
        if (jsonResponse == null)
        {
            var fullName = typeof(T).FullName ?? "UnknownType";
            throw new InvalidOperationException(CB_Net_Http.ApiResponse_Get_JsonDeserializationFailed.ToFormatInvariant(fullName));
        }

        return jsonResponse;
    }

    /// <summary>
    /// Tente d’accéder au contenu de la réponse en tant que <see cref="T"/>.
    /// </summary>
    /// <returns>Le <see cref="T"/> contenu dans la réponse.</returns>
    /// <exception cref="InvalidOperationException">L’accès est impossible pour l’une des raisons suivantes :
    /// • <see cref="SuccessResponse"/> est null
    /// • Le <see cref="HttpResponseMessage.RequestMessage"/> est null.</exception>
    /// <exception cref="ResponseMismatchException">Le contenu de la réponse n’est pas de type « application/json ».</exception>
    /// <exception cref="Exception">Une Exception concernant la désérialisation de la réponse est levée.</exception>
    public async IAsyncEnumerable<T> GetContentAsJsonEnumerableAsync<T>() where T : class
    {
        var content = CheckAndGetContent("application/json");
        // Items are deserialized while the body streams in, so an error in one item is only raised
        // when the enumeration reaches it.
        var asyncEnumerable = content.ReadFromJsonAsAsyncEnumerable<T>();

        await foreach (var item in asyncEnumerable.ConfigureAwait(false))
        {
            // A null element in the JSON array stops the enumeration with an exception; the items
            // yielded before it have already been handed out.
            if (item == null)
            {
                var fullName = typeof(T).FullName ?? "UnknownType";
                throw new InvalidOperationException(CB_Net_Http.ApiResponse_Get_JsonDeserializationFailed.ToFormatInvariant(fullName));
            }
            yield return item;
        }
    }

    /// <summary>
    /// Shared guard for every content reader: the response must be a success and its media type
    /// must equal requiredMediaType.
    /// </summary>
    private HttpContent CheckAndGetContent(string requiredMediaType)
    {
        if (SuccessResponse == null)
        {
            throw new InvalidOperationException(CB_Net_Http.ApiResponse_Get_NotSuccessResponse);
        }

        // A missing Content-Type becomes an empty string, so it always fails the comparison and is
        // reported as a mismatch instead of a null.
        var mediaType = SuccessResponse.ContentMediaType ?? string.Empty;
        if (mediaType != requiredMediaType)
        {
            throw new ResponseMismatchException(requiredMediaType, mediaType);
        }

        return SuccessResponse.Content;
    }

    /// <summary>
    /// Journalise, via le logger fourni, les détails de l’erreur encapsulée dans cet objet, le cas échéant.
    /// </summary>
    /// <param name="logger">Le logger à utiliser pour la journalisation.</param>
    public void LogError(ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(logger);

        // Logging a success is a no-op, so callers may call this without checking IsSuccess first.
        if (IsSuccess)
        {
            return;
        }

        // Message template placeholders stay named so structured logging providers keep each value
        // as a separate field.
        logger.LogError("L'appel '{RequestMethod} {RequestUri}' a produit une erreur de type '{LibelleErrorType}' avec le message : {ErrorMessage}",
                            RequestMethod, RequestUri, ErrorResponse.LibelleErrorType, ErrorResponse.ErrorMessage);
    }
}
