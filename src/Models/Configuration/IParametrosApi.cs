namespace IXTEREN.ApiCommons.Models.Configuration;

/// <summary>
/// Read-only base URL and key for one API.
/// </summary>
public interface IParametrosApi
{
    string UrlApi { get; }
    string ApiKey { get; }
}
