namespace IXTEREN.ApiCommons.Interfaces;

/// <summary>
/// Marks a Refit API interface, so request context helpers can be chained on its clients.
/// </summary>
public interface IRefitInterface
{
}
