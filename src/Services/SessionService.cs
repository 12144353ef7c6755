/*
 * Holds the data key for the session; having a key is what unlocked means, and locking editing
 * discards the key.
 */
using System.Runtime.CompilerServices;

namespace LeftForYou.Services;

public sealed class SessionService
{
    bool _editingLocked;
    byte[]? _dataKey;

    public bool IsUnlocked
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => _dataKey is not null;
    }

    public bool EditingLocked
    {
        get => _editingLocked;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            // Setting false does not bring back a discarded key; only Unlock does.
            _editingLocked = value;
            if (value)
                _dataKey = null;
        }
    }

    public byte[]? DataKey
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => _dataKey;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Unlock(byte[] dataKey)
    {
        // Keeps the caller's array reference, so later changes to that array show through DataKey.
        _dataKey = dataKey;
        _editingLocked = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Lock()
    {
        EditingLocked = true;
        _dataKey = null;
    }
}
