/*
 * Checks company management and account rights through AppHost. The first test creates a second
 * company, updates it with an address and lists both. It then signs in a clerk restricted to the
 * first company and checks that only that company is listed. The second test follows one account
 * through sign-in, refused actions, a password change, a widened right and a password reset. It
 * ends by expiring every stored session directly in the database, so that the next request demands
 * a new sign-in.
 */
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;
using QuadaNex.Infrastructure;

namespace QuadaNex.Tests.Infrastructure;

public class CompanyAndAccountTests
{
    [Fact]
    public async Task Companies_are_created_listed_and_updated_and_a_clerk_sees_only_his_own()
    {
        var host = await AppHost.StartAsync("Atlas");
        // A fresh scope is selected so the new company gets its own identifier instead of joining
        // the one StartAsync created.
        host.Select(Guid.NewGuid());
        var second = await host.Run<CompanyDto>(AppHost.NewCompany("Rif"));
        // StartAsync already created one company, so this one receives the second code.
        Assert.Equal("SOC-000002", second.Code);

        var address = new Address(Guid.NewGuid(), "Siège", "12, rue Ibn Battouta", null, "Casablanca", "20000", "Maroc", AddressType.HeadOffice, null);
        var updated = await host.Run<CompanyDto>(new UpdateCompanyCommand(second.Id, "Rif Textile", LegalStatus.Sa, null, null, null, null, null,
            100_000m, null!, null, null, null, null, null, address));
        Assert.Equal("Casablanca", updated.Address!.City);

        var all = await host.Run<IReadOnlyList<CompanyDto>>(new GetCompaniesQuery());
        // Order makes the comparison independent of the order in which the query returns
        // companies.
        Assert.Equal(["Atlas", "Rif Textile"], all.Select(c => c.Name).Order());
        Assert.Equal("12, rue Ibn Battouta", all.Single(c => c.Id == second.Id).Address!.Line1);

        // The clerk gets read access to employees on the first company only; the test then signs
        // in with 123456, the password a new account is expected to start with.
        await host.Use<IAccountService, AccountDto>(a => a.SaveAsync(new SaveAccountRequest(null, "clerk", false, true,
            [new CompanyAccess(host.CompanyId, [new ModuleAccess(SecurityModule.Employees, AccessRight.Read)])])));
        await host.SignInAsync("clerk", "123456");
        var mine = await host.Run<IReadOnlyList<CompanyDto>>(new GetCompaniesQuery());
        Assert.Equal([host.CompanyId], mine.Select(c => c.Id));
    }

    [Fact]
    public async Task An_account_gets_its_rights_its_password_reset_and_is_asked_to_sign_in_again_when_its_session_expires()
    {
        var host = await AppHost.StartAsync();
        // The account is saved as Clerk but signs in below as clerk, so the login is expected to
        // ignore case.
        var clerk = await host.Use<IAccountService, AccountDto>(a => a.SaveAsync(new SaveAccountRequest(null, "Clerk", false, true,
            [new CompanyAccess(host.CompanyId, [new ModuleAccess(SecurityModule.Employees, AccessRight.Read)])], "Nadia Clerk")));
        var employee = await host.HireAsync("E1", 5000m);

        await host.SignInAsync("clerk", "123456");
        Assert.Equal("Nadia Clerk", host.Session.Account!.DisplayName);
        Assert.Single(await host.Run<IReadOnlyList<EmployeeSummaryDto>>(new GetEmployeesQuery()));
        // Read access lets the clerk list employees but not delete one, and listing accounts is
        // refused as well.
        await Assert.ThrowsAsync<AccessDeniedException>(() => host.Run<bool>(new DeleteEmployeeCommand(employee.Id)));
        await Assert.ThrowsAsync<AccessDeniedException>(() => host.Use<IAccountService, IReadOnlyList<AccountDto>>(a => a.ListAsync()));

        await host.Use<IAccountService, bool>(async a => { await a.ChangePasswordAsync(new ChangePasswordRequest("123456", "s3cret")); return true; });
        // After the change the old password no longer works.
        await Assert.ThrowsAsync<QuadaNex.Domain.Exceptions.DomainException>(() => host.SignInAsync("clerk", "123456"));

        await host.SignInAsync("admin", "123456");
        // Admin adds the Delete right to the same account, found by clerk.Id, and the reset makes
        // 123456 work again for the next sign-in.
        await host.Use<IAccountService, AccountDto>(a => a.SaveAsync(new SaveAccountRequest(clerk.Id, "clerk", false, true,
            [new CompanyAccess(host.CompanyId, [new ModuleAccess(SecurityModule.Employees, AccessRight.Read | AccessRight.Delete)])])));
        await host.Use<IAccountService, bool>(async a => { await a.ResetPasswordAsync(clerk.Id); return true; });
        await host.SignInAsync("clerk", "123456");
        Assert.True(await host.Run<bool>(new DeleteEmployeeCommand(employee.Id)));

        // La session expire : la prochaine demande réclame une reconnexion.
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<QuadaNexDbContext>();
            // Every stored session is pushed a minute into the past, including the clerk's current
            // one.
            foreach (var session in db.UserSessions) session.ExpiresAt = DateTime.UtcNow.AddMinutes(-1);
            await db.SaveChangesAsync();
        }
        await Assert.ThrowsAsync<AuthenticationRequiredException>(() => host.Run<IReadOnlyList<EmployeeSummaryDto>>(new GetEmployeesQuery()));
    }
}
