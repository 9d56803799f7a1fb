// Stand-in for the JD.BPOPadrao package (not served by any registry): only the members this library calls.
namespace JD.BPOPadrao.DML.Tipos;

public enum TipoAcaoProcessoEsteira
{
    PararFluxo = 0,
    EstagiarEProcessarSucesso
}
