namespace IXTEREN.ApiCommons.Models.Configuration;

/// <summary>
/// Adds Licence, ApiSettings, EsteiraSettings and a settable UserSettings to the two base settings
/// interfaces.
/// </summary>
public interface IAppSettings : IXTEREN.Padrao.Interfaces.IAppSettings, IXTEREN.Padrao.Interfaces.IConfigAmbiente
{
    string Licence { get; }
    BaseApiSettings ApiSettings { get; }
    EsteiraSettings EsteiraSettings { get; }
    UserSettings UserSettings { get; set; }
}
