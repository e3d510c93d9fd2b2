/*
 * Holds the JSON options and helpers that both parts of this partial class use, plus the mappers
 * for company-level records: address, company, numbering policy, exercice and period. The helpers
 * map a null value to a null column and a null or blank column back to null. Tags use relaxed
 * escaping so their text is stored with fewer escapes. As in the HR mappers, enums are stored by
 * integer cast, and empty company lists are stored as null and read back as empty lists.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.ValueObjects;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Mapping;

/// <summary>Extension methods translating domain entities/VOs to their EF Core entity classes.</summary>
internal static partial class EntityMappers
{
    /// <summary>
    /// Default serializer options, used for both writing and reading typed values, so JSON written
    /// by ToJson is read back by FromJson with the same settings.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new();

    private static readonly JsonSerializerOptions TagsJsonOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    // Tags serialize to a JSON array.
    private static string? ToTagsJson(IEnumerable<string> tags)
        => JsonSerializer.Serialize(tags.ToList(), TagsJsonOptions);

    /// <summary>
    /// A null, empty or whitespace-only column yields null instead of an empty list, and non-blank
    /// text is parsed as a JSON string array.
    /// </summary>
    private static List<string>? FromTagsJson(string? json)
        => string.IsNullOrWhiteSpace(json)
            ? null
            : JsonSerializer.Deserialize<List<string>>(json, TagsJsonOptions);

    // Typed VOs serialize to JSON. Null/blank → null.
    private static string? ToJson<T>(T? value) where T : class
        => value is null ? null : JsonSerializer.Serialize(value, Json);

    /// <summary>
    /// Returns null for a null, empty or whitespace-only column. Non-blank text is deserialized
    /// with the shared Json options, and the text null also comes back as null.
    /// </summary>
    private static T? FromJson<T>(string? json) where T : class
        => string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<T>(json, Json);

    // Address
    internal static Address? ToDomain(this AddressEntity? e) =>
        e is null ? null : new Address(e.Id, e.Label, e.Line1, e.Line2, e.City, e.ZipCode, e.Country, (QuadaNex.Domain.Enums.AddressType)e.Type, e.MunicipalityId);

    public static AddressEntity ToEntity(this Address d) => new()
    {
        Id = d.Id,
        Label = d.Label,
        Line1 = d.Line1,
        Line2 = d.Line2,
        City = d.City,
        ZipCode = d.ZipCode,
        Country = d.Country,
        Type = (int)d.Type,
        MunicipalityId = d.MunicipalityId
    };


    // Company
    public static Company ToDomain(this CompanyEntity e) => Company.Restore(
        e.Id, e.Name, e.Code,
        e.LegalStatus is null ? null : (QuadaNex.Domain.Enums.LegalStatus)e.LegalStatus,
        e.IceNumber, e.RcNumber, e.IfNumber, e.TpNumber, e.CnssNumber,
        e.Capital,
        e.BankAccount is null ? null : FromJson<BankAccount>(e.BankAccount),
        e.Mobile, e.Phone, e.Fax, e.Email,
        e.LogoPath, e.IsActive,
        e.Address.ToDomain(),
        e.CreatedAt, e.UpdatedAt, e.CreatedBy, e.UpdatedBy,
        new CompanyPayrollInfo(
            (IReadOnlyList<CompanyBankAccount>?)FromJson<List<CompanyBankAccount>>(e.BankAccountsJson) ?? new List<CompanyBankAccount>(),
            e.Activity, e.RcCity, e.SignatoryName, e.SignatoryTitle,
            (IReadOnlyList<OtherIdentifier>?)FromJson<List<OtherIdentifier>>(e.OtherIdentifiersJson) ?? new List<OtherIdentifier>()));

    public static CompanyEntity ToEntity(this Company d) => new()
    {
        Id = d.Id,
        Name = d.Name,
        Code = d.Code,
        LegalStatus = (int?)d.LegalStatus,
        IceNumber = d.IceNumber,
        RcNumber = d.RcNumber,
        IfNumber = d.IfNumber,
        TpNumber = d.TpNumber,
        CnssNumber = d.CnssNumber,
        Capital = d.Capital,
        BankAccount = ToJson(d.BankAccount),
        Mobile = d.Mobile,
        Phone = d.Phone,
        Fax = d.Fax,
        Email = d.Email,
        LogoPath = d.LogoPath,
        IsActive = d.IsActive,
        Address = d.Address?.ToEntity(),
        CreatedAt = d.CreatedAt,
        UpdatedAt = d.UpdatedAt,
        CreatedBy = d.CreatedBy,
        UpdatedBy = d.UpdatedBy,
        BankAccountsJson = d.BankAccounts.Count == 0 ? null : ToJson(d.BankAccounts.ToList()),
        Activity = d.Activity,
        RcCity = d.RcCity,
        SignatoryName = d.SignatoryName,
        SignatoryTitle = d.SignatoryTitle,
        OtherIdentifiersJson = d.OtherIdentifiers.Count == 0 ? null : ToJson(d.OtherIdentifiers.ToList()),
    };

    // NumberingPolicy
    public static NumberingPolicy ToDomain(this NumberingPolicyEntity e) => new(
        e.Id, e.CompanyId, (QuadaNex.Domain.Enums.NumberingType)e.DocumentType, e.Prefix, e.NextSequence);

    /// <summary>
    /// NextSequence is copied as it is, and DocumentType is stored as an integer.
    /// </summary>
    public static NumberingPolicyEntity ToEntity(this NumberingPolicy d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        DocumentType = (int)d.DocumentType,
        Prefix = d.Prefix,
        NextSequence = d.NextSequence,
    };

    // Exercice
    public static Exercice ToDomain(this ExerciceEntity e) => new(
        e.Id, e.CompanyId, e.Label, e.StartDate, e.EndDate, (QuadaNex.Domain.Enums.ExerciceStatus)e.Status);

    /// <summary>
    /// A direct copy, with Status stored as an integer.
    /// </summary>
    public static ExerciceEntity ToEntity(this Exercice d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        Label = d.Label,
        StartDate = d.StartDate,
        EndDate = d.EndDate,
        Status = (int)d.Status,
    };

    // Period
    public static Period ToDomain(this PeriodEntity e) => Period.Restore(
        e.Id, e.CompanyId, e.ExerciceId, e.Year, e.Month, e.Sequence, (QuadaNex.Domain.Enums.PeriodStatus)e.Status);

    /// <summary>
    /// Year, Month and Sequence are copied unchanged, and Status is stored as an integer.
    /// </summary>
    public static PeriodEntity ToEntity(this Period d) => new()
    {
        Id = d.Id,
        CompanyId = d.CompanyId,
        ExerciceId = d.ExerciceId,
        Year = d.Year,
        Month = d.Month,
        Sequence = d.Sequence,
        Status = (int)d.Status,
    };
}
