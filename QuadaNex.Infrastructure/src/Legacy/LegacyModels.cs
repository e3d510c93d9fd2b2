/*
 * Declares two immutable positional records that hold employee details and a start/end date pair
 * as plain data with value-based equality.
 */
using System;

namespace QuadaNex.Infrastructure.Legacy;

/// <summary>
/// Only Number, the two names and the two counts are non-nullable, and callers may omit ProfileName
/// and IsTimetable.
/// </summary>
public sealed record LegacyEmployee(
    string Number, string FirstName, string LastName,
    string? AddressLine1, string? AddressLine2, Guid? MunicipalityId,
    string? Zip, string? Phone, string? Email, string? Function, string? Department,
    DateTime? BirthDate, DateTime? EntryDate, DateTime? ReleaseDate, int? ContractTypeId,
    string? Cin, string? Cnss, string? ResidencePermit, string? Ppr, string? TaxIdentifier,
    int? SexId, int? FamilySituationId, int ChildrenNumber, int DeductionsNumber,
    int? PaymentTypeId, double? BaseSalary, string? Bank, string? Account, string? PaymentMethod,
    int? SituationId, string? ProfileName = null, bool IsTimetable = false
);

/// <summary>
/// Holds a start and an end date.
/// </summary>
public sealed record LegacyExercice(DateTime StartDate, DateTime EndDate);
