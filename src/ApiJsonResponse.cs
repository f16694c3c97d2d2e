using GallaTor.Net.Http.Exceptions;
using System.Net.Http;
using System.Net.Http.Json;

namespace GallaTor.Net.Http;

/// <summary>
/// Encapsule la réponse provenant de l'API avec un corps de données de type JSON.
/// </summary>
/// <typeparam name="TResponse">
/// Le type du corps de données de la réponse retourné par l'API avec contrainte de type classe.
/// </typeparam>
public class ApiJsonResponse<TResponse> : BaseApiResponse, IApiResponse<TResponse> where TResponse : class
{
    /// <summary>
    /// Contructeur principal de la classe <see cref="ApiJsonResponse{TResponse}"/>.
    /// </summary>
    /// <param name="httpResponse">Message HTTP de réponse retourné par l'API.</param>
    public ApiJsonResponse(HttpResponseMessage httpResponse) : base(httpResponse)
    {
        ArgumentNullException.ThrowIfNull(httpResponse, nameof(httpResponse));

        // Deserialization runs in the constructor, so an invalid JSON body fails construction
        // itself.
        Data = DeserializeHttpContent(httpResponse.Content);
    }

    /// <inheritdoc cref="IApiResponse{TResponse}.Data"/>
    public new TResponse Data
    {
        // The cast assumes the stored value is a TResponse; a null body of "null" yields null
        // despite the non-nullable type.
        get => (TResponse)base.Data;
        protected set => base.Data = value;
    }

    /// <inheritdoc/>
    protected override void CheckContentMediaType(string contentMediaType)
    {
        if (string.IsNullOrEmpty(contentMediaType))
        {
            throw new ResponseMismatchException("application/json", string.Empty);
        }

        // Only the exact string "application/json" passes; variants such as
        // "application/problem+json" are rejected.
        if (contentMediaType is not "application/json")
        {
            throw new ResponseMismatchException("application/json", contentMediaType);
        }
    }

    /// <summary>
    /// Méthode de désérialisation d'un contenu de message HTTP en un corps de données avec contrainte de type classe.
    /// </summary>
    /// <param name="content">Message HTTP de la réponse à traiter.</param>
    /// <returns>Une nouvelle instance d'un objet avec contrainte de type classe.</returns>
    protected TResponse DeserializeHttpContent(HttpContent content)
    {
        ArgumentNullException.ThrowIfNull(content, nameof(content));

        // Blocking on Result wraps deserialization failures in an AggregateException rather than a
        // JsonException.
        return content.ReadFromJsonAsync<TResponse>().Result;
    }
}
