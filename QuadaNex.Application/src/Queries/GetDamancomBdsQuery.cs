namespace QuadaNex.Application.Queries;

// La déclaration Damancom BDS (PER-19), à partir des lignes préétablies.
public sealed record GetDamancomBdsQuery(IReadOnlyList<string> PreestablishedLines);
