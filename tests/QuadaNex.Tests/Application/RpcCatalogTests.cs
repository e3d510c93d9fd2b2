/*
 * The test collects every IHandler<,> that AddApplicationServices registers and checks that
 * RpcCatalog finds each one by its input type name, with the same input and result types. The
 * backup and restore commands must have no entry, and the final count stops the catalog from
 * holding addresses with no handler.
 */
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Rpc;

namespace QuadaNex.Tests.Application;

public class RpcCatalogTests
{
    [Fact]
    public void Every_registered_handler_is_addressed_by_its_input_name_except_the_local_only_ones()
    {
        var handlers = new ServiceCollection().AddApplicationServices()
            .Select(d => d.ServiceType)
            .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IHandler<,>))
            .ToList();
        // These two commands must be absent from the catalog; every other input must be present.
        Type[] localOnly = [typeof(BackupDatabaseCommand), typeof(RestoreDatabaseCommand)];

        foreach (var handler in handlers)
        {
            // The first generic argument is the input type and the second is the result type.
            var (input, result) = (handler.GenericTypeArguments[0], handler.GenericTypeArguments[1]);
            if (localOnly.Contains(input))
            {
                // The input type name is passed as the message, so a failure names the type that
                // caused it.
                Assert.False(RpcCatalog.TryGet(input.Name, out _), input.Name);
                continue;
            }
            Assert.True(RpcCatalog.TryGet(input.Name, out var operation), input.Name);
            Assert.Equal(input, operation.Input);
            Assert.Equal(result, operation.Result);
        }

        // Et rien d'autre : une adresse sans handler enregistré échouerait à l'appel.
        Assert.Equal(handlers.Count - localOnly.Length, RpcCatalog.All.Count);
    }
}
