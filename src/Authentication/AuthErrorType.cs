/*
 * Lists the ways bearer authentication can fail. The authentication handler builds the Code and
 * Message of its 401 error body from each member's DefaultValue and Description.
 */
using System.ComponentModel;
using IXTEREN.Util.Tipos;

namespace IXTEREN.ApiCommons.Authentication;

public enum AuthErrorType
{
    [DefaultValue("missing_authorization")]
    [Description("Cabecalho Authorization ausente.")]
    MissingAuthorization,

    [DefaultValue("invalid_authorization")]
    [Description("Cabecalho Authorization invalido.")]
    InvalidAuthorization,

    [DefaultValue("invalid_token")]
    [Description("Token invalido.")]
    InvalidToken,

    [DefaultValue("invalid_claims")]
    [Description("Token sem claims.")]
    InvalidClaims
}
