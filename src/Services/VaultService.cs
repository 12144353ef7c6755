using System.Security.Cryptography;
using System.Text;
using LeftForYou.Data;
using LeftForYou.Models;

namespace LeftForYou.Services;

public sealed class VaultService
{
    private readonly AppDatabase _database;
    private readonly VaultCryptoService _crypto;
    private readonly SessionService _session;

    /// <summary>
    /// Arguments are stored as given, with no null checks.
    /// </summary>
    public VaultService(AppDatabase database, VaultCryptoService crypto, SessionService session)
    {
        _database = database;
        _crypto = crypto;
        _session = session;
    }

    const string SaltKey = "Vault.Salt";
    const string WrappedKeyKey = "Vault.WrappedKey";

    public async Task<bool> IsSetupAsync() => !string.IsNullOrEmpty(await _database.GetSettingAsync(WrappedKeyKey));

    public async Task<string> GetDisplayHintAsync() => HintService.Normalize((await _database.GetProfileAsync()).UnlockHint);

    /// <summary>
    /// Makes a new data key, stores it wrapped under the code and unlocks the session with it. The
    /// code itself is not stored.
    /// </summary>
    public async Task SetupAsync(string code, string confirm, string? hint)
    {
        code = code.Trim();
        if (code.Length == 0)
            throw new InvalidOperationException("Enter an access code.");
        if (!string.Equals(code, confirm.Trim(), StringComparison.Ordinal))
            throw new InvalidOperationException("The two codes do not match.");

        var dataKey = _crypto.NewKey();
        await WrapAsync(code, dataKey);
        var profile = await _database.GetProfileAsync();
        profile.UnlockHint = HintService.Normalize(hint);
        await _database.SaveProfileAsync(profile);
        _session.Unlock(dataKey);
    }

    public async Task<bool> UnlockAsync(string code)
    {
        var salt = await _database.GetSettingAsync(SaltKey);
        var wrapped = await _database.GetSettingAsync(WrappedKeyKey);
        if (string.IsNullOrEmpty(salt) || string.IsNullOrEmpty(wrapped))
            return false;
        try
        {
            var key = _crypto.DeriveKey(code.Trim(), Convert.FromBase64String(salt));
            _session.Unlock(_crypto.Decrypt(key, Convert.FromBase64String(wrapped)));
            return true;
        }
        catch (CryptographicException)
        {
            return false;
        }
    }

    /// <summary>
    /// Wraps the session's data key under a new code, so the secrets stay readable and only the
    /// new code unlocks. A blank code or a locked session changes nothing.
    /// </summary>
    public async Task ApplyUnlockCodeAsync(string? code)
    {
        code = (code ?? string.Empty).Trim();
        if (code.Length == 0 || _session.DataKey is not { } dataKey)
            return;
        await WrapAsync(code, dataKey);
    }

    async Task WrapAsync(string code, byte[] dataKey)
    {
        var salt = _crypto.NewSalt();
        var wrapped = _crypto.Encrypt(_crypto.DeriveKey(code, salt), dataKey);
        await _database.SetSettingAsync(SaltKey, Convert.ToBase64String(salt));
        await _database.SetSettingAsync(WrappedKeyKey, Convert.ToBase64String(wrapped));
    }

    /// <summary>Ciphertext under the session's data key; an empty value stays empty ("not set").</summary>
    public string ProtectValue(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;
        var key = _session.DataKey ?? throw new InvalidOperationException("The guide is locked.");
        return Convert.ToBase64String(_crypto.Encrypt(key, Encoding.UTF8.GetBytes(value)));
    }

    public bool IsProtected(string? value) => !string.IsNullOrEmpty(value);

    /// <summary>Null when the session is locked or the value can't be read with its key.</summary>
    public string? UnprotectValue(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;
        if (_session.DataKey is not { } key)
            return null;
        try
        {
            return Encoding.UTF8.GetString(_crypto.Decrypt(key, Convert.FromBase64String(value)));
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException)
        {
            return null;
        }
    }

    public async Task<bool> HasSecretAsync(string credentialPage) =>
        (await FindCredentialAsync(credentialPage))?.PasswordEncrypted is { Length: > 0 };

    public async Task<VaultCredential> GetCredentialAsync(string credentialPage)
    {
        var account = await FindCredentialAsync(credentialPage) ?? new AccountEntry();
        return new VaultCredential(account.Title, account.WebsiteUrl, UnprotectValue(account.UsernameEncrypted) ?? string.Empty,
            account.Notes, false, account.Id == 0 ? null : account.Id);
    }

    async Task<AccountEntry?> FindCredentialAsync(string credentialPage) =>
        (await _database.GetAccountsAsync()).FirstOrDefault(a => a.CredentialPage == credentialPage);
}

/// <summary>A wizard login as stored; PasswordKeyId is the id of the account that holds it.</summary>
public sealed record VaultCredential(string FacilityName, string Website, string Username, string AccountNotes, bool IsScrambled, int? PasswordKeyId);
