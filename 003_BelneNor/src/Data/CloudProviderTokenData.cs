/*
 * Holds the tokens for one cloud storage provider and converts them to and from a compact binary
 * form using BinaryReader and BinaryWriter. Serialize writes the provider as an Int16, then the
 * access token, the refresh token, the persistence flag and the expiry seconds. Deserialize reads
 * the same fields in the same order. If the data ends before the expiry field, ExpiresInSeconds is
 * left at 0.
 */
using System.IO;
using SyranexWebAPI.Models;
using CymeNia.UDF;


namespace BelneNor.Data;

public class CloudProviderTokenData
{
    public StorageProviderType StorageProvider { get; set; }
    public string AccessToken { get; set; }
    public string RefreshToken { get; set; }
    public int ExpiresInSeconds { get; set; }
    public bool PersistAcrossSessions { get; set; }

    public CloudProviderTokenData(StorageProviderType storageProvider, string accessToken)
    {
        StorageProvider = storageProvider;
        AccessToken = accessToken;
    }

    public CloudProviderTokenData(StorageProviderType storageProvider, string accessToken, string refreshToken, bool persistAcrossSessions)
        : this(storageProvider, accessToken)
    {
        RefreshToken = refreshToken;
        PersistAcrossSessions = persistAcrossSessions;
    }

    /// <summary>
    /// A null array yields null rather than a token object.
    /// </summary>
    public static CloudProviderTokenData Deserialize(byte[] data)
    {
        if (data == null)
        {
            return null;
        }

        using (var ms = new MemoryStream(data))
        {
            using (var reader = new BinaryReader(ms))
            {
                // Field order must match Serialize exactly, because the binary layout has no field
                // tags.
                var storageProvider = (StorageProviderType)reader.ReadInt16();
                var accessToken = reader.ReadString();
                var refreshToken = reader.ReadString();
                var persistAcrossSessions=reader.ReadBoolean();
                // Data written without the trailing Int32 leaves expiry at 0. Any exception thrown
                // while reading that last field is swallowed.
                var expiresInSeconds = 0;
                try
                {
                    expiresInSeconds = reader.ReadInt32();
                }
                catch
                {

                }
                return new CloudProviderTokenData(storageProvider, accessToken) { RefreshToken = refreshToken,PersistAcrossSessions=persistAcrossSessions,ExpiresInSeconds=expiresInSeconds };
            }
        }
    }

    public byte[] Serialize()
    {
        using (var ms = new MemoryStream())
        {
            using var writer = new BinaryWriter(ms);
            writer.Write((short)this.StorageProvider);
            // Null tokens are written as empty strings, so a round trip turns a null token into ""
            // rather than null.
            writer.Write(this.AccessToken ?? string.Empty);
            writer.Write(this.RefreshToken ?? string.Empty);
            writer.Write(this.PersistAcrossSessions);
            writer.Write(this.ExpiresInSeconds);


            return ms.ToArray();
        }
    }
}
