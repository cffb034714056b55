namespace SyranexWebAPI.Models;

/// <summary>
/// Answer of a file service's ping: when it answered and which provider it speaks for.
/// </summary>
public class PingModel
{
    public DateTime DateTime { get; set; }

    public string StorageProviderType { get; set; }
}
