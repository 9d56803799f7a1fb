namespace IXTEREN.ApiCommons.Interfaces;

/// <summary>
/// Endpoint metadata that lets callers outside the loopback reach the endpoint.
/// </summary>
public interface IAllowExternalAccessMetadata
{
}
