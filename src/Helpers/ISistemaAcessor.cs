using IXTEREN.Util.DML;

namespace IXTEREN.ApiCommons.Helpers;

/// <summary>
/// Contract returning the request's TiposSistema, with a flag controlling throwing.
/// </summary>
public interface ISistemaAcessor
{
    TiposSistema GetSistemaRequest(bool throwException = true);
}
