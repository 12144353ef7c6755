using LeftForYou.Data;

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
}
