/*
 * Contract for an HTTP client wrapper covering GET, POST, PATCH, PUT and DELETE in raw-string and
 * deserialized forms. Most calls return the body or typed response together with the status code.
 * The exceptions are the OneOf POST and PutAsyncOctetStream. Most overloads take optional headers,
 * a media type and a proposal number, which AddLogApiContext can also attach before a call.
 */
using System.Net;
using IXTEREN.Padrao.Modelos;
using OneOf;

namespace IXTEREN.ApiCommons.Services;

public interface IApiService
{
    /// <summary>
    /// Returns the service itself so calls chain, as in AddLogApiContext(caller, 10).GetAsync(url).
    /// </summary>
    IApiService AddLogApiContext(string callerInfo, int? numeroProposta);
    Task<(string content, HttpStatusCode statusCode)> GetAsync(string pUrl, Dictionary<string, string>? pHeader = null, bool pThrowIfNotSucessOrNullResponse = false, int pNumeroProposta = 0);
    /// <summary>
    /// The response is nullable, so callers should check it even when the status code is success,
    /// unless the throw flag is set.
    /// </summary>
    Task<(TResponse? response, HttpStatusCode statusCode)> GetAsync<TResponse>(string pUrl, Dictionary<string, string>? pHeader = null, bool pThrowIfNotSucessOrNullResponse = false, int pNumeroProposta = 0);
    Task<(string content, HttpStatusCode statusCode)> PostAsync<TRequest>(string pUrl, TRequest pData, Dictionary<string, string>? pHeader);
    Task<(TResponse? response, HttpStatusCode statusCode)> PostAsync<TRequest, TResponse>(string pUrl, TRequest pData, Dictionary<string, string>? pHeader = null, string pMediaType = "application/json", int pNumeroProposta = 0);
    Task<(TResponse? response, HttpStatusCode statusCode)> PostAsync<TResponse>(string pUrl, Dictionary<string, string>? pHeader = null, string pMediaType = "application/json", int pNumeroProposta = 0, object pClasseJSON = null);
    /// <summary>
    /// Returns either TResponse or ApiErrorResponse&lt;TError&gt;, so callers match on the two
    /// cases instead of reading a status code.
    /// </summary>
    Task<OneOf<TResponse, ApiErrorResponse<TError>>> PostAsync<TRequest, TResponse, TError>(string pUrl, TRequest pClasseJSON, Dictionary<string, string>? pHeader = null, int pNumeroProposta = 0, string pMediaType = "application/json") where TError : class;
    /// <summary>
    /// The proposal number comes first here, which separates this overload from the URL-first ones.
    /// </summary>
    Task<(string content, HttpStatusCode statusCode)> PostAsync(int pNumeroProposta, string pUrl, Dictionary<string, string> pHeader, object pClasseJSON, string pMediaType = "application/json");
    Task<(string content, HttpStatusCode statusCode)> PostAsync(string pUrl, object pClasseJSON);
    Task<(string content, HttpStatusCode statusCode)> PostAsync(string pUrl, Dictionary<string, string>? pHeader = null, string pMediaType = "application/json", int pNumeroProposta = 0);
    Task<(TResponse? response, HttpStatusCode statusCode)> PatchAsync<TRequest, TResponse>(string pURL, TRequest pClasseJSON, Dictionary<string, string>? pHeader = null, string pMediaType = "application/json", int pNumeroProposta = 0);
    Task<(string content, HttpStatusCode statusCode)> PatchAsync(int pNumeroProposta, string pURL, Dictionary<string, string> pHeader, object pClasseJSON, string pMediaType);
    Task<(string content, HttpStatusCode statusCode)> PutAsync(int pNumeroProposta, string pURL, Dictionary<string, string> pHeader, object pClasseJSON, string pMediaType);
    /// <summary>
    /// Returns only the body. The overload below also returns the status code and accepts a
    /// proposal number.
    /// </summary>
    Task<string> PutAsyncOctetStream(string pURL, Dictionary<string, string> pHeader, string pNomeArquivo, byte[] pFileContent);
    Task<(string content, HttpStatusCode statusCode)> PutAsyncOctetStreamAsync(string pURL, Dictionary<string, string> pHeader, string pNomeArquivo, byte[] pFileContent, int pNumeroProposta = 0);
    Task<(TResponse? response, HttpStatusCode statusCode)> DeleteAsync<TResponse>(string pUrl, Dictionary<string, string> pHeader, int pNumeroProposta = 0);
    Task<(string content, HttpStatusCode statusCode)> DeleteAsync(string pUrl, Dictionary<string, string> pHeader, int pNumeroProposta = 0);
}
