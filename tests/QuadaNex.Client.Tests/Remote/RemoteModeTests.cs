/*
 * Each test gets its own server and client objects. IAsyncLifetime runs InitializeAsync before the
 * test and DisposeAsync after it. The server listens on a port chosen at start-up and uses an
 * in-memory database named by a new Guid, so tests share no data. The handler, scope provider and
 * sign-in helper all use one SecuritySession: SignInAsync stores the token and account in it, and
 * the company scope chosen through the workspace or Select applies to later calls. The tests cover
 * sign-in, company scoping, missing tokens, access rights and a command the server does not serve.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Local;
using QuadaNex.Client.Wpf.Services.Remote;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Infrastructure.Security;
using QuadaNex.Server;

namespace QuadaNex.Client.Tests.Remote;

/// <summary>
/// Le mode multi-poste : les services distants du client contre le serveur de remplacement, démarré
/// sur un port libre de la boucle locale avec sa propre base en mémoire.
/// </summary>
public sealed class RemoteModeTests : IAsyncLifetime
{
    /// <summary>
    /// Set in InitializeAsync, hence the null! initialisers.
    /// </summary>
    private WebApplication _server = null!;
    /// <summary>
    /// The one session shared by the HTTP handler, the scope provider and SignInAsync.
    /// </summary>
    private readonly SecuritySession _session = new();
    private DefaultCompanyScopeProvider _scope = null!;
    private HttpClient _http = null!;
    private RemoteAccountService _accounts = null!;
    private RemoteHandlerInvoker _invoker = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port. The real address is read from _server.Urls once
        // the server has started.
        _server = await ServerApp.BuildAsync(
        [
            "--urls", "http://127.0.0.1:0",
            "--InMemoryDatabase", Guid.NewGuid().ToString(),
            "--Logging:LogLevel:Default", "Warning"
        ]);
        // The server must be started before its Urls hold the bound address.
        await _server.StartAsync();

        // Comme le client l'enregistre en mode distant : un HttpClient sur SecurityHttpHandler.
        _scope = new DefaultCompanyScopeProvider(_session);
        // Single() expects exactly one bound address. The trailing slash makes relative request
        // paths resolve under it.
        _http = new HttpClient(new SecurityHttpHandler(_session, _scope)) { BaseAddress = new Uri(_server.Urls.Single() + "/") };
        // The account service and the handler invoker share this renewal object.
        var renewal = new SessionRenewal(new ServiceCollection().BuildServiceProvider(), _session, "test");
        _accounts = new RemoteAccountService(_http, renewal);
        _invoker = new RemoteHandlerInvoker(_http, renewal);
    }

    public async Task DisposeAsync()
    {
        // The client is disposed before the server that answers it.
        _http.Dispose();
        await _server.DisposeAsync();
    }

    private async Task SignInAsync(string userName, string password)
    {
        // A refused login throws, so the session is only filled after a successful one.
        var login = await _accounts.LoginAsync(new LoginRequest(userName, password));
        _session.Token = login.Token;
        _session.Account = login.Account;
    }

    /// <summary>
    /// Only the name is set; every other field of the command is null.
    /// </summary>
    private Task<CompanyDto> CreateCompanyAsync(string name) =>
        _invoker.InvokeAsync<CreateCompanyCommand, CompanyDto>(
            new CreateCompanyCommand(name, null, null, null, null, null, null, null, null, null, null, null, null, null, null),
            CancellationToken.None);

    [Fact]
    public async Task Sign_in_open_a_company_and_run_a_handler_on_it()
    {
        // Un mot de passe faux est une règle refusée : son message français revient tel quel.
        var refused = await Assert.ThrowsAsync<DomainException>(() => _accounts.LoginAsync(new LoginRequest("admin", "faux")));
        // A wrong password comes back as a DomainException carrying the server's message.
        Assert.Equal("Identifiant ou mot de passe incorrect.", refused.Message);

        // Every test signs in with these credentials on its fresh database.
        await SignInAsync("admin", "123456");
        Assert.True(_session.Account!.IsAdmin);
        Assert.Equal("admin", (await _accounts.CurrentAsync())!.UserName);

        var atlas = await CreateCompanyAsync("Atlas");
        var other = await CreateCompanyAsync("Rif");
        // Opening a company through the workspace sets the scope, so the next command creates the
        // fiscal year under Atlas.
        var workspace = new LocalWorkspaceService(_invoker, _scope);
        await workspace.OpenAsync(atlas.Id);
        await _invoker.InvokeAsync<CreateExerciceCommand, ExerciceChangeDto>(
            new CreateExerciceCommand("2026", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31)), CancellationToken.None);

        // L'exercice est rattaché au dossier ouvert, que le client désigne à chaque requête.
        var exercices = await _invoker.InvokeAsync<GetExercicesQuery, IReadOnlyList<ExerciceDto>>(new GetExercicesQuery(), CancellationToken.None);
        Assert.Equal(atlas.Id, Assert.Single(exercices).CompanyId);
        // After switching to the other company, the same query finds no fiscal years.
        await workspace.OpenAsync(other.Id);
        Assert.Empty(await _invoker.InvokeAsync<GetExercicesQuery, IReadOnlyList<ExerciceDto>>(new GetExercicesQuery(), CancellationToken.None));
    }

    [Fact]
    public async Task A_call_without_a_valid_token_asks_to_sign_in_again()
    {
        // Nobody has signed in yet, so the session has no token.
        await Assert.ThrowsAsync<AuthenticationRequiredException>(() =>
            _invoker.InvokeAsync<GetCompaniesQuery, IReadOnlyList<CompanyDto>>(new GetCompaniesQuery(), CancellationToken.None));

        // Après la déconnexion, l'ancien jeton ne vaut plus.
        await SignInAsync("admin", "123456");
        // Logging out makes the token still held in the session unusable.
        await _accounts.LogoutAsync();
        await Assert.ThrowsAsync<AuthenticationRequiredException>(() =>
            _invoker.InvokeAsync<GetCompaniesQuery, IReadOnlyList<CompanyDto>>(new GetCompaniesQuery(), CancellationToken.None));
    }

    [Fact]
    public async Task A_right_the_account_lacks_is_refused()
    {
        await SignInAsync("admin", "123456");
        var atlas = await CreateCompanyAsync("Atlas");
        // The new account gets read access to the Parameters module of Atlas only.
        await _accounts.SaveAsync(new SaveAccountRequest(null, "paie", false, true,
            [new CompanyAccess(atlas.Id, [new ModuleAccess(SecurityModule.Parameters, AccessRight.Read)])]));

        // Le nouveau compte a 123456 pour mot de passe ; il lit le paramétrage d'Atlas, sans le modifier.
        await SignInAsync("paie", "123456");
        // The scope is selected directly here rather than through the workspace.
        _scope.Select(atlas.Id);
        // Reading is allowed; the list is empty because no fiscal year was created for Atlas.
        Assert.Empty(await _invoker.InvokeAsync<GetExercicesQuery, IReadOnlyList<ExerciceDto>>(new GetExercicesQuery(), CancellationToken.None));
        await Assert.ThrowsAsync<AccessDeniedException>(() => _invoker.InvokeAsync<CreateExerciceCommand, ExerciceChangeDto>(
            new CreateExerciceCommand("2026", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31)), CancellationToken.None));
        // La gestion des comptes est réservée à l'administrateur.
        await Assert.ThrowsAsync<AccessDeniedException>(() => _accounts.ListAsync());
    }

    [Fact]
    public async Task A_local_only_input_is_not_served()
    {
        await SignInAsync("admin", "123456");
        // The backup command is not served over HTTP. The server answers 404, which surfaces as an
        // HttpRequestException carrying that status.
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() =>
            _invoker.InvokeAsync<BackupDatabaseCommand, DatabaseBackupDto>(new BackupDatabaseCommand(), CancellationToken.None));
        Assert.Equal(HttpStatusCode.NotFound, refused.StatusCode);
    }
}
