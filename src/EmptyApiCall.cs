namespace GallaTor.Net.Http;

/// <summary>
/// Appel à l'API sans corps de données envoyé ni attendu en retour.
/// </summary>
public class EmptyApiCall : BaseApiCall
{
    /// <summary>
    /// Constructeur principal de la classe <see cref="EmptyApiCall"/>.
    /// </summary>
    /// <param name="method">Méthode HTTP de l'appel.</param>
    /// <param name="endpoint">Point de terminaison relatif à l'adresse de base.</param>
    /// <param name="version">Version de l'API visée, si elle est donnée.</param>
    public EmptyApiCall(HttpMethod method, string endpoint, int? version = null) : base(method, endpoint, version)
    {
    }
}
