/// <summary>
/// A note kept in memory; its id is set by the server, so a body of {title, text} leaves it empty.
/// </summary>
public sealed record Note(Guid Id, string Title, string Text);
