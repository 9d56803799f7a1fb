// Stand-in for the IXTEREN.Util package (not served by any registry): only the members this library calls.
namespace IXTEREN.Util.DML;

public enum TiposSistema
{
    Wallet = 1,
    OnCred = 2
}
