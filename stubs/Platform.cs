// Stand-in for the client's platform layer; AudioCapability stands in for the system's audio devices.
using System.Collections.Concurrent;
using UC.Common.EventArgs;

namespace UC.Common.Platform;

public enum PlatformCapabilityKind { Audio }
public enum DialogStyle { YesNo }
public enum DialogResult { Yes, No }
public enum ActiveState { Active, Inactive }
public enum AudioDeviceKind { Headset, Microphone }

public abstract class Platform
{
    public static Platform Current { get; set; }

    public abstract object GetCapability(PlatformCapabilityKind kind);

    public abstract Task<DialogResult> ShowQuestionDialog(string caption, string text, DialogStyle style);
}

public class AudioDevice(string equipmentId, string name, AudioDeviceKind kind, ActiveState state)
{
    public string EquipmentId => equipmentId;
    public string Name => name;
    public AudioDeviceKind Kind => kind;
    public ActiveState State => state;
}

public interface IAudioCapability
{
    event EventHandler<AudioConfigurationChangedEventArgs> ConfigurationChanged;

    IEnumerable<AudioDevice> EnumerateDevices(ActiveState state, AudioDeviceKind kind);
}

public class AudioCapability : IAudioCapability
{
    private readonly ConcurrentDictionary<string, AudioDevice> _devices = new();

    public event EventHandler<AudioConfigurationChangedEventArgs> ConfigurationChanged;

    public IEnumerable<AudioDevice> EnumerateDevices(ActiveState state, AudioDeviceKind kind) =>
        _devices.Values.Where(d => d.State == state && d.Kind == kind);

    public void Attach(string id, string name, AudioDeviceKind kind)
    {
        _devices[id] = new(id, name, kind, ActiveState.Active);
        Raise(AudioConfigurationChangeKind.DeviceAdded, id);
    }

    public void Remove(string id)
    {
        _devices.TryRemove(id, out _);
        Raise(AudioConfigurationChangeKind.DeviceRemoved, id);
    }

    private void Raise(AudioConfigurationChangeKind kind, string id) =>
        ConfigurationChanged?.Invoke(this, new(kind, id));
}
