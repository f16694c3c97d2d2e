// Stand-in for the maker's shared GallaTor libraries, which no registry serves (see README).
using GallaTor.Domain.Primitives;

namespace GallaTor.Hosting;

/// <summary>
/// Base of the errors reported to a caller: a title, a detail, a detailed message and the errors.
/// </summary>
public abstract class RuntimeError
{
    protected RuntimeError(string? title, string? detail, string? detailledMessage, List<Error> errors)
    {
        Title = title;
        Detail = detail;
        DetailledMessage = detailledMessage;
        Errors = errors;
    }

    public string? Title { get; }

    public string? Detail { get; }

    public string? DetailledMessage { get; }

    public IReadOnlyList<Error> Errors { get; }
}
