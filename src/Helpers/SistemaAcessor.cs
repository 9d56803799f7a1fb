/*
 * Turns the number stored for the request into a TiposSistema; a missing request, missing item or
 * value that is not an int counts as absent.
 */
using IXTEREN.Util.DML;
using Microsoft.AspNetCore.Http;

namespace IXTEREN.ApiCommons.Helpers;

/// <summary>
/// Reads the system stored in HttpContext.Items["Sistema"] by SistemaHeaderMiddleware.
/// </summary>
public class SistemaAcessor(IHttpContextAccessor httpContextAccessor) : ISistemaAcessor
{
    public TiposSistema GetSistemaRequest(bool throwException = true)
    {
        if (httpContextAccessor.HttpContext?.Items["Sistema"] is int sistema)
        {
            return (TiposSistema)sistema;
        }

        if (throwException)
        {
            throw new InvalidOperationException("Sistema não informado na requisição.");
        }

        // Reached only with throwException false, and gives the zero value of TiposSistema.
        return default;
    }
}
