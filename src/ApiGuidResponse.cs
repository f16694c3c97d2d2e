using GallaTor.Net.Http.Exceptions;
using System.Net.Http;

namespace GallaTor.Net.Http;

/// <summary>
/// Encapsule la réponse provenant de l'API avec un corps de données
/// de type identifiant unique (<see cref="Guid"/>) au format texte.
/// </summary>
public class ApiGuidResponse : BaseApiResponse
{
    /// <summary>
    /// Contructeur principal de la classe <see cref="ApiGuidResponse"/>.
    /// </summary>
    /// <param name="httpResponse">Message HTTP de réponse retourné par l'API.</param>
    public ApiGuidResponse(HttpResponseMessage httpResponse) : base(httpResponse)
    {
        ArgumentNullException.ThrowIfNull(httpResponse, nameof(httpResponse));

        // The body is read synchronously by blocking on the task, so this constructor can block
        // the calling thread.
        // Guid.Parse throws FormatException on an empty or malformed body; no fallback value is
        // set.
        Data = Guid.Parse(httpResponse.Content.ReadAsStringAsync().Result);
    }

    /// <inheritdoc cref="IApiResponse.Data" />
    public new Guid Data
    {
        // The cast unboxes the stored value and assumes the constructor always set a Guid.
        get => (Guid)base.Data;
        protected set => base.Data = value;
    }

    /// <inheritdoc/>
    protected override void CheckContentMediaType(string contentMediaType)
    {
        if (string.IsNullOrEmpty(contentMediaType))
        {
            throw new ResponseMismatchException("text/plain", string.Empty);
        }

        // The comparison is exact and case-sensitive, so a differently cased media type is
        // rejected.
        if (contentMediaType is not "text/plain")
        {
            throw new ResponseMismatchException("text/plain", contentMediaType);
        }
    }
}
