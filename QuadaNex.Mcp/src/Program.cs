using ModelContextProtocol;
using ModelContextProtocol.Server;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using QuadaNex.Application;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;
using QuadaNex.Infrastructure;
using QuadaNex.Mcp;

// ─────────────────────────────────────────────────────────────────────────────
//  Serveur MCP
//
//  Expose QuadaNex directement aux agents IA, qui agissent ainsi pour le
//  compte d'un utilisateur. Le MCP n'a aucun jugement propre : il appelle les
//  mêmes Handlers que l'interface, dans le périmètre des droits du compte
//  configuré.
//
//  Des outils fins au nom parlant, décrits dans le langage métier (paie,
//  Maroc) — `search_employees`, `list_periods`, `calculate_payslips` — au
//  lieu d'un unique outil générique ou d'une liste d'IDs cryptiques.
//
//  Déterminisme : valider, payer ou envoyer les bulletins n'est pas un geste
//  que l'on confie à un modèle. Le MCP ne l'expose PAS : cela se fait dans le
//  logiciel.
//
//  STDIO ET JOURNAUX — le transport STDIO fait office de protocole : chaque
//  message JSON y circule sur la sortie standard. Le moindre journal écrit
//  là-dessus rompt net le contrat avec le client. Or Microsoft.Extensions.
//  Logging comporte un fournisseur CONSOLE par défaut, qui écrit précisément
//  sur cette sortie. Conséquence : il faut RETIRER tous les fournisseurs et
//  n'en rebrancher qu'un seul, qui force STDERR. STDERR est exempt du
//  protocole : plusieurs clients le relaient dans leur propre journal, ce qui
//  laisse la faculté de déboguer l'agent quand cela se révèle nécessaire.
//
//  DÉMARRAGE — les outils de lecture et de rapports sont toujours enregistrés,
//  ceux d'écriture sauf en lecture seule. Le paquet ModelContextProtocol est
//  circonscrit ici. En lecture seule les outils d'écriture sont tout
//  simplement absents du contrat : un agent ne voit pas ce qui lui est
//  interdit.
// ─────────────────────────────────────────────────────────────────────────────

var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory
});
// Added after the defaults, so environment values override appsettings.json; a double underscore
// maps to ':', so Mcp__UserName is read as Mcp:UserName.
builder.Configuration.AddEnvironmentVariables();        // Mcp__UserName, Mcp__Password…

// The default console provider writes to stdout; it must go before the stderr-only one is added.
builder.Logging.ClearProviders();
// Threshold Trace sends every level to stderr, so nothing logged ever lands on stdout, which
// carries the JSON messages.
builder.Logging.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace);
// Only warnings and above reach stderr, so client logs stay short.
builder.Logging.SetMinimumLevel(LogLevel.Warning);

// Checked before the host starts: a missing connection string exits with code 1 and a stderr
// message instead of failing on the first tool call.
if (string.IsNullOrWhiteSpace(builder.Configuration.GetConnectionString("QuadaNex")))
{
    Console.Error.WriteLine("QuadaNex.Mcp : chaîne de connexion absente (variable d'environnement ConnectionStrings__QuadaNex ou appsettings.json).");
    return 1;
}

// Mêmes services que les autres points d'entrée : un handler et ses
// règles ne deviennent ni plus ni moins valides pour le fait d'être invoqué
// par un agent IA.
builder.Services.AddApplicationServices();
builder.Services.AddQuadaNexInfrastructure(builder.Configuration);
builder.Services.AddSingleton<NovaGateway>();
builder.Services.AddSingleton<PendingActions>();

// ─── transport STDIO + outils ──────────────────────────────────────
// Lecture ET écriture sont enregistrées : un agent peut produire des
// calculs, des variables ou des bulletins comme n'importe quel utilisateur
// avec les droits nécessaires.
// L'écriture n'est CEPENDANT PAS un laissez-passer sans garde : chaque
// outil modifiant renvoie d'abord ce qui sera fait avec un `confirmToken`,
// à ne rejouer qu'après accord de l'utilisateur.
// Mcp:ReadOnly=true retire les outils d'écriture du contrat.
bool readOnly = bool.TryParse(builder.Configuration["Mcp:ReadOnly"], out var r) && r;

// The builder is kept so write tools can be added only when not read-only.
var tools = builder.Services
    .AddMcpServer(options =>
    {
        // Lu par le client au démarrage : assez pour orienter le modèle
        // sans avoir à décrire tous ses outils.
        options.ServerInstructions =
            "QuadaNex (paie marocaine : salariés, périodes, bulletins, alertes, congés). " +
            "Les droits sont ceux du compte configuré : un refus est normal. " +
            "Les identifiants sensibles (CIN, CNSS, RIB, adresse, téléphone, e-mail) " +
            "ne sont jamais renvoyés. " +
            "Commencer par `list_periods` pour retrouver l'identifiant d'une " +
            "période, et `search_employees` pour celui d'un salarié. " +
            (readOnly
                ? "Accès en lecture seule."
                : "Les outils qui modifient (set_payslip_variables, create_payslips, calculate_payslips, add_absence, update_salary, tag_employees) fonctionnent en deux temps : le premier appel montre ce qui sera fait et donne un confirmToken, ne l'appliquer qu'après accord de l'utilisateur en rappelant l'outil avec ce jeton. Valider, payer ou envoyer les bulletins se fait dans le logiciel.");
    })
    .WithStdioServerTransport()
    .WithTools<NovaReadTools>()
    .WithTools<NovaReportTools>();

// readOnly is true only for a value bool.TryParse reads as true; a missing or unparsable value
// such as "yes" leaves the write tools registered.
if (!readOnly)
{
    tools.WithTools<NovaWriteTools>();
}

// Runs until the host shuts down; exit code 0 follows.
await builder.Build().RunAsync();
return 0;

// ─────────────────────────────────────────────────────────────────────────────
//  Passerelle
// ─────────────────────────────────────────────────────────────────────────────

namespace QuadaNex.Mcp
{
    /// <summary>
    /// Ouvre le jeton, résout le dossier et, pour chaque outil, crée une
    /// portée DI bornée.
    ///
    /// UN SEUL COMPTE pour tout le processus : le serveur agit sous le compte
    /// renseigné en Mcp__UserName. Le périmètre (dossiers, droits) reste
    /// exactement celui de ce compte : le serveur n'élargit rien.
    /// </summary>
    public sealed class NovaGateway
    {
        private readonly IServiceScopeFactory _scopes;
        private readonly SecuritySession _session;
        private readonly ICompanyScopeSelector _scopeSelector;
        private readonly IConfiguration _configuration;
        // Sémaphore plutôt que lock : l'initialisation attend un appel
        // RÉSEAU (la connexion) et un `lock` ne se prête pas à un `await`.
        private readonly SemaphoreSlim _gate = new(1, 1);
        /// <summary>
        /// Volatile so the unlocked fast path sees the flag only after _companyId and the session
        /// were written, since _ready is set last.
        /// </summary>
        private volatile bool _ready;
        private Guid _companyId;

        public NovaGateway(
            IServiceScopeFactory scopes,
            SecuritySession session,
            ICompanyScopeSelector scopeSelector,
            IConfiguration configuration)
        {
            _scopes = scopes;
            _session = session;
            _scopeSelector = scopeSelector;
            _configuration = configuration;
        }

        public async Task<TResult> RunAsync<TInput, TResult>(TInput input, CancellationToken cancellationToken)
            where TInput : class
        {
            try
            {
                // Un jeton venu à expirer entre deux appels ne doit pas faire
                // d'un serveur MCP un point de confusion pour l'agent : on
                // reconnecte une fois, sous le même compte, puis on rejoue.
                try
                {
                    return await TryRunAsync<TInput, TResult>(input, cancellationToken);
                }
                catch (AuthenticationRequiredException)
                {
                    // Clearing the flag makes EnsureReadyAsync log in again under the same
                    // account; only one retry, and a second AuthenticationRequiredException
                    // reaches the outer catch.
                    _ready = false;
                    return await TryRunAsync<TInput, TResult>(input, cancellationToken);
                }
            }
            // Règle violée (DomainException), accès refusé ou authentification
            // impossible deviennent ici un message lisible, sans le type
            // technique du .NET.
            catch (Exception ex) when (ex is QuadaNex.Domain.Exceptions.DomainException
                                          or AccessDeniedException
                                          or AuthenticationRequiredException)
            {
                // Any other exception type propagates unchanged.
                throw new McpException(ex.Message);
            }
        }

        /// <summary>
        /// Une requête marquée <see cref="IQuery{TResult}"/> donne elle-même son type de résultat :
        /// passe à <see cref="RunAsync{TInput, TResult}"/> avec son type à l'exécution, celui sous
        /// lequel son handler est enregistré.
        /// </summary>
        public Task<TResult> RunAsync<TResult>(IQuery<TResult> query, CancellationToken cancellationToken)
            => (Task<TResult>)RunTyped.MakeGenericMethod(query.GetType(), typeof(TResult))
                .Invoke(this, [query, cancellationToken])!;

        private static readonly System.Reflection.MethodInfo RunTyped = typeof(NovaGateway).GetMethods()
            .Single(m => m.Name == nameof(RunAsync) && m.GetGenericArguments().Length == 2);

        /// <summary>
        /// Vérifie le droit AVANT de déléguer : cela dit quel droit manque —
        /// un message à dire plutôt qu'un refus opaque.
        /// </summary>
        public async Task RequireAsync(SecurityModule module, AccessRight right, CancellationToken cancellationToken)
        {
            await EnsureReadyAsync(cancellationToken);
            var account = _session.Account;
            // A null account is refused like a missing right; the message then shows an empty user
            // name.
            if (account is null || !account.Can(_companyId, module, right))
            {
                throw new McpException(
                    $"Le compte {_session.Account?.UserName} n'a pas le droit « {right} » " +
                    $"sur le module {module} pour ce dossier.");
            }
        }

        private async Task<TResult> TryRunAsync<TInput, TResult>(TInput input, CancellationToken cancellationToken)
            where TInput : class
        {
            await EnsureReadyAsync(cancellationToken);

            // One DI scope per call, disposed only after the awaited handler finishes, so scoped
            // services never outlive or cross calls.
            using var scope = _scopes.CreateScope();
            var handler = scope.ServiceProvider.GetRequiredService<IHandler<TInput, TResult>>();
            return await handler.HandleAsync(input, cancellationToken);
        }

        private async Task EnsureReadyAsync(CancellationToken cancellationToken)
        {
            if (_ready)
            {
                return;
            }

            // Double-checked: concurrent first calls wait here and all but the first return at the
            // second check. A cancelled wait throws before the try, so nothing is released that
            // was not taken.
            await _gate.WaitAsync(cancellationToken);
            try
            {
                if (_ready)
                {
                    return;
                }

                var userName = _configuration["Mcp:UserName"];
                var password = _configuration["Mcp:Password"];
                // A user name of only spaces is rejected, but a password of only spaces is
                // accepted.
                if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrEmpty(password))
                {
                    throw new McpException(
                        "Compte non configuré : renseignez Mcp__UserName et Mcp__Password.");
                }

                using var scope = _scopes.CreateScope();
                var accounts = scope.ServiceProvider.GetRequiredService<IAccountService>();
                var login = await accounts.LoginAsync(new LoginRequest(userName, password), cancellationToken);

                // The flag is set last, so a failure in login or company resolution leaves the
                // gateway not ready and the next call tries again.
                _session.Token = login.Token;
                _session.Account = login.Account;

                _companyId = await ResolveCompanyAsync(login.Account, cancellationToken);
                _scopeSelector.Select(_companyId);
                _ready = true;
            }
            catch (Exception ex) when (ex is QuadaNex.Domain.Exceptions.DomainException or AccessDeniedException)
            {
                throw new McpException(ex.Message);
            }
            finally
            {
                _gate.Release();
            }
        }

        private async Task<Guid> ResolveCompanyAsync(
            QuadaNex.Application.Security.AccountDto account, CancellationToken cancellationToken)
        {
            using var scope = _scopes.CreateScope();
            var handler = scope.ServiceProvider
                .GetRequiredService<IHandler<QuadaNex.Application.Queries.GetCompaniesQuery,
                                             IReadOnlyList<QuadaNex.Application.Dto.CompanyDto>>>();
            var companies = await handler.HandleAsync(
                new QuadaNex.Application.Queries.GetCompaniesQuery(), cancellationToken);

            // Trimmed, so " ABC " is looked up as "ABC".
            var wanted = _configuration["Mcp:Company"]?.Trim();
            if (string.IsNullOrEmpty(wanted))
            {
                // Without Mcp:Company, exactly one accessible company is required; with none, the
                // listing after the colon is empty.
                if (companies.Count == 1)
                {
                    return companies[0].Id;
                }

                throw new McpException(
                    "Plusieurs dossiers sont accessibles (ou aucun), précisez Mcp__Company " +
                    "(identifiant, code ou nom) : " +
                    string.Join(", ", companies.Select(c => c.Code + " (" + c.Name + ")")));
            }

            // Par identifiant, code ou nom, parce que personne ne retient un
            // GUID.
            return companies.FirstOrDefault(c =>
                       c.Id.ToString().Equals(wanted, StringComparison.OrdinalIgnoreCase)
                       || c.Code.Equals(wanted, StringComparison.OrdinalIgnoreCase)
                       || c.Name.Equals(wanted, StringComparison.OrdinalIgnoreCase))?.Id
                   ?? throw new McpException(
                       $"Dossier « {wanted} » introuvable ou non autorisé pour le compte {account.UserName}.");
        }
    }
}
