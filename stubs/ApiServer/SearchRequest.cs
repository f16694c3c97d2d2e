/// <summary>
/// The body of a search: {text}.
/// </summary>
public sealed record SearchRequest(string Text);
