using GallaTor.Net.Http.Exceptions;
using System.Net.Http;

namespace GallaTor.Net.Http;

/// <summary>
/// Encapsule la réponse provenant de l'API avec un corps de données de type chaîne de caractères.
/// </summary>
public class ApiStringResponse : BaseApiResponse
{
    /// <summary>
    /// Contructeur principal de la classe <see cref="ApiStringResponse"/>.
    /// </summary>
    /// <param name="httpResponse">Message HTTP de réponse retourné par l'API.</param>
    public ApiStringResponse(HttpResponseMessage httpResponse) : base(httpResponse)
    {
        ArgumentNullException.ThrowIfNull(httpResponse, nameof(httpResponse));

        // The whole body is read synchronously as text; an empty body gives an empty string, not
        // null.
        Data = httpResponse.Content.ReadAsStringAsync().Result;
    }

    /// <inheritdoc cref="IApiResponse.Data" />
    public new string Data
    {
        get => (string)base.Data;
        protected set => base.Data = value;
    }

    /// <inheritdoc/>
    protected override void CheckContentMediaType(string contentMediaType)
    {
        if (string.IsNullOrEmpty(contentMediaType))
        {
            throw new ResponseMismatchException("text/plain", string.Empty);
        }

        // The comparison is exact, so only "text/plain" is accepted, with any other spelling or
        // type rejected.
        if (contentMediaType is not "text/plain")
        {
            throw new ResponseMismatchException("text/plain", contentMediaType);
        }
    }
}
