/*
 * Checks signed license codes made of three dot-separated parts: a fixed prefix, a base64url JSON
 * claims payload, and an ECDSA SHA-256 signature over that payload. The constructor loads any
 * previously saved code from disk. TryActivate verifies a new code, saves it through a temporary
 * file and raises Changed. IsActive re-checks the time window against the current clock on every
 * read. Shared builds one instance from an embedded public key and a license file under the local
 * application data folder.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace Dradetix
{
    public sealed class LicenseManager
    {
        private sealed record Claims(string Product, string LicenseId, DateTimeOffset IssuedAt,
            DateTimeOffset ExpiresAt);
        private readonly string _path;
        private readonly string _publicKey;
        private Claims? _claims;

        public event EventHandler? Changed;
        /// <summary>
        /// IssuedAt may be up to five minutes in the future to allow for clock skew. Because expiry
        /// is evaluated on each read, this can turn false without Changed firing.
        /// </summary>
        public bool IsActive => _claims is not null &&
            _claims.IssuedAt <= DateTimeOffset.UtcNow.AddMinutes(5) &&
            _claims.ExpiresAt > DateTimeOffset.UtcNow;
        public DateTimeOffset? ExpiresAt => _claims?.ExpiresAt;

        public LicenseManager(string path, string publicKey)
        {
            _path = path;
            _publicKey = publicKey;
            // A missing or unreadable file leaves _claims null, and so does an invalid code, since
            // Verify returns null.
            try { if (File.Exists(path)) _claims = Verify(File.ReadAllText(path)); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }

        public bool TryActivate(string code, out string error)
        {
            Claims? claims = Verify(code.Trim());
            if (claims is null) { error = "invalidCode"; return false; }
            if (claims.ExpiresAt <= DateTimeOffset.UtcNow) { error = "expiredCode"; return false; }
            if (claims.IssuedAt > DateTimeOffset.UtcNow.AddMinutes(5)) { error = "invalidCode"; return false; }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
                // Writing to a .tmp file first and then moving it over the target means a failed
                // write leaves the previously saved license untouched.
                File.WriteAllText(_path + ".tmp", code.Trim());
                File.Move(_path + ".tmp", _path, true);
                // _claims is replaced only after the file is saved, so on a save failure memory
                // and disk still agree.
                _claims = claims;
                Changed?.Invoke(this, EventArgs.Empty);
                error = "";
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                error = "saveLicenseError"; return false;
            }
        }

        private Claims? Verify(string code)
        {
            try
            {
                // Oversized input is rejected before any decoding or cryptography.
                if (code.Length > 4096) return null;
                var parts = code.Trim().Split('.');
                if (parts.Length != 3 || parts[0] != "DRADETIX1") return null;
                byte[] payload = Decode(parts[1]);
                using var ecdsa = ECDsa.Create();
                ecdsa.ImportFromPem(_publicKey);
                // The signature is checked over the raw payload bytes before the JSON is parsed.
                if (!ecdsa.VerifyData(payload, Decode(parts[2]), HashAlgorithmName.SHA256)) return null;
                var claims = JsonSerializer.Deserialize<Claims>(payload,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                // The product must match, the license id must parse as a GUID, and the lifetime
                // must be positive and at most twelve months plus one minute. For example, an
                // expiry of issue time plus twelve months plus 30 seconds passes, while plus two
                // minutes fails.
                return claims is { Product: "dradetix-pro" } &&
                    Guid.TryParse(claims.LicenseId, out _) &&
                    claims.ExpiresAt > claims.IssuedAt &&
                    claims.ExpiresAt <= claims.IssuedAt.AddMonths(12).AddMinutes(1) ? claims : null;
            }
            catch (Exception ex) when (ex is FormatException or JsonException or CryptographicException or ArgumentException)
            { return null; }
        }

        /// <summary>
        /// Converts base64url to standard base64 by mapping '-' to '+' and '_' to '/', then pads
        /// with '=' to a multiple of four. For example, a 10-character value gets (4-2)%4=2 padding
        /// characters, and a 12-character value gets none.
        /// </summary>
        private static byte[] Decode(string value) =>
            Convert.FromBase64String(value.Replace('-', '+').Replace('_', '/') + new string('=', (4 - value.Length % 4) % 4));
        public static LicenseManager Shared { get; } = CreateDefault();
        private static LicenseManager CreateDefault()
        {
            using Stream stream = typeof(App).Assembly.GetManifestResourceStream("Dradetix.Assets.license-public.pem")!;
            using var reader = new StreamReader(stream);
            return new LicenseManager(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Dradetix", "license.txt"), reader.ReadToEnd());
        }
    }
}
