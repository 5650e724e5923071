/*
 * Watches the platform audio capability for configuration changes and, when a device is added,
 * asks the user whether to use it. Load subscribes the change handler and Unload removes it. Each
 * event is handed to the thread pool, where ReloadAudio runs one at a time under an async lock.
 * ReloadAudio stops unless a SIP device exists and the event named an added device, then checks
 * headsets and then microphones. For each kind, a Yes puts the device first in the preferred list,
 * while a No records its id in a per-kind ignore list so that kind is not offered again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using UC.AddinHost;
using UC.Common;
using UC.Common.Addin;
using UC.Common.EventArgs;
using UC.Common.Extensions;
using UC.Common.Localization;
using UC.Common.Logging;
using UC.Common.Platform;
using UC.Common.Preferences;
using UC.Domain.Models;
using Logger = UC.Common.Logging.Logger;

namespace Addin.AudioConfiguration
{
    /// <summary>
    /// Addin for handling changes in audio configuration. Offers to use a newly attached audio device
    /// </summary>
    [AddinDescription(AddinId, Description = AddinDescription)]
    public class AudioConfigurationAddin : AddinBase
    {
        private const string AddinId = nameof(AudioConfigurationAddin);
        private const string AddinDescription = "Audio configuration addin";

        private readonly IAddinHost _addinHost;
        private readonly IAudioCapability _audioCap;
        /// <summary>
        /// Keeps ReloadAudio runs from overlapping when change events arrive close together, so
        /// dialogs and preference writes happen one after another.
        /// </summary>
        private readonly AsyncLock _overlappedLock = new AsyncLock();

        public AudioConfigurationAddin(IAddinHost addinHost) : base(AddinId, AddinDescription)
        {
            _addinHost = addinHost;
            // Load and Unload test this for null before touching the event, so a platform without
            // an audio capability simply gets no handling.
            _audioCap = (IAudioCapability) Platform.Current.GetCapability(PlatformCapabilityKind.Audio);
        }

        public override Task Load(string cfg)
        {
            if (_audioCap != null)
            {
                _audioCap.ConfigurationChanged += CapOnConfigurationChanged;
            }

            return Task.CompletedTask;
        }

        public override Task Unload()
        {
            if (_audioCap != null)
            {
                _audioCap.ConfigurationChanged -= CapOnConfigurationChanged;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The getter and setter choose which preferred-device list is read and written back, and
        /// ignorePrefKey names the stored list of ids the user declined for this kind.
        /// </summary>
        private async Task HandleDeviceAttached(AudioDeviceKind audioDeviceKind, Func<Preferences.Audio.PrefAudioDeviceInfo[]> getter, Action<Preferences.Audio.PrefAudioDeviceInfo[]> setter, string ignorePrefKey, string addedDeviceId)
        {
            var prefDevices = getter().ToListWithNullCheck();
            // Nothing is offered when the preferred list is empty, because this method only ever
            // adds to an existing list.
            if (!prefDevices.Any())
            {
                Logger.Info("No audio devices configured. Audio configuration won't be changed");
                return;
            }

            // A device qualifies only if it is active, of the requested kind, matches
            // addedDeviceId, and is not already listed, all compared case-insensitively. An added
            // id "ABC" with "abc" already in preferences finds nothing.
            var ids = prefDevices.Select(s => s.Id).ToSet(StringComparer.OrdinalIgnoreCase);
            var newDevice = _audioCap
            .EnumerateDevices(ActiveState.Active, audioDeviceKind)
            .FirstOrDefault(f => !ids.Contains(f.EquipmentId) && f.EquipmentId.Equals(addedDeviceId, StringComparison.OrdinalIgnoreCase));
            if (newDevice == null)
            {
                Logger.Info("No new devices found. Audio configuration won't be changed");
                return;
            }

            var ignoredPrefDevices = Preferences.Preferences.Default.GetString(ignorePrefKey).ToStringArray().ToSet();
            if (ignoredPrefDevices.Contains(newDevice.EquipmentId))
            {
                Logger.Info("The device has been ignored already. Audio configuration won't be changed");
                return;
            }

            var ans = await Platform.Current.ShowQuestionDialog(
            (string)(TranslatedString)"New audio device",
            (string)new TranslatedString("New audio device attached: <1>. Do you want to use it?", new object[] {newDevice.Name}),
            DialogStyle.YesNo);

            if (ans == DialogResult.Yes)
            {
                Logger.Info($"Added audio device: {newDevice.Name} ({newDevice.EquipmentId})");
                // Inserting at index 0 makes the new device the top preference, and the setter
                // then writes the whole array back.
                prefDevices.Insert(0,
                new Preferences.Audio.PrefAudioDeviceInfo {Id = newDevice.EquipmentId, Name = newDevice.Name});
                setter(prefDevices.ToArray());
            }
            else
            {
                Logger.Info("User rejected adding the device. Audio configuration won't be changed");
                // Add returns false when the id is already present, so the preference is rewritten
                // only when the set actually grew.
                if (ignoredPrefDevices.Add(newDevice.EquipmentId))
                {
                    Preferences.Preferences.Default.SetString(ignorePrefKey, ignoredPrefDevices.ToStringArray());
                }
            }
        }

        private async Task ReloadAudio(string addedDeviceId = null)
        {
            Logger.Trace();
            
            using (await _overlappedLock.LockAsync())
            {
                // All is true for an empty sequence, so having no devices at all also ends the run
                // here.
                if (_addinHost.Devices.ToEnumerableWithNullCheck().All(a => a.DeviceType != DeviceType.Sip))
                {
                    Logger.Warning("No SIP devices found. Audio configuration won't be changed");
                    return;
                }

                // Removals and other changes arrive with a null id, which is set in
                // CapOnConfigurationChanged.
                if (addedDeviceId.IsNullOrEmpty())
                {
                    Logger.Debug("Device is removed or etc. Audio configuration won't be changed");
                    return;
                }
                
                // Headsets are checked before microphones, so one id that enumerates as both kinds
                // can produce two dialogs in turn.
                await HandleDeviceAttached(AudioDeviceKind.Headset, () => Preferences.Preferences.Audio.Headsets,
                    (set) => Preferences.Preferences.Audio.Headsets = set,
                    "Audio.IgnoredHeadsets", addedDeviceId);
                await HandleDeviceAttached(AudioDeviceKind.Microphone, () => Preferences.Preferences.Audio.Microphones,
                    (set) => Preferences.Preferences.Audio.Microphones = set,
                    "Audio.IgnoredMicrophones", addedDeviceId);
            }
        }

        private void CapOnConfigurationChanged(object sender, AudioConfigurationChangedEventArgs e)
        {
            // The event handler returns at once and the work, including the dialog wait, runs on
            // the thread pool. Only DeviceAdded events pass their device id on.
            Task.Run(() => ReloadAudio(e.ChangeKind == AudioConfigurationChangeKind.DeviceAdded ? e.DeviceId : null));
        }
    }
}
