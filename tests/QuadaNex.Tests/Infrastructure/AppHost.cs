/*
 * Builds a complete service provider for integration tests and drives it the way a client would.
 * StartAsync gives each host its own in-memory database name and runs the database initialisation.
 * It then signs in as admin and creates one company, whose Id is kept in CompanyId. Every later
 * call goes through Run or Use, and each of these opens a fresh DI scope; the SecuritySession read
 * from the root provider carries the token and account between those calls. The other helpers
 * chain Run calls to build common fixtures: the default profile, an exercice with its periods, and
 * a hired employee.
 */
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Queries;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;
using QuadaNex.Infrastructure;

namespace QuadaNex.Tests.Infrastructure;

/// <summary>
/// Le programme câblé comme le client local : services applicatifs, infrastructure sans chaîne
/// de connexion (base en mémoire, une par hôte), connexion admin/123456 et un dossier à soi.
/// </summary>
internal sealed class AppHost
{
    public required IServiceProvider Services { get; init; }
    public Guid CompanyId { get; private set; }

    /// <summary>
    /// Resolved from the root provider rather than from a scope, so the token written by
    /// SignInAsync is the one that later Run and Use scopes are expected to act under.
    /// </summary>
    public SecuritySession Session => Services.GetRequiredService<SecuritySession>();

    public static async Task<AppHost> StartAsync(string company = "Société test")
    {
        // A fresh Guid as the database name keeps hosts apart, so no test sees another test's
        // companies, accounts or generated codes.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["InMemoryDatabase"] = Guid.NewGuid().ToString() })
            .Build();
        var services = new ServiceCollection();
        services.AddApplicationServices();
        services.AddQuadaNexInfrastructure(configuration);
        var host = new AppHost { Services = services.BuildServiceProvider() };
        // Initialisation runs before the sign-in, because the login that follows needs the
        // database in place.
        await host.Services.InitializeQuadaNexDatabaseAsync();
        await host.SignInAsync("admin", "123456");
        // Un dossier créé sous un périmètre neuf prend l'identifiant de ce périmètre.
        host.Select(Guid.NewGuid());
        // CompanyDto must be the exact result type the handler declares, because Run builds the
        // handler interface from it.
        host.CompanyId = (await host.Run<CompanyDto>(NewCompany(company))).Id;
        return host;
    }

    /// <summary>
    /// Only the name and legal status are set; every optional field is passed as null.
    /// </summary>
    public static CreateCompanyCommand NewCompany(string name) =>
        new(name, LegalStatus.Sarl, null, null, null, null, null, null, null, null, null, null, null, null, null);

    /// <summary>Comme le client et le MCP : le jeton et le compte vont dans la session.</summary>
    public async Task SignInAsync(string userName, string password)
    {
        using var scope = Services.CreateScope();
        // The login runs in its own short scope, but its token and account are written to the
        // shared session so later scopes act as this user.
        var login = await scope.ServiceProvider.GetRequiredService<IAccountService>()
            .LoginAsync(new LoginRequest(userName, password));
        Session.Token = login.Token;
        Session.Account = login.Account;
    }

    public void Select(Guid companyId) => Services.GetRequiredService<ICompanyScopeSelector>().Select(companyId);

    /// <summary>Un appel de handler par <c>IHandler&lt;,&gt;</c>, dans sa propre portée.</summary>
    public async Task<TResult> Run<TResult>(object input)
    {
        using var scope = Services.CreateScope();
        // The interface is closed over the input's runtime type and TResult, so TResult must equal
        // the handler's declared result exactly. Asking for List<T> where the handler declares
        // IReadOnlyList<T> finds no service, and GetRequiredService throws.
        var type = typeof(IHandler<,>).MakeGenericType(input.GetType(), typeof(TResult));
        var handler = scope.ServiceProvider.GetRequiredService(type);
        try
        {
            // Reflection wraps any exception that HandleAsync throws before it returns its task in
            // a TargetInvocationException.
            return await (Task<TResult>)type.GetMethod("HandleAsync")!.Invoke(handler, [input, CancellationToken.None])!;
        }
        catch (TargetInvocationException e) when (e.InnerException is not null)
        {
            // Rethrowing the inner exception with its original stack lets tests assert on
            // DomainException or AccessDeniedException instead of on the wrapper.
            ExceptionDispatchInfo.Throw(e.InnerException);
            throw;
        }
    }

    public async Task<T> Use<TService, T>(Func<TService, Task<T>> action) where TService : notnull
    {
        using var scope = Services.CreateScope();
        // The scope stays open until the action's task completes, so the resolved service is not
        // disposed mid-call.
        return await action(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public async Task<ProfileDto> DefaultProfileAsync() =>
        (await Run<IReadOnlyList<ProfileDto>>(new GetProfilesQuery())).Single(p => p.IsDefault);

    /// <summary>L'exercice 2025 et ses douze périodes.</summary>
    public async Task<(ExerciceDto Exercice, IReadOnlyList<PeriodDto> Periods)> OpenYearAsync(int year = 2025)
    {
        var change = await Run<ExerciceChangeDto>(new CreateExerciceCommand(year.ToString(), new DateTime(year, 1, 1), new DateTime(year, 12, 31)));
        // Opened is expected to be non-null after creation, and its Id selects the periods of the
        // new exercice.
        var periods = await Run<IReadOnlyList<PeriodDto>>(new GetPeriodsQuery(change.Opened!.Id));
        return (change.Opened, periods);
    }

    /// <summary>Un salarié mensuel en CDI avec un salaire de base.</summary>
    public async Task<EmployeeDto> HireAsync(string number, decimal salary, DateTime? hired = null, string lastName = "Alaoui")
    {
        var profile = await DefaultProfileAsync();
        // One start date feeds the contract, the salary revision and the family situation, so all
        // three are in force from the hiring date.
        var start = hired ?? new DateTime(2024, 1, 1);
        // The national id is built from the employee number, so distinct numbers give distinct
        // ids.
        return await Run<EmployeeDto>(new SaveEmployeeCommand(
            null, number, "Karim", lastName, new DateTime(1990, 5, 1), Sex.Male, "MA", "BE" + number, null, null, null, null,
            null, null, null, null, null, null, start, null,
            [new Contract(Guid.NewGuid(), ContractType.Permanent, start, null, profile.Id, PaymentFrequency.Monthly, "DEFAULT", null, false)],
            [new SalaryRevision(Guid.NewGuid(), start, salary, null)],
            [new FamilySituation(Guid.NewGuid(), start, MaritalStatus.Single, 0, 0)]));
    }
}
