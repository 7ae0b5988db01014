/*
 * Keeps one StoredSession in a file as UTF-8 JSON, encrypted with Windows DPAPI for the current
 * user, so only that Windows account can decrypt it. Load, Save and Clear all use the same path,
 * and each one swallows its own errors.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MibeNix.Services;

public sealed class SessionStore
{
    static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    readonly string _path = Zweitfenster.Datei("session.dat");

    public StoredSession? Load()
    {
        try
        {
            if (!File.Exists(_path)) return null;
            var bytes = ProtectedData.Unprotect(File.ReadAllBytes(_path), null, DataProtectionScope.CurrentUser);
            return JsonSerializer.Deserialize<StoredSession>(Encoding.UTF8.GetString(bytes), JsonOptions);
        }
        catch
        {
            // Any failure here deletes the file, whether it is a read error, bytes from another
            // account or invalid JSON. The next Load then finds nothing instead of failing the
            // same way again.
            Clear();
            return null;
        }
    }

    public void Save(StoredSession session)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(session, JsonOptions));
            var protect = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);
            File.WriteAllBytes(_path, protect);
        }
        catch
        {
            // Credentials persistence failure should not prevent UI use.
        }
    }

    public void Clear()
    {
        try
        {
            if (File.Exists(_path)) File.Delete(_path);
        }
        catch
        {
            // Ignore cleanup failures.
        }
    }
}
