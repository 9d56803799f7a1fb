// Stand-in for the IXTEREN.Padrao package (not served by any registry): only the members this library calls.
using FluentValidation;

namespace IXTEREN.Padrao.Validators;

public static class SeverityExtensions
{
    public static string ToPtBr(this Severity severidade) => severidade switch
    {
        Severity.Error => "erro",
        Severity.Warning => "aviso",
        _ => "informação"
    };
}
