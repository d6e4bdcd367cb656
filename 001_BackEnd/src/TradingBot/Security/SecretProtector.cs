/*
 * Encrypts and decrypts strings with AES-GCM, packing each result as Base64 of nonce, tag and
 * ciphertext. Unprotect reverses Protect only under the same protection key.
 */
using System.Security.Cryptography;
using System.Text;

namespace TradingBot.Security;

/// <summary>
/// Authenticated encryption for secrets at rest. The single value stored in the
/// APP_DATA_PROTECTION_KEY env var is SHA-256'd into the AES-256 key used here.
/// </summary>
public sealed class SecretProtector
{
    private readonly byte[] key;

    public SecretProtector(string protectionKey)
    {
        if (string.IsNullOrWhiteSpace(protectionKey))
            throw new InvalidOperationException("APP_DATA_PROTECTION_KEY is required.");
        key = SHA256.HashData(Encoding.UTF8.GetBytes(protectionKey));
    }

    public string Protect(string plaintext)
    {
        ArgumentException.ThrowIfNullOrEmpty(plaintext);
        // A fresh random 12-byte nonce on each call means the same plaintext gives a different
        // output each time.
        var iv = RandomNumberGenerator.GetBytes(12);
        var bytes = Encoding.UTF8.GetBytes(plaintext);
        var cipher = new byte[bytes.Length];
        var tag = new byte[16];
        using var aes = new AesGcm(key, 16);
        aes.Encrypt(iv, bytes, cipher, tag);
        // The layout is nonce(12) | tag(16) | ciphertext. For example, "abc" gives 3 + 28 = 31
        // bytes, which Base64 encodes as 44 characters.
        var payload = new byte[iv.Length + tag.Length + cipher.Length];
        Buffer.BlockCopy(iv, 0, payload, 0, iv.Length);
        Buffer.BlockCopy(tag, 0, payload, iv.Length, tag.Length);
        Buffer.BlockCopy(cipher, 0, payload, iv.Length + tag.Length, cipher.Length);
        return Convert.ToBase64String(payload);
    }

    public string Unprotect(string protectedValue)
    {
        ArgumentException.ThrowIfNullOrEmpty(protectedValue);
        var payload = Convert.FromBase64String(protectedValue);
        // 28 bytes is nonce plus tag, the smallest possible payload.
        if (payload.Length < 28)
            throw new CryptographicException("Invalid protected payload.");
        var iv = payload.AsSpan(0, 12);
        var tag = payload.AsSpan(12, 16);
        var cipher = payload.AsSpan(28);
        var plain = new byte[cipher.Length];
        using var aes = new AesGcm(key, 16);
        // Throws a CryptographicException if the tag does not match, as with a different key or
        // altered bytes.
        aes.Decrypt(iv, cipher, tag, plain);
        return Encoding.UTF8.GetString(plain);
    }
}
