// Stands in for the phone's Preferences and SecureStorage: both kept in memory for the run.
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Maui.Storage;

namespace DeviceStub;

sealed class MemoryPreferences : IPreferences
{
    readonly ConcurrentDictionary<string, object> values = new();

    static string Key(string key, string sharedName) => (sharedName ?? "") + "\u0001" + key;

    public bool ContainsKey(string key, string sharedName = null) => values.ContainsKey(Key(key, sharedName));

    public void Remove(string key, string sharedName = null) => values.TryRemove(Key(key, sharedName), out _);

    public void Clear(string sharedName = null)
    {
        foreach (var key in values.Keys.Where(k => k.StartsWith((sharedName ?? "") + "\u0001")))
            values.TryRemove(key, out _);
    }

    /// <summary>
    /// Takes a value of any type; the real Preferences throws NotSupportedException for unsupported
    /// types.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null)
    {
        if (value == null)
            Remove(key, sharedName);
        else
            values[Key(key, sharedName)] = value;
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        if (!values.TryGetValue(Key(key, sharedName), out var value))
            return defaultValue;
        return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}

sealed class MemorySecureStorage : ISecureStorage
{
    readonly ConcurrentDictionary<string, string> values = new();

    public Task<string> GetAsync(string key) => Task.FromResult(values.TryGetValue(key, out var value) ? value : null);

    /// <summary>
    /// Stores a null value; the real SecureStorage throws ArgumentNullException.
    /// </summary>
    public Task SetAsync(string key, string value)
    {
        values[key] = value;
        return Task.CompletedTask;
    }

    public bool Remove(string key) => values.TryRemove(key, out _);

    public void RemoveAll() => values.Clear();
}
