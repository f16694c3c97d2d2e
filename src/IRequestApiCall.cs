namespace GallaTor.Net.Http;

/// <summary>
/// Définition d'un appel à l'API avec un corps de données envoyé au format JSON.
/// </summary>
/// <typeparam name="TRequest">Type de l'objet attendu par l'API à l'envoi.</typeparam>
public interface IRequestApiCall<TRequest> : IApiCall
{
    /// <summary>
    /// Objet envoyé à l'API.
    /// </summary>
    TRequest Payload { get; }
}
