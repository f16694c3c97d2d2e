namespace GallaTor.Net.Http;

/// <summary>
/// Contrôle du point de terminaison d'un appel à l'API.
/// </summary>
public static class EndpointHelper
{
    private static readonly Uri ProbeBaseAddress = new("http://base.invalid/");

    /// <summary>
    /// Lève une exception si le point de terminaison est vide ou n'est pas une URI relative qui
    /// reste sur l'adresse de base (une URI absolue l'enverrait ailleurs, jeton compris).
    /// </summary>
    /// <param name="apiCall">Définition de l'appel.</param>
    /// <exception cref="ArgumentException"></exception>
    public static void ThrowIfInvalid(IApiCall apiCall)
    {
        if (string.IsNullOrWhiteSpace(apiCall.Endpoint))
        {
            throw new ArgumentException("Le point de terminaison de l'appel est vide.", nameof(apiCall));
        }

        // Sous Linux, « /x » passe aussi pour une URI absolue (un fichier) : seul le résultat de la
        // résolution dit si l'appel reste sur l'adresse de base, ce qui écarte aussi « //hôte/x ».
        if (!Uri.TryCreate(apiCall.Endpoint, UriKind.Relative, out _)
            || !Uri.TryCreate(ProbeBaseAddress, apiCall.Endpoint, out Uri? resolved)
            || resolved.Authority != ProbeBaseAddress.Authority)
        {
            throw new ArgumentException($"Le point de terminaison '{apiCall.Endpoint}' n'est pas une URI relative.", nameof(apiCall));
        }
    }
}
