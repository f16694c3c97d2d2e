namespace GallaTor.Net.Http;

/// <summary>
/// Appel à l'API sans corps de données envoyé, avec un retour de type <typeparamref name="TResponse"/>.
/// </summary>
/// <typeparam name="TResponse">Type de l'objet de retour.</typeparam>
public class ResponseApiCall<TResponse> : BaseApiCall
{
    /// <summary>
    /// Constructeur principal de la classe <see cref="ResponseApiCall{TResponse}"/>.
    /// </summary>
    /// <param name="method">Méthode HTTP de l'appel.</param>
    /// <param name="endpoint">Point de terminaison relatif à l'adresse de base.</param>
    /// <param name="version">Version de l'API visée, si elle est donnée.</param>
    public ResponseApiCall(HttpMethod method, string endpoint, int? version = null) : base(method, endpoint, version)
    {
    }
}
