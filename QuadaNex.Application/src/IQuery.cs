namespace QuadaNex.Application;

/// <summary>Marque une requête par le type de son résultat (celui de son handler).</summary>
public interface IQuery<TResult>
{
}
