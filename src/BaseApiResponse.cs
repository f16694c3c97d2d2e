using GallaTor.Net.Http.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json;

namespace GallaTor.Net.Http;

/// <summary>
/// Base des réponses provenant de l'API : juge le statut et le type de média de la réponse.
/// </summary>
public abstract class BaseApiResponse : IApiResponse
{
    /// <summary>
    /// Constructeur de base de la classe <see cref="BaseApiResponse"/>.
    /// </summary>
    /// <param name="httpResponse">Message HTTP de réponse retourné par l'API.</param>
    /// <exception cref="ProblemDetailsException">Le statut de la réponse n'est pas un succès.</exception>
    /// <exception cref="ResponseMismatchException">Le type de média n'est pas celui attendu.</exception>
    protected BaseApiResponse(HttpResponseMessage httpResponse)
    {
        ArgumentNullException.ThrowIfNull(httpResponse, nameof(httpResponse));

        string? mediaType = httpResponse.Content.Headers.ContentType?.MediaType;

        if (!httpResponse.IsSuccessStatusCode)
        {
            throw new ProblemDetailsException(ReadProblemDetails(httpResponse, mediaType), httpResponse);
        }

        CheckContentMediaType(mediaType ?? string.Empty);
    }

    /// <inheritdoc/>
    public object Data { get; protected set; } = null!;

    /// <summary>
    /// Vérifie que le type de média de la réponse est celui attendu.
    /// </summary>
    /// <param name="contentMediaType">Type de média de la réponse, vide s'il n'y en a pas.</param>
    /// <exception cref="ResponseMismatchException"></exception>
    protected abstract void CheckContentMediaType(string contentMediaType);

    /// <summary>
    /// Lit les détails du problème d'une réponse en erreur ; un corps qui n'est pas JSON devient
    /// le détail d'un problème portant le statut et la raison de la réponse.
    /// </summary>
    private static ProblemDetails ReadProblemDetails(HttpResponseMessage httpResponse, string? mediaType)
    {
        string body = httpResponse.Content.ReadAsStringAsync().Result;

        if (mediaType is "application/problem+json" or "application/json")
        {
            return JsonSerializer.Deserialize<HttpValidationProblemDetails>(body, JsonSerializerOptions.Web)!;
        }

        return new ProblemDetails
        {
            Status = (int)httpResponse.StatusCode,
            Title = httpResponse.ReasonPhrase,
            Detail = body,
        };
    }
}
