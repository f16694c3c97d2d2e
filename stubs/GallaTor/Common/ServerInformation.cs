// Stand-in for the maker's shared GallaTor libraries, which no registry serves (see README).
namespace GallaTor.Common;

/// <summary>
/// Address, port and scheme of the server that a client is configured for.
/// </summary>
public sealed record ServerInformation(string Address, int Port, bool IsHttps);
