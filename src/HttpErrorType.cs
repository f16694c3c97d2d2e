namespace GallaTor.Net.Http;

/// <summary>
/// Type d’erreur pouvant être encapsulé dans <see cref="ApiResponse"/>.
/// </summary>
public enum HttpErrorType
{
    /// <summary>
    /// Type inconnu.
    /// </summary>
    Unknown,
    /// <summary>
    /// Exception non prévue.
    /// </summary>
    UnhandledException,
    /// <summary>
    /// Le SI cible est en erreur.
    /// </summary>
    Problem,
    /// <summary>
    /// La request est mal formée.
    /// </summary>
    InvalidOperationException,
    /// <summary>
    /// Erreur lors de l’appel http.
    /// </summary>
    HttpRequestException,
    /// <summary>
    /// Timeout atteint.
    /// </summary>
    TaskCanceledException,
}
