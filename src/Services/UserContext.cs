/*
 * Looks up the full user record for the current HTTP request from the sub claim of its principal.
 * As in token generation, the product used for the lookup is fixed in the constructor from the
 * calling system: Wallet uses the configured product, OnCred maps to OnCred, and anything else
 * falls back to Wallet.
 */
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.ApiCommons.Helpers;
using IXTEREN.ApiCommons.Models.Configuration;
using IXTEREN.Padrao.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Security.Claims;

namespace IXTEREN.ApiCommons.Services;

public class UserContext : IUserContext, ITransient
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly TipoProduto _produto;
    private readonly ILogger<UserContext> _logger;


    public UserContext(ILogger<UserContext> logger,
                       Models.Configuration.IAppSettings appSettings,
                       IHttpContextAccessor httpContextAccessor,
                       ISistemaAcessor sistemaAcessor)
    {
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;

        var sistemaResult = sistemaAcessor.GetSistemaRequest();
        if (sistemaResult == IXTEREN.Util.DML.TiposSistema.Wallet)
        {
            _produto = (TipoProduto)appSettings.Produto;
        }
        else if (sistemaResult == IXTEREN.Util.DML.TiposSistema.OnCred)
        {
            _produto = TipoProduto.OnCred;
        }
        else
        {
            _produto = TipoProduto.Wallet;
        }
    }

    public Usuario? GetCurrentUser()
    {

        // No HTTP context, no principal or no sub claim all yield null, which callers must treat
        // as an unauthenticated request.
        var login = _httpContextAccessor.HttpContext?.User?.FindFirst("sub")?.Value;
        if (login == null)
        {
            _logger.LogWarning("Usuário não autenticado ou token inválido ao tentar obter o contexto do usuário.");
            _logger.LogDebug("Usuário atual: {User}", _httpContextAccessor.HttpContext?.User?.Identity?.Name ?? "N/A");
            return null;
        }

        _logger.LogDebug("Recuperando informações do usuário para login: {Login} {Produto}", login, _produto);

        // Each call does a fresh lookup with a new BoUsuario for the fixed product, and the result
        // is returned as is.
        return new BoUsuario(_produto).ConsultarUsuario_Login(login);
    }
}
