using System.Reflection;

namespace IXTEREN.ApiCommons.Helpers;

public static class ConfigurationHelper
{
    /// <summary>
    /// The entry assembly's name, used as the API namespace and token audience; null when there is
    /// no entry assembly.
    /// </summary>
    public static string? GetApiNamespace() => Assembly.GetEntryAssembly()?.GetName().Name;
}
