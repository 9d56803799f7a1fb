/*
 * User code and login as strings, both empty until configured.
 */
namespace IXTEREN.ApiCommons.Models.Configuration;

public class UserSettings : IUserSettings
{
	public string CodigoUsuario { get; set; } = string.Empty;
	public string LoginUsuario { get; set; } = string.Empty;
}
