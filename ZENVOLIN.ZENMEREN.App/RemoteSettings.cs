namespace ZENVOLIN.ZENMEREN.App;

/// <summary>
/// Settings loading from appsettings.json
/// </summary>
internal class RemoteSettings
{
    /// <summary>
    /// Base address for token discovery and token requests.
    /// </summary>
    public string AuthorityUrl { get; set; }
    /// <summary>
    /// Base address for FormProcess calls.
    /// </summary>
    public string FormApiUrl { get; set; }
}
