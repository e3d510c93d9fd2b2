using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Declarations;

/// <summary>Société + code commune.</summary>
public sealed record DeclarationCompany(Company Company, string MunicipalityCode);
