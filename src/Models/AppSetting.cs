/*
 * Stores app settings as string key/value rows; Key is the primary key, so each key has at most
 * one row and there is no auto-numbered Id.
 */
using System.Runtime.CompilerServices;
using SQLite;

namespace LeftForYou.Models;

[Table("AppSettings")]
public sealed class AppSetting
{
    string _key = string.Empty;

    [PrimaryKey]
    public string Key
    {
        get => _key;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _key = value;
    }

    string _value = string.Empty;

    public string Value
    {
        get => _value;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => _value = value;
    }
}
