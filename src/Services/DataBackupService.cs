using LeftForYou.Data;
using LeftForYou.Models;
using Microsoft.Maui.Storage;

namespace LeftForYou.Services;

/// <summary>
/// Holds the database used to build the local backup zip.
/// </summary>
public sealed class DataBackupService
{
    private readonly AppDatabase _database;

    public DataBackupService(AppDatabase database)
    {
        _database = database;
    }
}
