namespace GallaTor.Net.Http;

/// <summary>
/// Réponse provenant de l'API.
/// </summary>
public interface IApiResponse
{
    /// <summary>
    /// Corps de données de la réponse.
    /// </summary>
    object Data { get; }
}
