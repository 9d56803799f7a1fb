using Refit;

namespace IXTEREN.ApiCommons.Interfaces;

/// <summary>
/// Exposes a Refit client; out variance allows assigning to a base-typed interface.
/// </summary>
public interface IRefitService<out TApi>
    where TApi : class, IRefitInterface
{
    TApi ClientApi { get; }
}
