using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Local;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;
using QuadaNex.Infrastructure;

namespace QuadaNex.Client.Tests.Services;

/// <summary>
/// Le mode local : les services du client atteignent les handlers par <see cref="LocalHandlerInvoker"/>,
/// sur une base en mémoire, câblés par l'enregistrement du client comme App.xaml.cs le fait (sans les vues WPF).
/// </summary>
public sealed class LocalServicesTests
{
    /// <summary>
    /// Les services de BuildHost (App.xaml.cs) en mode local, sans la licence ni les vues, la session
    /// ouverte sous le compte admin.
    /// </summary>
    internal static async Task<ServiceProvider> SignedInAsync()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["InMemoryDatabase"] = Guid.NewGuid().ToString() })
            .Build();
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddQuadaNexInfrastructure(configuration);
        services.AddApplicationServices();
        services.AddWpfServices(ConnectionSettings.Default);
        var provider = services.BuildServiceProvider();
        await provider.InitializeQuadaNexDatabaseAsync();

        var session = provider.GetRequiredService<SecuritySession>();
        var login = await provider.GetRequiredService<IAccountService>().LoginAsync(new LoginRequest("admin", "123456"));
        session.Token = login.Token;
        session.Account = login.Account;
        return provider;
    }

    [Fact]
    public async Task A_company_is_opened_and_its_month_paid_through_the_local_services()
    {
        var provider = await SignedInAsync();
        // Les services locaux que ce test et la reprise n'appellent pas sont enregistrés aussi.
        foreach (var service in new[] { typeof(IAuditService), typeof(IDeclarationService), typeof(ICompanyBackupService), typeof(IDatabaseBackupService) })
            provider.GetRequiredService(service);

        // Deux dossiers ; le second, créé en dernier, est celui ouvert.
        var workspace = provider.GetRequiredService<IWorkspaceService>();
        var atlas = await workspace.CreateAsync(new NewCompanyRequest("Atlas", null, null, null, null, "2025",
            new DateTime(2025, 1, 1), new DateTime(2025, 12, 31)));
        await workspace.CreateEmptyAsync("Rif");
        var exercices = provider.GetRequiredService<IExerciceService>();
        Assert.Empty(await exercices.GetExercicesAsync());

        var changes = 0;
        workspace.CurrentCompanyChanged += (_, _) => changes++;
        await workspace.OpenAsync(atlas.Id);
        Assert.Equal(("Atlas", 1), (workspace.CurrentCompany!.Name, changes));
        // Le dossier ouvert est celui que lisent les handlers : son exercice et ses douze mois.
        var exercice = Assert.Single(await exercices.GetExercicesAsync());
        var january = (await exercices.GetPeriodsAsync(exercice.Id))[0];
        Assert.Equal(1, january.Month);

        // Un salarié mensuel à 4 000, célibataire, entré début 2024.
        var profile = Assert.Single(await provider.GetRequiredService<IParametersService>().GetProfilesAsync(), p => p.IsDefault);
        var hired = new DateTime(2024, 1, 1);
        var employee = await provider.GetRequiredService<IEmployeeService>().SaveAsync(new SaveEmployeeCommand(
            null, "E1", "Sara", "Alami", new DateTime(1990, 5, 1), Sex.Female, "MA", "BE1", null, null, null, null,
            null, null, null, null, null, null, hired, null,
            [new Contract(Guid.NewGuid(), ContractType.Permanent, hired, null, profile.Id, PaymentFrequency.Monthly, "DEFAULT", null)],
            [new SalaryRevision(Guid.NewGuid(), hired, 4000m, null)],
            [new FamilySituation(Guid.NewGuid(), hired, MaritalStatus.Single, 0, 0)]));

        var payslips = provider.GetRequiredService<IPayslipService>();
        Assert.Equal(1, (await payslips.CreateAsync(january.Id)).Created);
        Assert.Equal(1, (await payslips.CalculateManyAsync(january.Id)).Calculated);
        var summary = Assert.Single(await payslips.GetPayslipsAsync(january.Id));
        var payslip = await payslips.GetPayslipAsync(summary.Id);
        // CNSS 4,48 % et AMO 2,26 % de 4 000 ; frais professionnels 35 % = 1 400, net imposable
        // 2 330,40 : sous le seuil du barème, pas d'IR ; net 4 000 − 179,20 − 90,40 = 3 730,40,
        // arrondi au dirham supérieur par le profil par défaut.
        Assert.Equal(employee.Id, payslip.EmployeeId);
        Assert.Equal((4000m, 179.20m, 90.40m, 0m, 0.60m, 3731m),
            (payslip.Result.GrossSalary, payslip.Result.CnssEmployee, payslip.Result.AmoEmployee, payslip.Result.IncomeTax,
             payslip.Result.Rounding, payslip.Result.NetSalary));
    }
}
