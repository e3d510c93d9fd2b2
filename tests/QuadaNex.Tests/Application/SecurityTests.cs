/*
 * PermissionRules.For is checked for one input per module and right, and an input it has no rule
 * for must throw. AccountDto.Can is checked across rights, modules, companies and the
 * administrator flag.
 */
using System.Runtime.CompilerServices;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Queries;
using QuadaNex.Application.Security;

namespace QuadaNex.Tests.Application;

/// <summary>
/// Every test here reads rules only, with no services or database.
/// </summary>
public class SecurityTests
{
    // PermissionRules.For ne regarde que le type de l'entrée : une instance vide suffit.
    private static object Input(Type type) => RuntimeHelpers.GetUninitializedObject(type);

    /// <summary>
    /// In these rows, Get queries need Read, Delete commands need Delete, period status changes and
    /// exercice closing need Validate, and the other commands need Modify.
    /// </summary>
    [Theory]
    [InlineData(typeof(GetEmployeeQuery), SecurityModule.Employees, AccessRight.Read)]
    [InlineData(typeof(TerminateEmployeeCommand), SecurityModule.Employees, AccessRight.Modify)]
    [InlineData(typeof(DeleteEmployeeCommand), SecurityModule.Employees, AccessRight.Delete)]
    [InlineData(typeof(GetPayslipQuery), SecurityModule.Payroll, AccessRight.Read)]
    [InlineData(typeof(CreatePayslipsCommand), SecurityModule.Payroll, AccessRight.Modify)]
    [InlineData(typeof(ChangePeriodStatusCommand), SecurityModule.Payroll, AccessRight.Validate)]
    [InlineData(typeof(DeletePayslipCommand), SecurityModule.Payroll, AccessRight.Delete)]
    [InlineData(typeof(GetDamancomBdsQuery), SecurityModule.Declarations, AccessRight.Read)]
    [InlineData(typeof(SaveIncomeTaxPaymentCommand), SecurityModule.Declarations, AccessRight.Modify)]
    [InlineData(typeof(DeleteIncomeTaxPaymentCommand), SecurityModule.Declarations, AccessRight.Delete)]
    [InlineData(typeof(GetEarningsQuery), SecurityModule.Parameters, AccessRight.Read)]
    [InlineData(typeof(ImportMunicipalitiesCommand), SecurityModule.Parameters, AccessRight.Modify)]
    [InlineData(typeof(CloseExerciceCommand), SecurityModule.Parameters, AccessRight.Validate)]
    [InlineData(typeof(DeleteFundCommand), SecurityModule.Parameters, AccessRight.Delete)]
    public void Each_group_of_inputs_needs_its_module_and_right(Type type, SecurityModule module, AccessRight right)
    {
        Assert.Equal((module, right), PermissionRules.For(Input(type)));
    }

    [Fact]
    public void An_unlisted_input_is_for_the_administrator_only()
    {
        // BackupDatabaseCommand has no rule, so For throws AccessDeniedException instead of
        // returning a module and right.
        Assert.Throws<AccessDeniedException>(() => PermissionRules.For(Input(typeof(BackupDatabaseCommand))));
    }

    [Fact]
    public void An_account_may_only_what_is_flagged_for_that_module_of_that_company()
    {
        var companyA = Guid.NewGuid();
        var companyB = Guid.NewGuid();
        // Rights are flags combined with |, so this account holds Read and Modify on Payroll for
        // companyA only.
        var user = new AccountDto(Guid.NewGuid(), "saida", null, null, null, IsAdmin: false, IsActive: true,
            [new CompanyAccess(companyA, [new ModuleAccess(SecurityModule.Payroll, AccessRight.Read | AccessRight.Modify)])]);
        // The administrator is a with-copy that has no company list at all, yet the check below
        // still grants it every right.
        var admin = user with { IsAdmin = true, Companies = [] };

        Assert.True(user.Can(companyA, SecurityModule.Payroll, AccessRight.Read));
        Assert.True(user.Can(companyA, SecurityModule.Payroll, AccessRight.Modify));
        Assert.False(user.Can(companyA, SecurityModule.Payroll, AccessRight.Validate));   // droit non coché
        Assert.False(user.Can(companyA, SecurityModule.Employees, AccessRight.Read));     // autre module
        Assert.False(user.Can(companyB, SecurityModule.Payroll, AccessRight.Read));       // autre dossier
        Assert.True(admin.Can(companyB, SecurityModule.Parameters, AccessRight.Delete));  // l'administrateur peut tout
    }
}
