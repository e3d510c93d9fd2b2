/*
 * Exercises the employee lifecycle through AppHost: saving with tags, reading back, searching by
 * text and by tag, termination, deletion, work stoppages and bulk import. It also checks two
 * refusals, a mismatched etag and an overlapping absence. ToCommand turns a read employee back
 * into a save command that carries its Etag. A test can then change a few fields with a
 * with-expression and resave.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Tests.Infrastructure;

public class EmployeeTests
{
    [Fact]
    public async Task Employees_are_saved_tagged_searched_terminated_deleted_stopped_and_imported()
    {
        var host = await AppHost.StartAsync();
        var karim = await host.HireAsync("E1", 6000m);
        // Tags are not among the fields ToCommand copies, so they are added with the
        // with-expression.
        var tagged = await host.Run<EmployeeDto>(ToCommand(karim) with { Tags = ["VIP"] });
        var nadia = await host.HireAsync("E2", 4000m, lastName: "Bennani");
        var gone = await host.HireAsync("E3", 3000m, lastName: "Tazi");

        // Contrat, salaire et situation de famille sont relus avec le salarié.
        var read = await host.Run<EmployeeDto>(new GetEmployeeQuery(karim.Id));
        Assert.Equal(6000m, Assert.Single(read.Salaries).BaseSalary);
        Assert.Single(read.Contracts);
        Assert.Single(read.Families);
        Assert.Equal(["VIP"], await host.Run<IReadOnlyList<string>>(new GetEmployeeTagsQuery()));

        // The search text matches only part of a last name and differs in case from it.
        var byName = await host.Run<PagedResult<EmployeeSummaryDto>>(new GetEmployeesPageQuery("benn"));
        Assert.Equal([nadia.Id], byName.Items.Select(e => e.Id));
        var byTag = await host.Run<PagedResult<EmployeeSummaryDto>>(new GetEmployeesPageQuery(Tag: "VIP"));
        Assert.Equal([tagged.Id], byTag.Items.Select(e => e.Id));

        var left = await host.Run<EmployeeDto>(new TerminateEmployeeCommand(nadia.Id, new DateTime(2025, 6, 30), "Démission"));
        Assert.Equal(EmployeeSituation.Outgoing, left.Situation);
        Assert.True(await host.Run<bool>(new DeleteEmployeeCommand(gone.Id)));
        // Both the terminated and the deleted employee are left out of the active-only page.
        var active = await host.Run<PagedResult<EmployeeSummaryDto>>(new GetEmployeesPageQuery(ActiveOnly: true));
        Assert.Equal([karim.Id], active.Items.Select(e => e.Id));
        // The plain list still holds the terminated employee but not the deleted one: 3 hired − 1
        // deleted = 2.
        Assert.Equal(2, (await host.Run<IReadOnlyList<EmployeeSummaryDto>>(new GetEmployeesQuery())).Count);

        // Un arrêt maladie en cours met le salarié en maladie ; après l'arrêt, il reprend.
        await host.Run<AbsenceDto>(new SaveAbsenceCommand(null, karim.Id, AbsenceType.Sickness,
            DateTime.Today.AddDays(-1), DateTime.Today.AddDays(2), HalfDay.None, null));
        Assert.Equal(EmployeeSituation.Sickness, (await host.Run<EmployeeDto>(new GetEmployeeQuery(karim.Id))).Situation);
        // Three days ahead the absence has ended, and one stoppage is reported as refreshed.
        Assert.Equal(1, await host.Run<int>(new RefreshWorkStoppagesCommand(DateTime.Today.AddDays(3))));
        Assert.Equal(EmployeeSituation.Working, (await host.Run<EmployeeDto>(new GetEmployeeQuery(karim.Id))).Situation);

        // The first row is complete; the second has no salary and leaves most other fields empty.
        var import = await host.Run<ImportEmployeesResultDto>(new ImportEmployeesCommand([
            new EmployeeImportRow(2, "E10", "Idrissi", "Salma", Sex.Female, new DateTime(1995, 2, 3), MaritalStatus.Single, 0, 0,
                "Comptable", "Finance", new DateTime(2025, 1, 1), ContractType.Permanent, 7000m, "AB123456", null, null, null,
                null, null, null, null, null, null, PaymentMethod.Cash, null, null),
            new EmployeeImportRow(3, "E11", "Sans", "Salaire", null, null, null, null, null,
                null, null, new DateTime(2025, 1, 1), ContractType.Permanent, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null)]));
        // One row is created and the other is reported as a failure, without aborting the whole
        // import.
        Assert.Equal(1, import.Created);
        Assert.Single(import.Failures);
        var salma = (await host.Run<PagedResult<EmployeeSummaryDto>>(new GetEmployeesPageQuery("idrissi"))).Items.Single();
        // The imported salary shows up as the current salary in search results.
        Assert.Equal(7000m, salma.CurrentSalary);
    }

    [Fact]
    public async Task A_stale_etag_or_an_overlapping_absence_is_refused()
    {
        var host = await AppHost.StartAsync();
        var karim = await host.HireAsync("E1", 6000m);
        // The etag here is built locally rather than read from the saved employee, and the save
        // must fail with a DomainException.
        await Assert.ThrowsAsync<DomainException>(() => host.Run<EmployeeDto>(ToCommand(karim) with { Etag = Convert.ToBase64String(new byte[8]) }));

        await host.Run<AbsenceDto>(new SaveAbsenceCommand(null, karim.Id, AbsenceType.PaidLeave,
            new DateTime(2025, 3, 10), new DateTime(2025, 3, 14), HalfDay.None, null));
        // This absence starts on the last day of the first one, and that single shared day is
        // enough to refuse it.
        await Assert.ThrowsAsync<DomainException>(() => host.Run<AbsenceDto>(new SaveAbsenceCommand(null, karim.Id, AbsenceType.Sickness,
            new DateTime(2025, 3, 14), new DateTime(2025, 3, 17), HalfDay.None, null)));
    }

    /// <summary>
    /// Copies the positional fields including Etag, so resaving a freshly read employee passes the
    /// version check; Tags and Cimr are not copied.
    /// </summary>
    internal static SaveEmployeeCommand ToCommand(EmployeeDto e) => new(
        e.Id, e.Number, e.FirstName, e.LastName, e.BirthDate, e.Sex, e.Nationality, e.NationalId, e.CnssNumber, e.PprNumber,
        e.TaxId, e.ResidencePermit, e.Address, e.Phone, e.Email, e.Department, e.JobTitle, e.BankAccount, e.HireDate, e.Situation,
        e.Contracts, e.Salaries, e.Families, e.Etag);
}
