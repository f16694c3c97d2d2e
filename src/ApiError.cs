using GallaTor.Domain.Primitives;
using GallaTor.Hosting;
using GallaTor.Net.Http.Exceptions;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;

namespace GallaTor.Net.Http;

/// <summary>
/// Encapsule les informations de l'erreur survenue lors d'un appel à
/// l'API avec son contexte de requête et éventuellement de réponse HTTP.
/// </summary>
public sealed class ApiError : RuntimeError
{
    private readonly ProblemDetails _problem;
    private readonly HttpRequestMessage _httpRequest;
    private readonly HttpResponseMessage? _httpResponse;

    /// <summary>
    /// Title and Detail of the problem feed the base error, so the problem details and the error
    /// message always agree.
    /// </summary>
    private ApiError(ProblemDetails problem, List<Error> errors, HttpRequestMessage httpRequest, HttpResponseMessage? httpResponse, string? detailledMessage) : base(problem.Title, problem.Detail, detailledMessage, errors)
    {
        _problem = problem;
        _httpRequest = httpRequest;
        _httpResponse = httpResponse;
    }

    /// <summary>
    /// Retourne les détails de la réponse d'une API lorsqu'il s'agit
    /// d'une spécification de type <see href="https://datatracker.ietf.org/doc/html/rfc7807">"problem details for HTTP APIs"</see> (RFC 7807).
    /// </summary>
    public ProblemDetails Problem => _problem;

    /// <summary>
    /// Retourne le message de la requête HTTP qui a provoqué l'erreur.
    /// </summary>
    public HttpRequestMessage HttpRequest => _httpRequest;

    /// <summary>
    /// Retourne le message de la réponse HTTP associée à l'erreur s'il y a eu une réponse, sinon null.
    /// </summary>
    public HttpResponseMessage? HttpResponse => _httpResponse;

    /// <summary>
    /// Indique si il y a une réponse HTTP associée à l'erreur.
    /// </summary>
    public bool HasResponse => _httpResponse is not null;

    /// <summary>
    /// Méthode statique pour créer une instance de classe <see cref="ApiError"/>
    /// à partir d'une instance de <see cref="ProblemDetailsException"/> et d'un message de requête HTTP.
    /// </summary>
    /// <param name="ex">Exception levée lors de l'appel à l'API.</param>
    /// <param name="httpRequest">Message HTTP de la requête qui a provoqué l'erreur.</param>
    /// <returns>Une nouvelle instance de la classe <see cref="ApiError"/>.</returns>
    public static ApiError FromProblemDetails(ProblemDetailsException ex, HttpRequestMessage httpRequest)
    {
        // Details and Response are required because the error keeps both the problem details and
        // the reply that carried them.
        ArgumentNullException.ThrowIfNull(ex, nameof(ex));
        ArgumentNullException.ThrowIfNull(ex.Details, nameof(ex.Details));
        ArgumentNullException.ThrowIfNull(ex.Response, nameof(ex.Response));
        ArgumentNullException.ThrowIfNull(httpRequest, nameof(httpRequest));

        // The exception's own error list and detailed message are passed through unchanged.
        return new ApiError(ex.Details, ex.Errors, httpRequest, ex.Response, ex.ToDetailledMessage());
    }

    /// <summary>
    /// Méthode statique pour créer une instance de classe <see cref="ApiError"/>
    /// à partir d'une exception non gérée et d'un message de requête HTTP.
    /// </summary>
    /// <param name="ex">Exception non gérée levée lors de l'appel à l'API.</param>
    /// <param name="httpRequest">Message HTTP de la requête qui a provoqué l'erreur.</param>
    /// <returns>Une nouvelle instance de la classe <see cref="ApiError"/>.</returns>
    public static ApiError FromUnhandledException(Exception ex, HttpRequestMessage httpRequest)
    {
        ArgumentNullException.ThrowIfNull(ex, nameof(ex));
        ArgumentNullException.ThrowIfNull(httpRequest, nameof(httpRequest));

        // No reply exists here, so the problem details are built locally from the request and the
        // exception.
        ProblemDetails problem = new()
        {
            Instance = $"{httpRequest.Method} {httpRequest.RequestUri!.AbsolutePath}",
            Title = "Une exception non gérée s'est produite au niveau de l'application lors de l'appel à l'API.",
            Detail = ex.Message,
            Status = 0
        };

        // The error list is empty, the response is null so HasResponse is false, and the full
        // exception text becomes the detailed message.
        return new ApiError(problem, [], httpRequest, null, ex.ToString());
    }
}
