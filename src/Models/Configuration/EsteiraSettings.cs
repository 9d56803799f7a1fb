namespace IXTEREN.ApiCommons.Models.Configuration;

/// <summary>
/// Section for the processing pipeline settings; it has no settings of its own yet.
/// </summary>
public class EsteiraSettings
{
}
