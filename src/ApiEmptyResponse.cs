using GallaTor.Net.Http.Exceptions;
using System.Net.Http;

namespace GallaTor.Net.Http;

/// <summary>
/// Encapsule la réponse provenant de l'API sans corps de données attendu.
/// </summary>
public class ApiEmptyResponse : BaseApiResponse
{
    /// <summary>
    /// Contructeur principal de la classe <see cref="ApiEmptyResponse"/>.
    /// </summary>
    /// <param name="httpResponse">Message HTTP de réponse retourné par l'API.</param>
    public ApiEmptyResponse(HttpResponseMessage httpResponse) : base(httpResponse)
    {
    }

    /// <inheritdoc/>
    protected override void CheckContentMediaType(string contentMediaType)
    {
        // Any non-empty media type is a mismatch, since this response expects no body; a null or
        // empty media type is accepted.
        if (!string.IsNullOrEmpty(contentMediaType))
        {
            // The expected media type is reported as an empty string because no content is
            // expected.
            throw new ResponseMismatchException(string.Empty, contentMediaType);
        }
    }
}
