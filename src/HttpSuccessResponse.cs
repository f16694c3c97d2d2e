using System.Net;
using System.Net.Http.Headers;

namespace GallaTor.Net.Http;

/// <summary>
/// Décrit une réponse de succès.
/// </summary>
public sealed class HttpSuccessResponse
{
    /// <summary>
    /// Construit un objet <see cref="HttpSuccessResponse"/> correspondant à la réponse spécifiée.
    /// </summary>
    /// <param name="response">La réponse sur la base de laquelle l’objet <see cref="HttpSuccessResponse"/> est construit.</param>
    public HttpSuccessResponse(HttpResponseMessage response)
    {
        ArgumentNullException.ThrowIfNull(response);

        // Content is the same HttpContent object as the response's, so disposing the
        // HttpResponseMessage also makes this content unreadable.
        Content = response.Content;
        StatusCode = response.StatusCode;
        Headers = response.Headers;
        Location = response.Headers.Location;
        // Only the media type is kept, without the charset parameter, so "text/plain;
        // charset=utf-8" is stored as "text/plain" and still passes the exact match in
        // ApiResponse.
        ContentMediaType = response.Content.Headers.ContentType?.MediaType;
    }

    /// <summary>
    /// Retourne le statut http de la réponse.
    /// </summary>
    public HttpStatusCode StatusCode { get; init; }
    /// <summary>
    /// Retourne la liste des entêtes http de la réponse.
    /// </summary>
    public HttpResponseHeaders Headers { get; init; }
    /// <summary>
    /// Retourne le contenu de la réponse.
    /// </summary>
    public HttpContent Content { get; init; }
    /// <summary>
    /// Retourne le média type du contenu de la réponse.
    /// </summary>
    public string? ContentMediaType { get; init; }
    /// <summary>
    /// Retourne l’emplacement du contenu de la réponse.
    /// </summary>
    public Uri? Location { get; init; }
}
