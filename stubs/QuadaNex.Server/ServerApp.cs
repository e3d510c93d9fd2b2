// Tient lieu du serveur du produit (mode multi-poste) : ce n'est pas le code du produit.
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection.Extensions;
using QuadaNex.Application;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Rpc;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Infrastructure;
using QuadaNex.Infrastructure.Security;

namespace QuadaNex.Server;

/// <summary>
/// Le serveur de remplacement : les mêmes services que les autres programmes (base en mémoire sans
/// chaîne de connexion <c>QuadaNex</c>), <c>api/health</c>, chaque opération de
/// <see cref="RpcCatalog"/> sur <c>api/rpc/{nom de l'entrée}</c> et les comptes sur
/// <c>api/account/…</c>. Chaque requête porte son jeton (<c>Authorization: Bearer</c>) et son
/// dossier (<c>X-QuadaNex-Company</c>).
/// </summary>
public static class ServerApp
{
    public const string CompanyHeader = "X-QuadaNex-Company";

    public static async Task<WebApplication> BuildAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddApplicationServices();
        builder.Services.AddQuadaNexInfrastructure(builder.Configuration);
        // Sur un serveur, la session et le dossier en cours appartiennent à la requête, pas au processus.
        builder.Services.Replace(ServiceDescriptor.Scoped<SecuritySession, SecuritySession>());
        builder.Services.Replace(ServiceDescriptor.Scoped<DefaultCompanyScopeProvider, DefaultCompanyScopeProvider>());
        builder.Services.Replace(ServiceDescriptor.Scoped<ICompanyScopeProvider>(sp => sp.GetRequiredService<DefaultCompanyScopeProvider>()));
        builder.Services.Replace(ServiceDescriptor.Scoped<ICompanyScopeSelector>(sp => sp.GetRequiredService<DefaultCompanyScopeProvider>()));

        var app = builder.Build();
        await app.Services.InitializeQuadaNexDatabaseAsync();

        // Jeton et dossier de la requête ; les refus de l'application deviennent 401, 403 et 422,
        // avec leur message en français pour corps.
        app.Use(async (context, next) =>
        {
            try
            {
                if (Guid.TryParse(context.Request.Headers[CompanyHeader], out var companyId))
                    context.RequestServices.GetRequiredService<ICompanyScopeSelector>().Select(companyId);
                var authorization = context.Request.Headers.Authorization.ToString();
                if (authorization.StartsWith("Bearer ", StringComparison.Ordinal))
                    context.RequestServices.GetRequiredService<SecuritySession>().Token = authorization["Bearer ".Length..];
                await next(context);
            }
            catch (AuthenticationRequiredException ex) { await Refuse(context, StatusCodes.Status401Unauthorized, ex.Message); }
            catch (AccessDeniedException ex) { await Refuse(context, StatusCodes.Status403Forbidden, ex.Message); }
            catch (DomainException ex) { await Refuse(context, StatusCodes.Status422UnprocessableEntity, ex.Message); }
        });

        app.MapGet("api/health", () => Results.Ok());

        app.MapPost("api/rpc/{name}", async (string name, HttpContext context, SecuritySession session, IAccountService accounts) =>
        {
            // Les opérations réservées au poste local ne sont pas au catalogue.
            if (!RpcCatalog.TryGet(name, out var operation))
                return Results.Text($"Opération inconnue ou réservée au poste local : {name}.", statusCode: StatusCodes.Status404NotFound);
            if (RpcCatalog.IsLargeInput(name))
                context.Features.Get<IHttpMaxRequestBodySizeFeature>()!.MaxRequestBodySize = RpcCatalog.LargeInputMaxBytes;
            // Les handlers lisent le compte de la session (dossiers visibles, auteur de l'audit).
            session.Account = await accounts.CurrentAsync(context.RequestAborted);
            var input = await JsonSerializer.DeserializeAsync(context.Request.Body, operation.Input, RpcJson.Options, context.RequestAborted);
            var result = await operation.Invoke(context.RequestServices, input!, context.RequestAborted);
            return Results.Text(JsonSerializer.Serialize(result, operation.Result, RpcJson.Options), "application/json");
        });

        var account = app.MapGroup("api/account");
        account.MapPost("login", (LoginRequest request, IAccountService accounts, CancellationToken ct) => accounts.LoginAsync(request, ct));
        account.MapGet("current", (IAccountService accounts, CancellationToken ct) => accounts.CurrentAsync(ct));
        account.MapPost("logout", (IAccountService accounts, CancellationToken ct) => accounts.LogoutAsync(ct));
        account.MapPost("password", (ChangePasswordRequest request, IAccountService accounts, CancellationToken ct) => accounts.ChangePasswordAsync(request, ct));
        account.MapGet("list", (IAccountService accounts, CancellationToken ct) => accounts.ListAsync(ct));
        account.MapPost("save", (SaveAccountRequest request, IAccountService accounts, CancellationToken ct) => accounts.SaveAsync(request, ct));
        account.MapPost("{id:guid}/reset-password", (Guid id, IAccountService accounts, CancellationToken ct) => accounts.ResetPasswordAsync(id, ct));

        return app;
    }

    private static async Task Refuse(HttpContext context, int status, string message)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/plain; charset=utf-8";
        await context.Response.WriteAsync(message);
    }
}
