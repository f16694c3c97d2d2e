// Stand-in for the maker's shared GallaTor libraries, which no registry serves (see README).
namespace GallaTor.Domain.Primitives;

/// <summary>
/// One error: a code, such as the name of the field at fault, and its message.
/// </summary>
public sealed record Error(string Code, string Message);
