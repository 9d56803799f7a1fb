/*
 * Contract for reporting, asynchronously and with cancellation, the configuration status that has
 * been applied for a given scope.
 */
using IXTEREN.Logs.Models;
using System.Threading;
using System.Threading.Tasks;

namespace IXTEREN.ApiCommons.Services;

public interface ILogApiAppliedStateReporter
{
    Task ReportAppliedStateAsync(
        string scope,
        LogApiConfigurationStatus status,
        CancellationToken cancellationToken);
}
