// Stand-in for the maker's shared GallaTor libraries, which no registry serves (see README).
namespace GallaTor.Security;

/// <summary>
/// Identifies a claim by its type; two ids of the same type are equal.
/// </summary>
public sealed record ClaimId(string Type);
