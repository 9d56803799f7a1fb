namespace IXTEREN.ApiCommons.Models.Configuration;

/// <summary>
/// Read-only API key, webhook key and user settings.
/// </summary>
public interface IApiSettings
{
    string ApiKey { get; }
    IUserSettings UserSettings { get; }
    string WebhookApiKey { get; }
}
