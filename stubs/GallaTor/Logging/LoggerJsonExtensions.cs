// Stand-in for the maker's shared GallaTor libraries, which no registry serves (see README).
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace GallaTor.Logging;

/// <summary>
/// Turns a value into text for a log entry.
/// </summary>
public static class LoggerJsonExtensions
{
    /// <summary>
    /// The value as JSON text.
    /// </summary>
    public static string ConvertToJsonForLog<T>(this ILogger logger, T value)
        => JsonSerializer.Serialize(value, JsonSerializerOptions.Web);
}
