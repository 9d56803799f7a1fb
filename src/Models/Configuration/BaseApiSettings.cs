/*
 * Holds the API and webhook keys and the user settings, exposing UserSettings through
 * IApiSettings.
 */
namespace IXTEREN.ApiCommons.Models.Configuration;

public class BaseApiSettings : IApiSettings
{
	public string ApiKey { get; set; } = string.Empty;
	public string WebhookApiKey { get; set; } = string.Empty;
	public UserSettings UserSettings { get; set; } = new();

	IUserSettings IApiSettings.UserSettings => UserSettings;
}
