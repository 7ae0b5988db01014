namespace MibeNix.Contracts.Companies;

/// <param name="Name">Der Grund in einem Wort.</param>
/// <param name="Text">Der Text der Verwarnung.</param>
public sealed record Verwarnungsvorlage(string Name, string Text);
