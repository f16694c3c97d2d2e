using GallaTor.Domain.Primitives;
using System.Net;

namespace GallaTor.Net.Http;

/// <summary>
/// Encapsule les détails d’une erreur produite lors d’un appel à une API.
/// </summary>
public sealed class HttpErrorResponse
{
    public HttpErrorResponse(string errorMessage, List<Error> errors, HttpErrorType errorType, HttpStatusCode? errorStatusCode)
    {
        ErrorMessage = errorMessage;
        Errors = errors;
        ErrorType = errorType;
        // The status code is required for Problem and dropped for every other type, so
        // ErrorStatusCode is non-null exactly when ErrorType is Problem.
        if (errorType == HttpErrorType.Problem)
        {
            if (errorStatusCode.HasValue)
            {
                ErrorStatusCode = errorStatusCode.Value;
            }
            else
            {
                // A Problem error without a status code is rejected at construction instead of
                // producing a label without a code.
                throw new InvalidOperationException(CB_Net_Http.HttpErrorResponse_Ctor_InvalidOperation);
            }
        }
        else
        {
            ErrorStatusCode = null;
        }
    }

    /// <summary>
    /// Retourne le message d’erreur correspondant.
    /// </summary>
    public string ErrorMessage { get; init; }
    /// <summary>
    /// Retourne la liste des erreurs.
    /// </summary>
    public List<Error> Errors { get; init; }
    /// <summary>
    /// Retourne le type d’erreur.
    /// </summary>
    public HttpErrorType ErrorType { get; init; }
    /// <summary>
    /// Retourne le code de status http transmis lors de l’appel.
    /// </summary>
    public HttpStatusCode? ErrorStatusCode { get; init; }

    /// <summary>
    /// Retourne un libellé du type d’erreur.
    /// </summary>
    public string LibelleErrorType
    {
        get
        {
            // For Problem the label includes the status code, for example "Problem [StatusCode :
            // NotFound]"; a value outside the enum gives a null name and falls through to the
            // fixed fallback.
            var name = ErrorType == HttpErrorType.Problem ? $"Problem [StatusCode : {ErrorStatusCode}]" : Enum.GetName(ErrorType);
            if (name == null)
            {
                return "UnkonwnErrorType";
            }
            return name;
        }
    }
}
