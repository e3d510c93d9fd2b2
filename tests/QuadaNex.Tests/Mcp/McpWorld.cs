/*
 * Builds a test fixture that reproduces the host's service wiring over an in-memory database with
 * a fresh name, then seeds it through the application handlers. CreateAsync builds the provider,
 * initializes the database and runs SeedAsync, in that order. SeedAsync logs in as admin on the
 * SecuritySession, selects a company scope, writes the company, the 2026 exercise, two employees,
 * payslips and a fund, then clears the session. The recorded ids let tests point at seeded data.
 * The tool properties wrap the singleton gateway.
 */
using System.Text.Json;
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
using QuadaNex.Mcp;

namespace QuadaNex.Tests.Mcp;

/// <summary>
/// Le câblage de Program.cs sur une base en mémoire propre au test : un dossier, l'exercice 2026,
/// deux salariés embauchés le 1er juin 2025 (M001 BENNANI Salma à 8 000, M002 ALAOUI Youssef à
/// 5 500), leurs bulletins de janvier, celui de février de M001 seul, et un organisme à montants saisis.
/// </summary>
internal sealed class McpWorld
{
    public const string CompanyName = "Atlas Démo SARL";

    public required ServiceProvider Services { get; init; }
    public required string Database { get; init; }
    public Guid CompanyId { get; private set; }
    public Guid January { get; private set; }
    public Guid February { get; private set; }
    public Guid March { get; private set; }
    public Guid Bennani { get; private set; }
    public Guid Alaoui { get; private set; }
    public Guid FundId { get; private set; }

    public NovaGateway Gateway => Services.GetRequiredService<NovaGateway>();
    /// <summary>
    /// Each access to Read, Report or Write builds a new tool object, but every one of them shares
    /// the same singleton NovaGateway; Write also shares the singleton PendingActions.
    /// </summary>
    public NovaReadTools Read => new(Gateway);
    public NovaReportTools Report => new(Gateway);
    public NovaWriteTools Write => new(Gateway, Services.GetRequiredService<PendingActions>());

    /// <summary>Les services de Program.cs, avec la configuration Mcp:* donnée.</summary>
    public static ServiceProvider Build(string database, string userName, string password, string company)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["InMemoryDatabase"] = database,
            ["Mcp:UserName"] = userName,
            ["Mcp:Password"] = password,
            ["Mcp:Company"] = company,
        }).Build();
        var services = new ServiceCollection();
        // Registering the in-memory configuration as IConfiguration lets any service that resolves
        // it see these Mcp values and the database name.
        services.AddSingleton<IConfiguration>(configuration);
        services.AddApplicationServices();
        services.AddQuadaNexInfrastructure(configuration);
        services.AddSingleton<NovaGateway>();
        // As singletons, pending actions recorded through one Write instance remain visible to
        // later Write instances.
        services.AddSingleton<PendingActions>();
        return services.BuildServiceProvider();
    }

    public static async Task<McpWorld> CreateAsync()
    {
        // A new GUID per world gives each test its own database name.
        var database = Guid.NewGuid().ToString();
        // The admin credentials here are the same ones SeedAsync logs in with.
        var world = new McpWorld { Database = database, Services = Build(database, "admin", "123456", CompanyName) };
        // Initialization has to finish first, because SeedAsync logs in and writes through
        // handlers that use this database.
        await world.Services.InitializeQuadaNexDatabaseAsync();
        await world.SeedAsync();
        return world;
    }

    /// <summary>Les données, par les handlers sous le compte admin ; la session est ensuite refermée.</summary>
    private async Task SeedAsync()
    {
        var session = Services.GetRequiredService<SecuritySession>();
        // Login runs in a throwaway scope. Only its token and account are kept, on the session
        // taken from the root provider.
        using (var scope = Services.CreateScope())
        {
            var login = await scope.ServiceProvider.GetRequiredService<IAccountService>().LoginAsync(new LoginRequest("admin", "123456"));
            session.Token = login.Token;
            session.Account = login.Account;
        }
        Services.GetRequiredService<ICompanyScopeSelector>().Select(Guid.NewGuid());

        CompanyId = (await Run<CreateCompanyCommand, CompanyDto>(new(CompanyName, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null))).Id;
        // GetPeriodsQuery runs after this. Each Single below throws unless exactly one period
        // exists for months 1, 2 and 3.
        await Run<CreateExerciceCommand, ExerciceChangeDto>(new("2026", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31)));
        var periods = await Run<GetPeriodsQuery, IReadOnlyList<PeriodDto>>(new());
        January = periods.Single(p => p.Month == 1).Id;
        February = periods.Single(p => p.Month == 2).Id;
        March = periods.Single(p => p.Month == 3).Id;
        // Single throws unless exactly one profile is flagged as the default.
        var profile = (await Run<GetProfilesQuery, IReadOnlyList<ProfileDto>>(new())).Single(p => p.IsDefault).Id;

        // Only BENNANI gets a bank account; ALAOUI is created with none.
        Bennani = await EmployeeAsync("M001", "Salma", "BENNANI", Sex.Female, 8000m, profile,
            new BankAccount("Banque Populaire", null, "181810211112345678901234", null, null, null));
        Alaoui = await EmployeeAsync("M002", "Youssef", "ALAOUI", Sex.Male, 5500m, profile, null);

        // January payslips are created without an employee list; February passes only Bennani, and
        // March gets none.
        await Run<CreatePayslipsCommand, CreatePayslipsResultDto>(new(January));
        await Run<CreatePayslipsCommand, CreatePayslipsResultDto>(new(February, [Bennani]));
        FundId = (await Run<SaveFundCommand, FundDto>(new(null, "MUT", "Mutuelle du personnel", 0, 0, 0, 0,
            false, 0, true, false, null, null, null, true))).Id;

        // The session is cleared so tests start logged out; the company scope selection is left as
        // it is.
        session.Token = null;
        session.Account = null;
    }

    private async Task<Guid> EmployeeAsync(string number, string firstName, string lastName, Sex sex, decimal salary,
        Guid profile, BankAccount? bank)
    {
        // The contract, the salary revision and the family situation all take effect on this hire
        // date.
        var hired = new DateTime(2025, 6, 1);
        // number[1..] drops the first character, so "M001" gives the identifiers "BK001789" and
        // "110014455".
        var employee = await Run<SaveEmployeeCommand, EmployeeDto>(new(
            null, number, firstName, lastName, new DateTime(1990, 5, 1), sex, "Marocaine",
            "BK" + number[1..] + "789", "11" + number[1..] + "4455", null, null, null, null, null, null,
            "Production", "Opérateur", bank, hired, null,
            [new Contract(Guid.NewGuid(), ContractType.Permanent, hired, null, profile, PaymentFrequency.Monthly, null, null)],
            [new SalaryRevision(Guid.NewGuid(), hired, salary, null)],
            [new FamilySituation(Guid.NewGuid(), hired, MaritalStatus.Single, 0, 0)]));
        return employee.Id;
    }

    /// <summary>
    /// Every handler call gets its own scope, which is disposed afterwards, so scoped services are
    /// not reused from one seeding step to the next.
    /// </summary>
    private async Task<TResult> Run<TInput, TResult>(TInput input) where TInput : class
    {
        using var scope = Services.CreateScope();
        // The handler is resolved by its input and result types; GetRequiredService throws if none
        // is registered.
        return await scope.ServiceProvider.GetRequiredService<IHandler<TInput, TResult>>().HandleAsync(input);
    }

    /// <summary>La réponse JSON d'un outil.</summary>
    public static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;
}
