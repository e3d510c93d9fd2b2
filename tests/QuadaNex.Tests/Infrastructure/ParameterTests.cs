/*
 * Checks the payroll parameters that other tests take as given: work profiles, earnings, funds,
 * dated legal parameter sets, public holidays, reference items and the commune catalogue. Each
 * test saves through a command and reads the result back through the matching query. The
 * legal-parameters test closes the open-ended set before adding the next one. The catalogue test
 * imports twice to show that entries already present are skipped.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Domain.Enums;
using QuadaNex.Infrastructure.Communes;

namespace QuadaNex.Tests.Infrastructure;

public class ParameterTests
{
    [Fact]
    public async Task Profiles_earnings_and_funds_are_saved_and_listed()
    {
        var host = await AppHost.StartAsync();
        var profile = await host.Run<ProfileDto>(new SaveProfileCommand(null, "44 heures", false, 26m, 8m,
            [DayStatus.FullDay, DayStatus.FullDay, DayStatus.FullDay, DayStatus.FullDay, DayStatus.FullDay, DayStatus.HalfDay, DayStatus.Off],
            true, false, RegularizationMode.Annual, NetRounding.None));
        var profiles = await host.Run<IReadOnlyList<ProfileDto>>(new GetProfilesQuery());
        // The existing default profile plus the one just saved.
        Assert.Equal(2, profiles.Count);
        // Index 5 is the sixth day of the working week given above, the half day.
        Assert.Equal(DayStatus.HalfDay, profiles.Single(p => p.Id == profile.Id).WorkingWeek[5]);

        await host.Run<EarningDto>(new SaveEarningCommand(null, "PRIME_TEST", "Prime test", EarningKind.Bonus, null, 250m, false,
            TaxRegime.Taxable, 0m, TaxRegime.Taxable, 0m, false, "61350000", "NAT_ELEM_EXO_25", true));
        // The list may hold other earnings, so the test only looks for the new code.
        Assert.Contains(await host.Run<IReadOnlyList<EarningDto>>(new GetEarningsQuery()), e => e.Code == "PRIME_TEST");

        await host.Run<FundDto>(new SaveFundCommand(null, "MUT", "Mutuelle", 2.5m, 0m, 2.5m, 0m, true, 0m, true, false,
            null, null, null, true));
        var fund = Assert.Single(await host.Run<IReadOnlyList<FundDto>>(new GetFundsQuery()), f => f.Code == "MUT");
        Assert.Equal(2.5m, fund.EmployeeRate);
    }

    [Fact]
    public async Task A_new_legal_parameters_set_is_saved_after_the_current_one_and_validated()
    {
        var host = await AppHost.StartAsync();
        var sets = await host.Run<IReadOnlyList<LegalParametersDto>>(new GetLegalParametersQuery());
        // The current set is the only one with no end date.
        var last = sets.Single(s => s.ValidTo is null);
        // The current set is resaved unchanged except for an end date, so the new set can start
        // right after it.
        await host.Run<LegalParametersDto>(new SaveLegalParametersCommand(last.Id, last.Code, last.Label, last.ValidFrom,
            new DateTime(2029, 12, 31), last.Source, last.Content));
        var next = await host.Run<LegalParametersDto>(new SaveLegalParametersCommand(null, "MA-2030", "Maroc 2030",
            new DateTime(2030, 1, 1), null, null, last.Content with { HomeLoanDeductionRate = 12m }));
        // A new set stays a draft until it is validated.
        Assert.Equal(ParameterStatus.Draft, next.Status);

        await host.Run<LegalParametersDto>(new ValidateLegalParametersCommand(next.Id));
        var read = (await host.Run<IReadOnlyList<LegalParametersDto>>(new GetLegalParametersQuery())).Single(s => s.Code == "MA-2030");
        Assert.Equal((ParameterStatus.Validated, 12m), (read.Status, read.Content.HomeLoanDeductionRate));
        // The copied income-tax scale comes back unchanged.
        Assert.Equal(last.Content.IncomeTaxScale, read.Content.IncomeTaxScale);
    }

    [Fact]
    public async Task Holidays_reference_items_and_the_communes_of_the_catalogue_are_kept()
    {
        var host = await AppHost.StartAsync();
        await host.OpenYearAsync(2025);
        // L'exercice apporte les fêtes légales ; la fête du Trône tombe le 30 juillet.
        var holidays = await host.Run<IReadOnlyList<PublicHolidayDto>>(new GetPublicHolidaysQuery(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31)));
        Assert.Contains(holidays, h => h.StartDate == new DateTime(2025, 7, 30));
        var local = await host.Run<PublicHolidayDto>(new SavePublicHolidayCommand(null, "Moussem", new DateTime(2025, 9, 15), new DateTime(2025, 9, 16)));
        Assert.True(await host.Run<bool>(new DeletePublicHolidayCommand(holidays[0].Id)));
        var after = await host.Run<IReadOnlyList<PublicHolidayDto>>(new GetPublicHolidaysQuery(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31)));
        // One holiday was deleted and one added, so the count is unchanged.
        Assert.Equal(holidays.Count, after.Count);
        Assert.Contains(after, h => h.Id == local.Id);

        await host.Run<ReferenceItemDto>(new SaveReferenceItemCommand(null, ReferenceKind.Department, null, "Finance", null));
        Assert.Equal(["Finance"], (await host.Run<IReadOnlyList<ReferenceItemDto>>(new GetReferenceItemsQuery(ReferenceKind.Department))).Select(d => d.Label));

        // Le catalogue livré : Casablanca (trois arrondissements), Rabat et Marrakech.
        var imported = await host.Run<ImportMunicipalitiesResultDto>(new ImportMunicipalitiesCommand(CommuneCatalog.All));
        // Three cities and five municipalities are added, and nothing is skipped.
        Assert.Equal((3, 5, 0), (imported.CitiesAdded, imported.MunicipalitiesAdded, imported.Skipped));
        // A second import of the same catalogue skips all five municipalities.
        Assert.Equal(5, (await host.Run<ImportMunicipalitiesResultDto>(new ImportMunicipalitiesCommand(CommuneCatalog.All))).Skipped);
        var cities = await host.Run<IReadOnlyList<ReferenceItemDto>>(new GetReferenceItemsQuery(ReferenceKind.City));
        var casablanca = cities.Single(c => c.Label == "CASABLANCA");
        var communes = await host.Run<IReadOnlyList<ReferenceItemDto>>(new GetReferenceItemsQuery(ReferenceKind.Municipality));
        // Municipalities are tied to their city through ParentId.
        Assert.Equal(3, communes.Count(m => m.ParentId == casablanca.Id));
    }
}
