namespace GallaTor.Net.Http;

/// <summary>
/// Appel à l'API avec un corps de données envoyé et un retour de type <typeparamref name="TResponse"/>.
/// </summary>
/// <typeparam name="TRequest">Type de l'objet attendu par l'API à l'envoi.</typeparam>
/// <typeparam name="TResponse">Type de l'objet de retour.</typeparam>
public class FullApiCall<TRequest, TResponse> : BaseApiCall, IRequestApiCall<TRequest>
{
    /// <summary>
    /// Constructeur principal de la classe <see cref="FullApiCall{TRequest, TResponse}"/>.
    /// </summary>
    /// <param name="method">Méthode HTTP de l'appel.</param>
    /// <param name="endpoint">Point de terminaison relatif à l'adresse de base.</param>
    /// <param name="version">Version de l'API visée, si elle est donnée.</param>
    /// <param name="payload">Objet envoyé à l'API.</param>
    public FullApiCall(HttpMethod method, string endpoint, int? version, TRequest payload) : base(method, endpoint, version)
    {
        Payload = payload;
    }

    /// <inheritdoc/>
    public TRequest Payload { get; }
}
