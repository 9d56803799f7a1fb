namespace IXTEREN.ApiCommons.Interfaces;

/// <summary>
/// Endpoint metadata that makes the API key check use the webhook key.
/// </summary>
public interface IWebhookMetadata
{
}
