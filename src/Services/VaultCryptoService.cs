/*
 * Derives and generates keys and seals byte arrays with AES-GCM. Encrypt packs nonce, ciphertext
 * and tag into one array, and Decrypt splits that array apart again.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace LeftForYou.Services;

/// <summary>
/// AES-256-GCM + PBKDF2 for portable vault packages.
/// </summary>
public sealed class VaultCryptoService
{
    const int SaltSize = 16;
    const int KeySize = 32;
    const int NonceSize = 12;
    const int TagSize = 16;
    const int Iterations = 210_000;

    public byte[] NewSalt() => RandomNumberGenerator.GetBytes(SaltSize);

    public byte[] NewKey() => RandomNumberGenerator.GetBytes(KeySize);

    /// <summary>
    /// PBKDF2 with SHA-256 over 210,000 iterations yields a 32-byte key; the same code and salt
    /// always give the same key.
    /// </summary>
    public byte[] DeriveKey(string code, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(code, salt, Iterations, HashAlgorithmName.SHA256, KeySize);

    /// <summary>Returns nonce, ciphertext and tag in one array.</summary>
    public byte[] Encrypt(byte[] key, byte[] plaintext)
    {
        // Layout example: 100 plaintext bytes give a 128-byte result, with the nonce at 0–11,
        // ciphertext at 12–111 and the tag at 112–127.
        var result = new byte[NonceSize + plaintext.Length + TagSize];
        var nonce = result.AsSpan(0, NonceSize);
        // A fresh random nonce on each call, so encrypting the same data twice gives different
        // output.
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(key, TagSize);
        aes.Encrypt(nonce, plaintext, result.AsSpan(NonceSize, plaintext.Length), result.AsSpan(NonceSize + plaintext.Length));
        return result;
    }

    /// <summary>Throws a CryptographicException when the key is wrong or the data was changed.</summary>
    public byte[] Decrypt(byte[] key, byte[] payload)
    {
        // Anything under 28 bytes cannot hold a nonce and tag; exactly 28 bytes decrypts to an
        // empty array.
        if (payload.Length < NonceSize + TagSize)
            throw new CryptographicException("The data is too short.");
        var length = payload.Length - NonceSize - TagSize;
        var plaintext = new byte[length];
        using var aes = new AesGcm(key, TagSize);
        aes.Decrypt(payload.AsSpan(0, NonceSize), payload.AsSpan(NonceSize, length), payload.AsSpan(NonceSize + length), plaintext);
        return plaintext;
    }
}
