/*
 * Covers the audit log and the backup, restore and deletion of a company. The backup test builds a
 * company with one employee, one exercice and one payslip, then renames it so the backup no longer
 * matches it. It checks that restoring creates a separate company whose data can be read once that
 * company is selected. Deleting the copy leaves a safety file on disk, which the test removes.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Tests.Infrastructure;

public class MaintenanceTests
{
    [Fact]
    public async Task Commands_are_recorded_in_the_audit_log()
    {
        var host = await AppHost.StartAsync();
        var employee = await host.HireAsync("E7", 5000m);
        // The local date bounds the log query on both ends, so the hire just made falls inside it.
        var today = DateOnly.FromDateTime(DateTime.Now);
        var log = await host.Run<IReadOnlyList<AuditEntryDto>>(new GetAuditLogQuery(today, today, "SaveEmployee"));
        // Only one employee was saved, so the SaveEmployee filter leaves a single entry.
        var entry = Assert.Single(log);
        Assert.Equal(("admin", employee.Id, "E7"), (entry.UserName, entry.EntityId, entry.Reference));
    }

    [Fact]
    public async Task A_company_is_backed_up_previewed_restored_as_a_new_company_and_deleted()
    {
        var host = await AppHost.StartAsync("Atlas");
        var (_, periods) = await host.OpenYearAsync(2025);
        await host.HireAsync("E1", 6000m);
        await host.Run<CreatePayslipsResultDto>(new CreatePayslipsCommand(periods[0].Id));
        var backup = await host.Run<CompanyBackupDto>(new BackupCompanyCommand());
        Assert.Equal((1, 1, 1), (backup.Info.Employees, backup.Info.Exercices, backup.Info.Payslips));

        // Renommé depuis, le dossier d'origine n'est plus reconnu : la sauvegarde revient en nouveau dossier.
        var company = Assert.Single(await host.Run<IReadOnlyList<CompanyDto>>(new GetCompaniesQuery()));
        await host.Run<CompanyDto>(new UpdateCompanyCommand(company.Id, "Atlas Nord", company.LegalStatus, null, null, null, null, null,
            null, null!, null, null, null, null, null, null!));
        var preview = await host.Run<CompanyRestorePreviewDto>(new PreviewCompanyRestoreQuery(backup.Content));
        // A null ReplacedCompanyId means the restore will not overwrite an existing company.
        Assert.Null(preview.ReplacedCompanyId);

        var restored = await host.Run<CompanyRestoreDto>(new RestoreCompanyCommand(backup.Content));
        Assert.False(restored.Replaced);
        Assert.NotEqual(company.Id, restored.Id);
        // The original company holds the first code, so the copy takes the second.
        Assert.Equal("SOC-000002", restored.Code);

        // Reads go to the restored company only after it is selected.
        host.Select(restored.Id);
        var copy = Assert.Single(await host.Run<IReadOnlyList<EmployeeSummaryDto>>(new GetEmployeesQuery()));
        Assert.Equal(6000m, copy.CurrentSalary);
        var copyPeriod = (await host.Run<IReadOnlyList<PeriodDto>>(new GetPeriodsQuery()))[0];
        var payslip = Assert.Single((await host.Run<PayslipPageDto>(new GetPayslipsPageQuery(copyPeriod.Id))).Items);
        Assert.Equal(copy.Id, payslip.EmployeeId);
        Assert.NotEmpty((await host.Run<PayslipDto>(new GetPayslipQuery(payslip.Id))).Result.Lines);

        // The name given is the one stored in the backup, which was taken before the rename.
        var deleted = await host.Run<CompanyDeletionDto>(new DeleteCompanyCommand(restored.Id, "Atlas"));
        try
        {
            Assert.True(File.Exists(deleted.SafetyCopyPath));
            Assert.Equal([company.Id], (await host.Run<IReadOnlyList<CompanyDto>>(new GetCompaniesQuery())).Select(c => c.Id));
        }
        finally
        {
            // The safety copy is removed even when an assertion fails, so test runs leave no file
            // behind.
            File.Delete(deleted.SafetyCopyPath);
        }
    }
}
