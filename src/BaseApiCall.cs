using System.Globalization;

namespace GallaTor.Net.Http;

/// <summary>
/// Base commune des définitions d'appel à l'API.
/// </summary>
public abstract class BaseApiCall : IApiCall
{
    /// <summary>
    /// Constructeur de base.
    /// </summary>
    /// <param name="method">Méthode HTTP de l'appel.</param>
    /// <param name="endpoint">Point de terminaison relatif à l'adresse de base.</param>
    /// <param name="version">Version de l'API visée, envoyée dans l'entête <c>api-version</c> si elle est donnée.</param>
    protected BaseApiCall(HttpMethod method, string endpoint, int? version)
    {
        Method = method;
        Endpoint = endpoint;

        if (version.HasValue)
        {
            HttpHeaders["api-version"] = version.Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <inheritdoc/>
    public HttpMethod Method { get; }

    /// <inheritdoc/>
    public string Endpoint { get; }

    /// <inheritdoc/>
    public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <inheritdoc/>
    public bool IsAnonymous { get; private set; }

    /// <summary>
    /// Marque l'appel comme anonyme : il part sans jeton d'authentification.
    /// </summary>
    public void SetAnonymous() => IsAnonymous = true;
}
