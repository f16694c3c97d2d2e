// Stand-in for the maker's shared GallaTor libraries, which no registry serves (see README).
namespace GallaTor.Domain.Authentication.DTOs;

/// <summary>
/// The credentials sent to the API to log in.
/// </summary>
public sealed record LoginRequest(string Login, string Password);
