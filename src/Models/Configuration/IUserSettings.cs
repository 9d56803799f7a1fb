namespace IXTEREN.ApiCommons.Models.Configuration;

/// <summary>
/// Read-only user code and login strings.
/// </summary>
public interface IUserSettings
{
    string CodigoUsuario { get; }
    string LoginUsuario { get; }
}
