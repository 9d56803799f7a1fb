/*
 * Validates a login and password against the access layer and, on success, issues a JWT that lasts
 * fifteen minutes. The token carries the user's code, login, expiry, creation time, machine name,
 * creator and application. The product used for validation is fixed once per instance in the
 * constructor, from the calling system reported by ISistemaAcessor. TokenService builds the token
 * itself, and the response pairs the token with its lifetime in seconds.
 */
using IXTEREN.Acesso.BLL;
using IXTEREN.Acesso.DML.TiposAcesso;
using IXTEREN.ApiCommons.Authentication;
using IXTEREN.ApiCommons.Helpers;
using IXTEREN.ApiCommons.Interfaces;
using IXTEREN.ApiCommons.Models.Configuration;
using IXTEREN.ApiCommons.Models.Request;
using IXTEREN.ApiCommons.Models.Response;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Token.Infraestrutura;
using Microsoft.Extensions.Logging;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using IXTEREN.Util.Tipos;

namespace IXTEREN.ApiCommons.Services
{
    public class GenerateTokenJwtService : IGenerateTokenJwtService, ITransient
    {
        private readonly TipoProduto _produto;
        private readonly ILogger<GenerateTokenJwtService> _logger;

        public GenerateTokenJwtService(ILogger<GenerateTokenJwtService> logger,
                                       Models.Configuration.IAppSettings appSettings,
                                       ISistemaAcessor sistemaAcessor)
        {
            _logger = logger;
            // Maps the calling system to a product: Wallet takes the configured product cast from
            // settings, OnCred maps to OnCred, and any other value falls back to Wallet.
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

        public Task<JwtTokenResponse> GerarTokenJwt(string audiencia, LoginRequest loginRequest, string ipCliente)
        {
            _logger.LogInformation("Gerando token JWT para o usuário {Login}", loginRequest.Login);
            _logger.LogDebug("IP usuário {Login}: {Ip}", loginRequest.Login, ipCliente);

            var now = DateTime.Now;
            // Fifteen minutes from now. The same value feeds the DataExpiracao claim, the token
            // expiry and ExpiresIn, so changing it here changes all three.
            var expires = now.AddMinutes(15);
            var machineName = Environment.MachineName;

            // The password goes through ToSecureString, and the API namespace serves as the
            // audience for validation, with UnknownAudience when none is found. A false result
            // throws MsgErroException carrying the validation message, so no token is built.
            if (!new BoLogin(_produto).ValidarUsuario(ipCliente, loginRequest.Login, loginRequest.Senha.ToSecureString(), ConfigurationHelper.GetApiNamespace() ?? "UnknownAudience", out var usuario, out string mensagemRetorno))
            {
                _logger.LogWarning("Falha na validação do usuário {Login}: {Erro}", loginRequest.Login, mensagemRetorno);
                throw new MsgErroException(mensagemRetorno);
            }

            _logger.LogInformation("Usuário {Login} validado com sucesso", loginRequest.Login);

            var claims = new[]
            {
                new Claim(IxterenClaimTypes.CodigoUsuario, usuario.CodigoUsuario.ToString()),
                new Claim(IxterenClaimTypes.LoginUsuario, usuario.Login),
                new Claim("DataExpiracao", expires.ToString("O")),
                new Claim("CreatedAt", DateTime.Now.ToString("O")),
                new Claim("CreatedOnMachine", machineName),
                new Claim("CreatedBy", loginRequest.Login),
                new Claim("Application", audiencia)
            };

            _logger.LogInformation("Preparando token JWT para o usuário {Login}", loginRequest.Login);
            _logger.LogDebug("Claims do token JWT para o usuário {Login}: {Claims}", loginRequest.Login, string.Join(", ", claims.Select(c => $"{c.Type}={c.Value}")));
            _logger.LogDebug("Expiração do token JWT para o usuário {Login}: {Expires}", loginRequest.Login, expires.ToString("O"));
            _logger.LogDebug("Máquina de criação do token JWT para o usuário {Login}: {MachineName}", loginRequest.Login, machineName);

            var token = TokenService.GenerateJwtToken(audiencia, expires, loginRequest.Login, claims);

            _logger.LogInformation("Token JWT gerado com sucesso para o usuário {Login}", loginRequest.Login);

            return Task.FromResult(new JwtTokenResponse
            {
                AccessToken = token,
                ExpiresIn = (int)(expires - now).TotalSeconds
            });
        }
    }
}
