namespace GallaTor.Net.Http.Exceptions;

/// <summary>
/// Exception levée lorsque le type de média de la réponse n'est pas celui attendu.
/// </summary>
public class ResponseMismatchException : Exception
{
    /// <summary>
    /// Constructeur principal de la classe <see cref="ResponseMismatchException"/>.
    /// </summary>
    /// <param name="expectedMediaType">Type de média attendu, vide si aucun contenu n'est attendu.</param>
    /// <param name="actualMediaType">Type de média reçu, vide si la réponse n'en a pas.</param>
    public ResponseMismatchException(string expectedMediaType, string actualMediaType)
        : base($"Type de média de la réponse inattendu : '{expectedMediaType}' attendu, '{actualMediaType}' reçu.")
    {
    }
}
