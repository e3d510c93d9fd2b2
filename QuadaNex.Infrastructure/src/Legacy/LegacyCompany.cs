/*
 * Immutable record holding a company's identity, address, contact and registration values; only
 * legal status and municipality are nullable.
 */
namespace QuadaNex.Infrastructure.Legacy;

public sealed record LegacyCompany(
    Guid Id, string Name, int? LegalStatusId, string AddressLine1, string AddressLine2,
    Guid? MunicipalityId, string Zip, string Phone, string Mobile, string Fax, string Email,
    string Cnss, string TradeRegister, string Ice, string TaxIdentifier, string Patent);
