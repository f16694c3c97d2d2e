namespace GallaTor.Net.Http;

/// <summary>
/// Définition d'un appel à l'API : méthode, point de terminaison et entêtes HTTP.
/// </summary>
public interface IApiCall
{
    /// <summary>
    /// Méthode HTTP de l'appel.
    /// </summary>
    HttpMethod Method { get; }

    /// <summary>
    /// Point de terminaison, relatif à l'adresse de base du client HTTP.
    /// </summary>
    string Endpoint { get; }

    /// <summary>
    /// Entêtes HTTP propres à l'appel.
    /// </summary>
    IDictionary<string, string> HttpHeaders { get; }

    /// <summary>
    /// Indique si l'appel part sans jeton d'authentification.
    /// </summary>
    bool IsAnonymous { get; }
}
