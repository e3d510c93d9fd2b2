/*
 * Registers the WPF client's services in the dependency injection container, choosing remote or
 * local implementations from the connection mode. AddWpfServices adds shared singletons first. In
 * Remote mode it then wires an HttpClient through SecurityHttpHandler to RemoteHandlerInvoker.
 * Otherwise it wraps each existing IHandler<,> registration in SessionRenewalDecorator before
 * adding the local invoker and account services. The decoration rewrites only descriptors already
 * in the collection, so handlers must be registered before AddWpfServices runs in local mode.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Local;
using QuadaNex.Client.Wpf.Services.Mail;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.Services.Printing;
using QuadaNex.Client.Wpf.Services.Remote;
using QuadaNex.Client.Wpf.Services.Updates;
using QuadaNex.Client.Wpf.ViewModels;
using QuadaNex.Infrastructure.Security;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf;

internal static class ServiceCollectionExtensions
{
	internal static IServiceCollection AddWpfServices(this IServiceCollection services, ConnectionSettings connection)
	{
		services.AddSingleton<INavigationContext, NavigationContext>();
		services.AddSingleton<ClientAccess>();
		services.AddSingleton<INotificationService, NotificationService>();
		services.AddSingleton<IBusyService, BusyService>();
		services.AddSingleton<IPrintService, PrintService>();
		services.AddSingleton<IMailService, MailService>();
		services.AddSingleton<IMailCoordinator, MailCoordinator>();
		services.AddSingleton<IPrintCoordinator, PrintCoordinator>();
		services.AddSingleton<UpdateCoordinator>();
		services.AddSingleton<IUpdateService, UpdateService>();
		// One SessionRenewal is shared in both modes, built with the session and a description of
		// the "QuadaNex" connection string.
		services.AddSingleton(sp => new SessionRenewal(
			sp,
			sp.GetRequiredService<SecuritySession>(),
			connection.Describe(sp.GetRequiredService<IConfiguration>().GetConnectionString("QuadaNex"))));

		if (connection.Mode == ClientMode.Remote)
		{
			services.AddSingleton<SecurityHttpHandler>();
			// Every request goes through the singleton SecurityHttpHandler, and requests time out
			// after five minutes instead of HttpClient's default of 100 seconds.
			services.AddSingleton(sp => new HttpClient(sp.GetRequiredService<SecurityHttpHandler>())
			{
				BaseAddress = new Uri(connection.ApiBaseUrl),
				Timeout = TimeSpan.FromMinutes(5)
			});
			services.AddSingleton<IHandlerInvoker, RemoteHandlerInvoker>();
			services.AddSingleton<IAccountService, RemoteAccountService>();
		}
		else
		{
			// Decoration happens only in local mode; handler registrations added to the collection
			// after this call stay unwrapped.
			AddSessionRenewalToHandlers(services);
			services.AddSingleton<IHandlerInvoker, LocalHandlerInvoker>();
			services.AddScoped<AccountService>();
			services.AddSingleton<IAccountService, LocalAccountService>();
			services.AddSingleton<IDatabaseBackupService, LocalDatabaseBackupService>();
		}

		// These services use Local implementations in both modes.
		services.AddSingleton<IAuditService, LocalAuditService>();
		services.AddSingleton<ILoanService, LocalLoanService>();
		services.AddSingleton<IHomeLoanService, LocalHomeLoanService>();
		services.AddSingleton<IParametersService, LocalParametersService>();
		services.AddSingleton<IPayslipService, LocalPayslipService>();
		services.AddSingleton<IAbsenceService, LocalAbsenceService>();
		services.AddSingleton<IDeclarationService, LocalDeclarationService>();
		services.AddSingleton<IEmployeeService, LocalEmployeeService>();
		services.AddSingleton<IExerciceService, LocalExerciceService>();
		services.AddSingleton<IWorkspaceService, LocalWorkspaceService>();
		services.AddSingleton<ICompanyBackupService, LocalCompanyBackupService>();
		return services;
	}

	/// <summary>
	/// Replaces every registered query or command handler with a
	/// <see cref="SessionRenewalDecorator{TRequest, TResponse}"/> wrapped around it.
	/// </summary>
	private static void AddSessionRenewalToHandlers(IServiceCollection services)
	{
		// ToArray takes a snapshot because the loop removes and adds descriptors in the same
		// collection it is reading.
		foreach (var descriptor in services
			.Where(d => d.ServiceType.IsGenericType && d.ServiceType.GetGenericTypeDefinition() == typeof(IHandler<,>))
			.ToArray())
		{
			// The decorator is closed over the handler's own type arguments: IHandler<TRequest,
			// TResponse> becomes SessionRenewalDecorator<TRequest, TResponse>.
			var decorator = typeof(SessionRenewalDecorator<,>).MakeGenericType(descriptor.ServiceType.GenericTypeArguments);
			var factory = descriptor.ImplementationFactory;
			var implementation = descriptor.ImplementationType;

			// Such descriptors keep their original registration and get no decorator.
			if (factory is null && implementation is null)
			{
				continue; // an instance registration, not expected here
			}

			services.Remove(descriptor);
			// The replacement keeps the service type and lifetime; the inner handler is built
			// inside the factory, from the original factory or by activating the implementation
			// type, which is not registered on its own.
			services.Add(new ServiceDescriptor(descriptor.ServiceType, provider =>
			{
				var inner = factory is not null ? factory(provider) : ActivatorUtilities.CreateInstance(provider, implementation!);
				// The inner handler is passed as an explicit argument; the decorator's other
				// constructor parameters are resolved from the provider.
				return ActivatorUtilities.CreateInstance(provider, decorator, inner);
			}, descriptor.Lifetime));
		}
	}

	internal static IServiceCollection AddWpfViewModels(this IServiceCollection services)
	{
		services.AddSingleton<AppViewModel>();
		return services;
	}

	internal static IServiceCollection AddWpfViews(this IServiceCollection services)
	{
		return services;
	}
}
