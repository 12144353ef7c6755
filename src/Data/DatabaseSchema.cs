using LeftForYou.Models;
using SQLite;

namespace LeftForYou.Data;

public static class DatabaseSchema
{
    /// <summary>
    /// Creates the tables that are missing and seeds the default account categories into an empty
    /// category table.
    /// </summary>
    public static void Initialize(string databasePath)
    {
        using var connection = new SQLiteConnection(databasePath);
        connection.CreateTable<AccountEntry>();
        connection.CreateTable<AccountCategory>();
        connection.CreateTable<AppSetting>();
        connection.CreateTable<GuideStep>();
        connection.CreateTable<PersonContact>();
        connection.CreateTable<GuideDocument>();
        if (connection.Table<AccountCategory>().Count() == 0)
        {
            connection.InsertAll(AccountCategories.Defaults.Select((name, index) => new AccountCategory { Name = name, SortOrder = index }));
        }
    }
}
