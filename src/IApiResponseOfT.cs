namespace GallaTor.Net.Http;

/// <summary>
/// Réponse provenant de l'API avec un corps de données typé.
/// </summary>
/// <typeparam name="TResponse">Type du corps de données de la réponse.</typeparam>
public interface IApiResponse<TResponse>
{
    /// <summary>
    /// Corps de données de la réponse.
    /// </summary>
    TResponse Data { get; }
}
