using IXTEREN.ApiCommons.Interfaces;
using IXTEREN.ApiCommons.Models;
using System.Threading;

namespace IXTEREN.ApiCommons.Services;

public static class ApiRequestContextService
{
    /// <summary>
    /// AsyncLocal gives each async flow its own context, which flows into awaited continuations and
    /// tasks started afterwards; a value set inside a child flow does not reach its caller.
    /// </summary>
    private static readonly AsyncLocal<RequestContext> _context = new AsyncLocal<RequestContext>();

    /// <summary>
    /// Returns the same client so the context can be set inline before a call.
    /// </summary>
    static public T AddLogApiContext<T>(this T apiClient, string callerInfo, int? numeroProposta, string usuarioRequest = "") where T : IRefitInterface
    {
        Set(callerInfo, numeroProposta, usuarioRequest);
        return apiClient;
    }

    static public TChannel AddWebServiceContext<TChannel>(this TChannel soapClient, string callerInfo, int? numeroProposta, string usuarioRequest = "") where TChannel : class
    {
        Set(callerInfo, numeroProposta, usuarioRequest);
        return soapClient;
    }

    /// <summary>
    /// Replaces the whole context rather than editing it, so flows that already captured the
    /// earlier object keep it.
    /// </summary>
    public static void Set(string callerInfo, int? numeroProposta, string usuarioRequest = "")
    {
        _context.Value = new RequestContext
        {
            CallerInfo = callerInfo,
            NumeroProposta = numeroProposta,
            Usuario = usuarioRequest
        };
    }

    /// <summary>
    /// Null until Set runs in this flow, and again after Clear.
    /// </summary>
    public static RequestContext? Get()
    {
        return _context.Value;
    }

    public static void Clear()
    {
        _context.Value = null;
    }
}
