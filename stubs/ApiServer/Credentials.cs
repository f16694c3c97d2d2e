/// <summary>
/// The body of a login: {login, password}.
/// </summary>
public sealed record Credentials(string Login, string Password);
