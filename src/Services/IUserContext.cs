using IXTEREN.Acesso.DML;

namespace IXTEREN.ApiCommons.Services;

/// <summary>
/// Contract returning the current user as a Usuario.
/// </summary>
public interface IUserContext
{
    Usuario GetCurrentUser();
}
