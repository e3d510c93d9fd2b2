using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>
/// Regle de paie derivee du type de contrat de l'employe : cotisations applicables, mode d'imposition,
/// taux forfaitaire et eligibilite a l'anciennete.
/// </summary>
public sealed record ContractRule(
    ContractType Type,
    bool CnssApplicable,
    bool EmployerCnssApplicable,
    bool AmoApplicable,
    bool EmployerAmoApplicable,
    IncomeTaxMode IncomeTax,
    decimal FlatRate,
    bool SeniorityEligible);
