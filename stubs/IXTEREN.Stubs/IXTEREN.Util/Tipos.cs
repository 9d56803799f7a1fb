// Stand-in for the IXTEREN.Util package (not served by any registry): only the members this library calls.
using System.ComponentModel;
using System.Reflection;
using System.Security;

namespace IXTEREN.Util.Tipos;

public static class TiposExtensions
{
    /// <summary>
    /// Texto do DefaultValueAttribute do valor do enum; o nome do valor quando não há atributo.
    /// </summary>
    public static string ToDefaultValue(this Enum valor) =>
        Atributo<DefaultValueAttribute>(valor)?.Value?.ToString() ?? valor.ToString();

    /// <summary>
    /// Texto do DescriptionAttribute do valor do enum; o nome do valor quando não há atributo.
    /// </summary>
    public static string ToDescription(this Enum valor) =>
        Atributo<DescriptionAttribute>(valor)?.Description ?? valor.ToString();

    public static SecureString ToSecureString(this string texto)
    {
        var seguro = new SecureString();
        foreach (var caractere in texto ?? string.Empty)
        {
            seguro.AppendChar(caractere);
        }
        seguro.MakeReadOnly();
        return seguro;
    }

    private static TAtributo? Atributo<TAtributo>(Enum valor) where TAtributo : Attribute =>
        valor.GetType().GetField(valor.ToString())?.GetCustomAttribute<TAtributo>();
}
