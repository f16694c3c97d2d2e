/// <summary>
/// A note as the API sends it back.
/// </summary>
public sealed record Note(Guid Id, string Title, string Text);
