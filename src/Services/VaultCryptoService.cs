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
    /// <summary>
    /// There are 32 key bytes for AES-256, and 12-byte nonce and 16-byte tag sizes for GCM.
    /// </summary>
    const int Iterations = 210_000;
}
