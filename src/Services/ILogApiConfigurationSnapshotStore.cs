/*
 * Contract for loading a Log API configuration snapshot by scope and saving one; loading may
 * return null when no snapshot is available.
 */
using IXTEREN.Logs.Models;
using System.Threading;
using System.Threading.Tasks;

namespace IXTEREN.ApiCommons.Services;

public interface ILogApiConfigurationSnapshotStore
{
    Task<LogApiConfigurationSnapshot?> LoadAsync(
        string scope,
        CancellationToken cancellationToken);

    Task SaveAsync(
        LogApiConfigurationSnapshot snapshot,
        CancellationToken cancellationToken);
}
