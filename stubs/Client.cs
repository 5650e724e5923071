// Stand-in for the client's libraries; logs go to the console, preferences stay in memory.
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using UC.Common.Preferences;

namespace UC.Domain.Models
{
    public enum DeviceType { Sip, Pstn }

    public class Device
    {
        public DeviceType DeviceType { get; set; }
    }
}

namespace UC.AddinHost
{
    public interface IAddinHost
    {
        IEnumerable<UC.Domain.Models.Device> Devices { get; }
    }
}

namespace UC.Common.Addin
{
    public abstract class AddinBase
    {
        protected AddinBase(string id, string description) { }

        public abstract Task Load(string cfg);
        public abstract Task Unload();
    }

    public class AddinDescriptionAttribute : Attribute
    {
        public AddinDescriptionAttribute(string id) { }

        public string Description { get; set; }
    }
}

namespace UC.Common.EventArgs
{
    public enum AudioConfigurationChangeKind { DeviceAdded, DeviceRemoved }

    public class AudioConfigurationChangedEventArgs(AudioConfigurationChangeKind changeKind, string deviceId) : System.EventArgs
    {
        public AudioConfigurationChangeKind ChangeKind => changeKind;
        public string DeviceId => deviceId;
    }
}

namespace UC.Common.Extensions
{
    public static class CommonExtensions
    {
        public static List<T> ToListWithNullCheck<T>(this IEnumerable<T> source) => source?.ToList() ?? [];

        public static IEnumerable<T> ToEnumerableWithNullCheck<T>(this IEnumerable<T> source) => source ?? [];

        public static HashSet<T> ToSet<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer = null) => new(source, comparer);

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        // A list is stored as one string, separated by ';'
        public static string[] ToStringArray(this string stored) => stored?.Split([';'], StringSplitOptions.RemoveEmptyEntries) ?? [];

        public static string ToStringArray(this IEnumerable<string> items) => string.Join(";", items);
    }
}

namespace UC.Common.Localization
{
    // No translations here: <1>, <2>... are replaced by the arguments
    public class TranslatedString(string text, object[] args)
    {
        public static explicit operator TranslatedString(string text) => new(text, []);

        public static explicit operator string(TranslatedString value) => value.ToString();

        public override string ToString() =>
            args.Select((arg, i) => (arg, i)).Aggregate(text, (result, a) => result.Replace($"<{a.i + 1}>", $"{a.arg}"));
    }
}

namespace UC.Common.Logging
{
    public static class Logger
    {
        public static void Trace([CallerMemberName] string member = "") => Console.WriteLine($"[TRACE] {member}");
        public static void Debug(string message) => Console.WriteLine($"[DEBUG] {message}");
        public static void Info(string message) => Console.WriteLine($"[INFO] {message}");
        public static void Warning(string message) => Console.WriteLine($"[WARN] {message}");
    }
}

namespace UC.Common.Preferences
{
    public class PreferenceStore : ConcurrentDictionary<string, string>
    {
        public string GetString(string key) => TryGetValue(key, out var value) ? value : null;

        public void SetString(string key, string value) => this[key] = value;
    }
}

namespace Preferences
{
    public static class Preferences
    {
        public static PreferenceStore Default { get; } = new();
        public static Audio Audio { get; } = new();
    }

    public class Audio
    {
        public PrefAudioDeviceInfo[] Headsets { get; set; }
        public PrefAudioDeviceInfo[] Microphones { get; set; }

        public class PrefAudioDeviceInfo
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }
    }
}
