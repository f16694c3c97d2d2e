using GallaTor.Domain.Primitives;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace GallaTor.Net.Http.Exceptions;

/// <summary>
/// Exception levée lorsque l'API répond par une erreur décrite selon la spécification
/// "problem details for HTTP APIs" (RFC 7807).
/// </summary>
public class ProblemDetailsException : Exception
{
    /// <summary>
    /// Constructeur principal de la classe <see cref="ProblemDetailsException"/>.
    /// </summary>
    /// <param name="details">Détails du problème retourné par l'API.</param>
    /// <param name="response">Message HTTP de réponse retourné par l'API.</param>
    public ProblemDetailsException(ProblemDetails details, HttpResponseMessage response) : base(details.Title)
    {
        Details = details;
        Response = response;

        // Un problème de validation donne, par champ, la liste de ses messages : une erreur par message.
        Errors = details is HttpValidationProblemDetails validation
            ? validation.Errors.SelectMany(field => field.Value.Select(message => new Error(field.Key, message))).ToList()
            : [];
    }

    /// <summary>
    /// Détails du problème retourné par l'API.
    /// </summary>
    public ProblemDetails Details { get; }

    /// <summary>
    /// Message HTTP de réponse retourné par l'API.
    /// </summary>
    public HttpResponseMessage Response { get; }

    /// <summary>
    /// Erreurs de validation du problème.
    /// </summary>
    public List<Error> Errors { get; }

    /// <summary>
    /// Retourne le statut, le titre, le détail, l'instance et chaque erreur, une ligne chacun.
    /// </summary>
    public string ToDetailledMessage()
    {
        StringBuilder message = new();
        message.AppendLine($"Statut : {Details.Status}");
        message.AppendLine($"Titre : {Details.Title}");
        message.AppendLine($"Détail : {Details.Detail}");
        message.AppendLine($"Instance : {Details.Instance}");

        foreach (Error error in Errors)
        {
            message.AppendLine($"Erreur : {error.Code} : {error.Message}");
        }

        return message.ToString();
    }
}
