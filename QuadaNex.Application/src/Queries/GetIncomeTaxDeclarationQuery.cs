using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Reads the <b>déclaration et versement des retenues à la source</b> (IR sur traitements et
/// salaires) of a fiscal exercice.
/// </summary>
public sealed record GetIncomeTaxDeclarationQuery(Guid ExerciceId) : IQuery<IncomeTaxDeclarationDto>;
