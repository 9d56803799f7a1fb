// Stand-in for the IXTEREN.Padrao package (not served by any registry): only the members this library calls.
using System.Net;

namespace IXTEREN.Padrao.Modelos;

public class OutputErrorApi
{
    public string? Mensagem { get; set; }
    public string? StackTrace { get; set; }
    public string? TipoExcecao { get; set; }
    public string? Fase { get; set; }
    public string? ApiParceiro { get; set; }
    public List<string>? Detalhes { get; set; }
}

/// <summary>
/// Resposta sem sucesso de uma API: o status, o corpo lido como TError quando possível e o texto cru.
/// </summary>
public class ApiErrorResponse<TError>
{
    public HttpStatusCode StatusCode { get; set; }
    public TError? Data { get; set; }
    public string? Response { get; set; }
}
