/// <summary>
/// A user of the stand-in API, read from its settings.
/// </summary>
public sealed record User(string Login, string Password, string[] Roles);
