/*
 * Keeps six groups of player settings, each stored as its own JSON file under settings/, and
 * pushes them into the engine, localisation, audio mixer, cursor and quality systems.
 * LoadAndApplyAll runs one load coroutine per group in a fixed order. Each coroutine reads its
 * file through SaveLoad, falls back to reset defaults when the read or parse fails, stores the
 * result in the matching field, then runs that group's Apply method. Set methods change a field
 * and, where they touch the engine, apply it at once; writing to disk happens only through the
 * Save methods or an explicit save flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Valrovel.Data;
using Valrovel.View;
using Ixrevio.Utility.Quality;
using InControl;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using PostProcessLayer = UnityEngine.Rendering.PostProcessing.PostProcessLayer;
using Screen = UnityEngine.Screen;

namespace Valrovel.View
{
    /// <summary>
    /// One instance holds all six groups; the public fields are the live values that every Set
    /// method edits and every Save method writes.
    /// </summary>
    [ExecuteInEditMode]
    public class UserSettings : MonoBehaviour
    {
        /// <summary>
        /// Each group's file path is built from this format, so the general group lives at
        /// settings/general.json and the keyboard-and-mouse group at settings/kbam.json.
        /// </summary>
        private const string SettingsStringFormat = "settings/{0}.json";
        private const string GeneralFilename = "general";
        private const string ControllerFilename = "controller";
        private const string KbamFilename = "kbam";
        private const string AudioFilename = "audio";
        private const string DisplayFilename = "display";
        private const string GraphicsFilename = "graphics";

        /// <summary>
        /// Live settings objects. LoadAndApply replaces each one wholesale, and most Apply and Set
        /// methods read or write these fields directly, so they assume the group has been loaded.
        /// </summary>
        public General general;
        public Controller controller;
        public Kbam kbam;
        public Audio audio;
        public Display display;
        public Graphics graphics;

        /// <summary>
        /// Load settings from file and apply them.
        /// </summary>
        public IEnumerator LoadAndApplyAll()
        {
            // Each yield waits for the previous group to finish loading and applying, so the
            // groups are applied strictly in this order.
            yield return StartCoroutine(LoadAndApply<General>(GeneralFilename, s => general = s));
            yield return StartCoroutine(LoadAndApply<Controller>(ControllerFilename, s => controller = s));
            yield return StartCoroutine(LoadAndApply<Kbam>(KbamFilename, s => kbam = s));
            yield return StartCoroutine(LoadAndApply<Audio>(AudioFilename, s => audio = s));
            yield return StartCoroutine(LoadAndApply<Display>(DisplayFilename, s => display = s));
            yield return StartCoroutine(LoadAndApply<Graphics>(GraphicsFilename, s => graphics = s));

            // Subscribes only after every group is loaded, so a source switch that recomputes the
            // cursor lock sees loaded kbam and display values. Each call to this method adds
            // another subscription.
            MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.OnSourceSwitched += UpdateMouseLock;
        }

        /// <summary>
        /// A new settings object is built on every access. Replace makes the deserialiser put in
        /// new collections, such as the bindings dictionary, instead of adding to the ones the
        /// field initialisers create.
        /// </summary>
        private static JsonSerializerSettings DeserializeSettings => new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            PreserveReferencesHandling = PreserveReferencesHandling.All,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DefaultValueHandling = DefaultValueHandling.Include,
            Converters = new List<JsonConverter>()
            {
                new IntVector2Converter(),
                new Newtonsoft.Json.Converters.ColorConverter()
            }
        };

        /// <summary>
        /// Loads one group. SaveLoad reports back through a callback, so the loading flag lets the
        /// coroutine wait, one frame at a time, until the callback has stored the result; Apply
        /// then runs only once the field holds the new object.
        /// </summary>
        private IEnumerator LoadAndApply<T>(string filename, Action<T> update) where T : SettingsContainer, new()
        {
            // For filename "audio" this gives settings/audio.json.
            var filestring = string.Format(SettingsStringFormat, filename);
            var loading = true;
            SaveLoad.instance.LoadString(filestring, (outcome, data) =>
            {
                T settings;

                // On a successful read the text is parsed, and previous is set to the text as
                // read, which is what Unsaved later compares against.
                if (outcome == SaveLoad.Outcome.Success)
                {
                    try
                    {
                        settings = JSON.Deserialize<T>(data, DeserializeSettings);
                        settings.previous = data;
                    }
                    catch (Exception e)  // Something went wrong deserialising... the settings file was made using a previous version of the settings!
                    {
                        // A file that exists but cannot be parsed is overwritten on disk with
                        // freshly reset defaults, so the next launch reads a valid file.
                        settings = new T();
                        settings.Reset();
                        settings.previous = JSON.Serialize(settings);
                        Save(settings, filename);
                    }
                }
                else
                {
                    // Any outcome other than Success, for example no file on first launch, takes
                    // the same path: reset defaults are created and written out at once.
                    settings = new T();
                    // Reset is needed because some fields, such as the Kbam sensitivities, have no
                    // initialiser and would stay zero on a bare new instance.
                    settings.Reset();
                    settings.previous = JSON.Serialize(settings);
                    Save(settings, filename);
                }

                // Hands the object to the caller's lambda, which stores it in the matching field;
                // this must happen before loading is cleared, because Apply reads the field, not
                // this local.
                update(settings);
                loading = false;
            });
            while(loading) yield return null;

            // Dispatches to the Apply method for T only after the field is in place.
            Apply<T>();
        }

        /// <summary>
        /// Writes one group to its file and records the written text as previous, which makes
        /// Unsaved false until a field changes. previous is updated right after the write is
        /// requested, without waiting on the save callback.
        /// </summary>
        private static void Save<T>(T settings, string filename) where T : SettingsContainer, new()
        {
            var filestring = string.Format(SettingsStringFormat, filename);
            var savestring = JSON.Serialize(settings);
            SaveLoad.instance.SaveString(filestring, savestring, _ => { }, false);

            // Store to indicate that settings are no longer unsaved.
            settings.previous = savestring;
        }

        // SAVE

        public void SaveGeneralSettings()
        {
            // One parameterless entry point per group; each pairs the field with its own file
            // name, so a caller cannot mix up a group and its file.
            Save(general, GeneralFilename);
        }

        public void SaveControllerSettings()
        {
            Save(controller, ControllerFilename);
        }

        public void SaveKbamSettings()
        {
            Save(kbam, KbamFilename);
        }

        public void SaveAudioSettings()
        {
            Save(audio, AudioFilename);
        }

        public void SaveDisplaySettings()
        {
            Save(display, DisplayFilename);
        }

        public void SaveGraphicsSettings()
        {
            Save(graphics, GraphicsFilename);
        }

        // APPLY

        private void Apply<T>() where T : SettingsContainer
        {
            // If we're loading the general settings, apply those.
            if (typeof(T) == typeof(General))
            {
                // The type checks are exclusive; each branch returns once its group is applied,
                // and a T matching none of the six does nothing.
                ApplyGeneralSettings();
                return;
            }

            // If we're loading the controller settings, apply those.
            if (typeof(T) == typeof(Controller))
            {
                ApplyControllerSettings();
                return;
            }

            // If we're loading the kbam settings, apply those.
            if (typeof(T) == typeof(Kbam))
            {
                ApplyKbamSettings();
                return;
            }

            // If we're loading the audio settings, apply those.
            if (typeof(T) == typeof(Audio))
            {
                ApplyAudioSettings();
                return;
            }

            // If we're loading the display settings, apply those.
            if (typeof(T) == typeof(Display))
            {
                ApplyDisplaySettings();
                return;
            }

            // If we're loading the graphics settings, apply those.
            if (typeof(T) == typeof(Graphics))
            {
                ApplyGraphicsSettings();
            }
        }

        public void ApplyGeneralSettings()
        {
            // UNSET marks a language never chosen, so the locale is left as the localisation
            // system already has it rather than forced to English.
            if (general.language != Language.UNSET)
            {
                SetLanguage(general.language);
            }

            // These setters only copy the stored values back into general, except the
            // run-in-background call, which also changes Application.runInBackground. Screen
            // effects and payload particles are not among them.
            SetTutorialEnabled(general.tutorialEnabled);
            SetGameTurnWarning(general.gameplayTurnWarning);
            SetCompleteTaskWarning(general.completeTaskWarning);
            SetResearchActiveWarning(general.researchActiveWarning);
            SetAdvanceTurnConstructionActiveWarning(general.advanceTurnConstructionWarning);
            SetAdvanceTurnLaunchDateActiveWarning(general.advanceTurnLaunchDateWarning);
            SetAutoResolveWarning(general.autoResolveWarning);
            SetTooltipDelay(general.tooltipDelay);
            SetGeneralRunInBackground(general.runInBackground);
        }

        /// <summary>
        /// Inverse of the mapping in SetLanguage. Matching is exact and case-sensitive, so "EN" or
        /// an unlisted code such as "it" falls back to English.
        /// </summary>
        public Language GetLanguageFromCode(string code)
        {
            switch (code)
            {
                case "en":
                    return Language.English;
                case "fr":
                    return Language.French;
                case "de":
                    return Language.German;
                case "es":
                    return Language.Spanish;
                case "pt":
                    return Language.Portuguese;
                case "ru":
                    return Language.Russian;
                case "zh_cn":
                    return Language.Chinese;
                case "jp":
                    return Language.Japanese;
                default:
                    return Language.English;
            }
        }

        public void SetLanguage(Language language)
        {
            // Each language sets its locale code; UNSET or any other value falls to the default
            // and selects English, yet general.language still records the value passed in, so
            // UNSET stays stored.
            switch (language)
            {
                case Language.English:
                    ScriptableObjectSingleton<Localisation>.instance.locale = "en";
                    break;
                case Language.French:
                    ScriptableObjectSingleton<Localisation>.instance.locale = "fr";
                    break;
                case Language.German:
                    ScriptableObjectSingleton<Localisation>.instance.locale = "de";
                    break;
                case Language.Spanish:
                    ScriptableObjectSingleton<Localisation>.instance.locale = "es";
                    break;
                case Language.Portuguese:
                    ScriptableObjectSingleton<Localisation>.instance.locale = "pt";
                    break;
                case Language.Russian:
                    ScriptableObjectSingleton<Localisation>.instance.locale = "ru";
                    break;
                case Language.Chinese:
                    ScriptableObjectSingleton<Localisation>.instance.locale = "zh_cn";
                    break;
                case Language.Japanese:
                    ScriptableObjectSingleton<Localisation>.instance.locale = "jp";
                    break;
                default:
                    ScriptableObjectSingleton<Localisation>.instance.locale = "en";
                    break;
            }

            general.language = language;
        }

        public void SetTutorialEnabled(bool isEnabled)
        {
            general.tutorialEnabled = isEnabled;
        }

        // You may want to set disableScreenEffects without saving. Most settings have this by using this method; while using the UI with the on value changed event just needs to provide the bool (which most of them do).
        public void SetDisableScreenEffects(bool isEnabled)
        {
            SetDisableScreenEffects(isEnabled, false);
        }

        public void SetDisableScreenEffects(bool isEnabled, bool save = false)
        {
            general.disableScreenEffects = isEnabled;
            if (save) SaveGeneralSettings();
        }

        public void SetDisablePayloadParticles(bool isEnabled)
        {
            SetDisablePayloadParticles(isEnabled, false);
        }

        public void SetDisablePayloadParticles(bool isEnabled, bool save = false)
        {
            general.disablePayloadParticles = isEnabled;
            if (save) SaveGeneralSettings();
        }

        public void SetGameTurnWarning(bool isEnabled)
        {
            SetGameTurnWarning(isEnabled, false);
        }

        public void SetGameTurnWarning(bool isEnabled, bool save = false)
        {
            general.gameplayTurnWarning = isEnabled;
            if (save) SaveGeneralSettings();
        }

        public void SetCompleteTaskWarning(bool isEnabled)
        {
            SetCompleteTaskWarning(isEnabled, false);
        }

        public void SetCompleteTaskWarning(bool isEnabled, bool save = false)
        {
            general.completeTaskWarning = isEnabled;
            if (save) SaveGeneralSettings();
        }

        public void SetAutoResolveWarning(bool isEnabled)
        {
            SetAutoResolveWarning(isEnabled, false);
        }

        public void SetAutoResolveWarning(bool isEnabled, bool save = false)
        {
            general.autoResolveWarning = isEnabled;
            if (save) SaveGeneralSettings();
        }

        public void SetResearchActiveWarning(bool isEnabled)
        {
            SetResearchActiveWarning(isEnabled, false);
        }

        public void SetResearchActiveWarning(bool isEnabled, bool save = false)
        {
            general.researchActiveWarning = isEnabled;
            if (save) SaveGeneralSettings();
        }

        public void SetAdvanceTurnConstructionActiveWarning(bool isEnabled)
        {
            SetAdvanceTurnConstructionActiveWarning(isEnabled, false);
        }

        public void SetAdvanceTurnConstructionActiveWarning(bool isEnabled, bool save = false)
        {
            general.advanceTurnConstructionWarning = isEnabled;
            if (save) SaveGeneralSettings();
        }

        public void SetAdvanceTurnLaunchDateActiveWarning(bool isEnabled)
        {
            SetAdvanceTurnLaunchDateActiveWarning(isEnabled, false);
        }

        public void SetAdvanceTurnLaunchDateActiveWarning(bool isEnabled, bool save = false)
        {
            general.advanceTurnLaunchDateWarning = isEnabled;
            if (save) SaveGeneralSettings();
        }

        public void SetGeneralRunInBackground(bool isEnabled)
        {
            // Unlike audio.runInBackground, this flag is also pushed to
            // Application.runInBackground, so it changes whether the player keeps running while
            // unfocused.
            general.runInBackground = isEnabled;
            Application.runInBackground = isEnabled;
        }

        public void ApplyControllerSettings()
        {
            // Each controller setter only writes its field, so applying just re-stores the loaded
            // values; code that uses them has to read controller directly.
            SetControllerRumbleActive(controller.useRumble);
            SetDefaultCursorSensitivity(controller.defaultCursorSensitivity);
            SetHoveredCursorSensitivity(controller.hoveredCursorSensitivity);
            SetVerticalInversion(controller.verticalCameraInversion);
            SetHorizontalInversion(controller.horizontalCameraInversion);
        }

        public void SetControllerRumbleActive(bool active)
        {
            controller.useRumble = active;
        }

        public void SetDefaultCursorSensitivity(float multiplier)
        {
            // A multiplier; the defaults are 1 for the normal cursor and 0.3 while hovering.
            controller.defaultCursorSensitivity = multiplier;
        }

        public void SetHoveredCursorSensitivity(float multiplier)
        {
            controller.hoveredCursorSensitivity = multiplier;
        }

        public void SetVerticalInversion(bool inverted)
        {
            controller.verticalCameraInversion = inverted;
        }

        public void SetHorizontalInversion(bool inverted)
        {
            controller.horizontalCameraInversion = inverted;
        }

        public void ApplyKbamSettings()
        {
            // SetKeybindings copies kbam.bindings into a new dictionary, and the two confinement
            // setters recompute the cursor lock, which also reads display.windowMode.
            SetMouseScrollSpeed(kbam.mouseScrollSensitivity);
            SetMouseWheelZoomSpeed(kbam.mouseWheelZoomSensitivity);
            SetKeyboardPanSensitivity(kbam.keyboardPanSensitivity);
            SetKeyboardRotateSensitivity(kbam.keyboardRotateSensitivity);
            SetKeyboardZoomSensitivity(kbam.keyboardZoomSensitivity);
            SetEdgePanningSensitivity(kbam.edgePanningSensitivity);
            SetEdgePanningActive(kbam.edgePanningEnabled);
            SetKeybindings(kbam.bindings);
            SetMouseConfinedWindowed(kbam.mouseConfinedWindowedMode);
            SetMouseConfinedFullscreen(kbam.mouseConfinedFullscreenMode);
        }

        /// <summary>
        /// Adds the key's binding or replaces the existing one. The array is stored as given, not
        /// copied, and the change stays in memory until SaveKbamSettings is called.
        /// </summary>
        public void UpdateCustomKeybindings(string key, Key[] keys)
        {
            if (kbam.bindings.ContainsKey(key))
            {
                kbam.bindings[key] = keys;
            }
            else
            {
                kbam.bindings.Add(key, keys);
            }
        }

        public void SetMouseScrollSpeed(float speed)
        {
            kbam.mouseScrollSensitivity = speed;
        }

        public void SetMouseWheelZoomSpeed(float speed)
        {
            kbam.mouseWheelZoomSensitivity = speed;
        }

        public void SetKeyboardPanSensitivity(float speed)
        {
            kbam.keyboardPanSensitivity = speed;
        }

        public void SetKeyboardRotateSensitivity(float speed)
        {
            kbam.keyboardRotateSensitivity = speed;
        }

        public void SetKeyboardZoomSensitivity(float speed)
        {
            kbam.keyboardZoomSensitivity = speed;
        }

        public void SetEdgePanningSensitivity(float sensitivity)
        {
            kbam.edgePanningSensitivity = sensitivity;
        }

        public void SetTooltipDelay(float delay)
        {
            general.tooltipDelay = delay;
        }

        public void SetEdgePanningActive(bool active)
        {
            kbam.edgePanningEnabled = active;
        }

        public void SetKeybindings(Dictionary<string, Key[]> bindings)
        {
            // Copying means later edits to the caller's dictionary do not reach kbam.bindings;
            // when the loaded settings are applied, the dictionary is replaced with a copy of
            // itself.
            kbam.bindings = new Dictionary<string, Key[]>(bindings);
        }

        public void SetMouseConfinedWindowed(bool active)
        {
            kbam.mouseConfinedWindowedMode = active;
            // The lock is recomputed at once for the device type last used, so the change takes
            // effect without waiting for the next input switch.
            UpdateMouseLock(MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.lastSource);
        }

        public void SetMouseConfinedFullscreen(bool active)
        {
            kbam.mouseConfinedFullscreenMode = active;
            UpdateMouseLock(MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.lastSource);
        }

        /// <summary>
        /// Only keyboard-and-mouse or mouse input changes the lock; for other sources the cursor
        /// keeps its current state. Fullscreen modes use the fullscreen flag and windowed modes the
        /// windowed flag, so FullScreenWindow with mouseConfinedFullscreenMode true gives Confined,
        /// and Windowed with mouseConfinedWindowedMode false gives None.
        /// </summary>
        private void UpdateMouseLock(ActiveInputDeviceTracker.SourceType source)
        {
            if ((source == ActiveInputDeviceTracker.SourceType.KeyboardAndMouse) || (source == ActiveInputDeviceTracker.SourceType.Mouse))
            {
                switch (display.windowMode)
                {
                    case UnityEngine.FullScreenMode.ExclusiveFullScreen:
                    case UnityEngine.FullScreenMode.FullScreenWindow:
                        Cursor.lockState = kbam.mouseConfinedFullscreenMode ? CursorLockMode.Confined : CursorLockMode.None;
                        break;
                    case UnityEngine.FullScreenMode.Windowed:
                    case UnityEngine.FullScreenMode.MaximizedWindow:
                        Cursor.lockState = kbam.mouseConfinedWindowedMode ? CursorLockMode.Confined : CursorLockMode.None;
                        break;
                }
            }
        }

        public void ApplyAudioSettings()
        {
            // Each volume setter stores its 0–100 value and sets the matching exposed mixer
            // parameter at once; the run-in-background flag is only stored.
            SetMasterVolume(audio.masterVolume);
            SetEffectsVolume(audio.effectsVolume);
            SetMusicVolume(audio.musicVolume);
            SetAmbientVolume(audio.ambientVolume);
            SetRunInBackground(audio.runInBackground);
        }

        public void SetMasterVolume(int volume)
        {
            // The field keeps the percentage, not decibels, so the saved file stays in the 0–100
            // range.
            audio.masterVolume = volume;
            // Mathf.Log doesn't accept values of 0, so fudging it!
            var vol = Mathf.Max(0.0001f, volume / 100f);
            // Volume is a 0–100 percentage turned into decibels as 20·log10(v). For example, 100
            // gives 0 dB, 50 gives about -6 dB, and 0 is clamped to 0.0001 first, which gives
            // -80 dB, the mixer's silence.
            AudioManager.Instance.SetExposedParam("_MasterVolume", Mathf.Log10(vol) * 20f);
        }

        public void SetEffectsVolume(int volume)
        {
            audio.effectsVolume = volume;
            // Mathf.Log doesn't accept values of 0, so fudging it!
            var vol = Mathf.Max(0.0001f, volume / 100f);
            // Same mapping as the master volume. 100 gives 0 dB, and 0 is clamped to 0.0001, which
            // gives -80 dB instead of negative infinity.
            AudioManager.Instance.SetExposedParam("_SFXVolume", Mathf.Log10(vol) * 20f);
        }

        public void SetMusicVolume(int volume)
        {
            audio.musicVolume = volume;
            // Mathf.Log doesn't accept values of 0, so fudging it!
            var vol = Mathf.Max(0.0001f, volume / 100f);
            // Same mapping as the master volume. 100 gives 0 dB, and 0 is clamped to 0.0001, which
            // gives -80 dB instead of negative infinity.
            AudioManager.Instance.SetExposedParam("_MusicVolume", Mathf.Log10(vol) * 20f);
        }

        public void SetAmbientVolume(int volume)
        {
            audio.ambientVolume = volume;
            // Mathf.Log doesn't accept values of 0, so fudging it!
            var vol = Mathf.Max(0.0001f, volume / 100f);
            // Same mapping as the master volume. 100 gives 0 dB, and 0 is clamped to 0.0001, which
            // gives -80 dB instead of negative infinity.
            AudioManager.Instance.SetExposedParam("_AmbienceVolume", Mathf.Log10(vol) * 20f);
        }

        public void SetRunInBackground(bool isEnabled)
        {
            audio.runInBackground = isEnabled;
        }

        public void ApplyDisplaySettings()
        {
            // SetResolution reads display.windowMode, which here already holds the loaded mode, so
            // the resize and the mode change agree.
            SetWindowMode(display.windowMode);
            SetResolution(display.resolution);
            SetVSyncCount(display.vSyncCount);
            SetScale(display.scale);
        }

        public void SetResolution(Display.ScreenResolution resolution)
        {
            // Screen.SetResolution applies width, height and mode together; the struct is stored
            // only after the call.
            Screen.SetResolution(resolution.width, resolution.height, display.windowMode);
            display.resolution = resolution;
        }

        public void SetWindowMode(FullScreenMode windowMode)
        {
            // The mode changes at once, and the cursor lock is recomputed because confinement
            // depends on whether the mode is fullscreen or windowed.
            Screen.fullScreenMode = windowMode;
            display.windowMode = windowMode;
            UpdateMouseLock(MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.lastSource);
        }

        public void SetVSyncCount(VSyncCount vSyncCount)
        {
            // The enum values 0, 1 and 2 are the counts Unity expects: no sync, every vertical
            // blank, or every second one.
            QualitySettings.vSyncCount = (int)vSyncCount;
            display.vSyncCount = vSyncCount;
        }

        public void SetScale(int scale)
        {
            display.scale = scale;
            // The UI scale is pushed at once, whereas SetSafeArea only stores its value, which
            // takes effect on the next UpdateUIScale call.
            UpdateUIScale();
        }

        public void SetSafeArea(int area)
        {
            display.safeArea = area;
        }

        private void UpdateUIScale()
        {
            // Scale is a percentage, so 80 becomes 0.8. The second argument is half of the share
            // outside the safe area: safeArea 100 gives 0 and 90 gives 0.05. Dividing by float
            // literals avoids integer division.
            Valrovel.View.Controller.Instance.gameUI.SetUIScale((float)display.scale / 100f, (100 - display.safeArea) / 200f);
        }

        public void ApplyGraphicsSettings()
        {
            // Custom settings are registered before the preset is applied, because
            // SetGraphicsPreset then overwrites each graphics field with what GetSettings returns
            // for that preset.
            ScriptableObjectSingleton<QualitySettingsManager>.instance.SetCustomSettings(graphics);
            SetGraphicsPreset(graphics.graphicsPreset);
        }

        public void SetGraphicsPreset(int preset)
        {
            graphics.graphicsPreset = preset;
            // The preset index goes to QualityManager before the per-feature values are copied
            // from that preset's settings.
            QualityManager.SetQualityLevel(preset);

            // Apply settings.
            QualitySettingsManager.Settings settings = ScriptableObjectSingleton<QualitySettingsManager>.instance.GetSettings(preset);
            // Passing false keeps graphicsPreset at the chosen value; with true, each setter would
            // mark the settings custom and set it to -1.
            SetMsaa(settings.msaaLevel, false);
            SetAntiAliasing(settings.antialiasing, false);
            SetAmbientOcclusion(settings.ambientOcclusion, false);
            SetBloomEnabled(settings.bloom, false);
            SetShadows(settings.shadowResolution, false);
            SetOptimisedParticles(settings.optimisedParticles, false);
        }

        public void SetAntiAliasing(PostProcessLayer.Antialiasing antiAliasing, bool updateQuality)
        {
            graphics.antiAliasing = antiAliasing;
            // The updateQuality flag separates a user edit, which turns the settings into a custom
            // preset, from a preset being applied, which must keep its index.
            if (updateQuality) UseGraphicsCustomSettings();
        }

        public void SetMsaa(Msaa msaaLevel, bool updateQuality)
        {
            graphics.msaa = msaaLevel;
            if (updateQuality) UseGraphicsCustomSettings();
        }

        public void SetBloomEnabled(bool isEnabled, bool updateQuality)
        {
            graphics.bloom = isEnabled;
            if (updateQuality) UseGraphicsCustomSettings();
        }

        public void SetAmbientOcclusion(bool isEnabled, bool updateQuality)
        {
            graphics.ambientOcclusion = isEnabled;
            if (updateQuality) UseGraphicsCustomSettings();
        }

        public void SetShadows(ShadowResolution shadows, bool updateQuality)
        {
            graphics.shadowResolution = shadows;
            if (updateQuality) UseGraphicsCustomSettings();
        }

        /// <summary>
        /// Marks the settings as custom with preset -1 and registers the current graphics values as
        /// the custom settings before selecting quality level -1.
        /// </summary>
        private void UseGraphicsCustomSettings()
        {
            graphics.graphicsPreset = -1;
            ScriptableObjectSingleton<QualitySettingsManager>.instance.SetCustomSettings(graphics);
            QualityManager.SetQualityLevel(-1);
        }
        public void SetOptimisedParticles(bool isEnabled, bool updateQuality)
        {
            graphics.optimisedParticles = isEnabled;
            if (updateQuality) UseGraphicsCustomSettings();
        }


        [Serializable]
        [JsonObject(IsReference = false)]
        public abstract class SettingsContainer
        {
            /// <summary>
            /// Never written to the file; it holds the JSON text last read or saved, and Multiline
            /// shows it as a text area in the Unity inspector.
            /// </summary>
            [JsonIgnore]
            [Multiline]
            public string previous;

            public abstract void Reset();

            /// <summary>
            /// Serialises the whole object on every read, so each check costs a full serialisation;
            /// it is true whenever that text differs from previous.
            /// </summary>
            [JsonIgnore]
            public bool Unsaved => previous != JSON.Serialize(this);
        }

        [Serializable]
        public class General : SettingsContainer
        {
            /// <summary>
            /// Defaults are constants so Reset and the field initialisers share them. Language
            /// defaults to UNSET, which ApplyGeneralSettings treats as no choice made.
            /// </summary>
            public const Language LanguageDefault = Language.UNSET;
            public bool tutorialEnabled = TutorialEnabledDefault;
            public bool gameplayTurnWarning = GameplayTurnWarningDefault;
            public bool completeTaskWarning = CompleteTaskWarningDefault;
            public bool researchActiveWarning = ResearchActiveWarningDefault;
            public bool advanceTurnConstructionWarning = AdvanceTurnConstructionWarningDefault;
            public bool advanceTurnLaunchDateWarning = AdvanceTurnLaunchDateWarningDefault;
            public bool autoResolveWarning = AutoResolveWarningDefault;
            public bool disableScreenEffects = DisableScreenEffectsDefault;
            public bool disablePayloadParticles = DisablePayloadParticlesDefault;
            public float tooltipDelay = TooltipDelayDefault;
            /// <summary>
            /// No initialiser, so a bare new General starts false; Reset sets it to
            /// RunInBackgroundDefault, which is true.
            /// </summary>
            public bool runInBackground;

            /// <summary>
            /// Reset does not touch this field, so a reset instance keeps the initial 1.
            /// </summary>
            public int gameCount = 1;

            public Language language = LanguageDefault;
            public const bool TutorialEnabledDefault = true;
            public const bool GameplayTurnWarningDefault = true;
            public const bool CompleteTaskWarningDefault = true;
            public const bool ResearchActiveWarningDefault = true;
            public const bool AdvanceTurnConstructionWarningDefault = true;
            public const bool AdvanceTurnLaunchDateWarningDefault = true;
            public const bool AutoResolveWarningDefault = true;
            public const bool DisableScreenEffectsDefault = false;
            public const bool DisablePayloadParticlesDefault = false;
            public const float TooltipDelayDefault = 0;
            public const bool RunInBackgroundDefault = true;

            public override void Reset()
            {
                language = LanguageDefault;
                tutorialEnabled = TutorialEnabledDefault;
                gameplayTurnWarning  = GameplayTurnWarningDefault;
                completeTaskWarning = CompleteTaskWarningDefault;
                researchActiveWarning = ResearchActiveWarningDefault;
                advanceTurnConstructionWarning = AdvanceTurnConstructionWarningDefault;
                advanceTurnLaunchDateWarning = AdvanceTurnLaunchDateWarningDefault;
                autoResolveWarning = AutoResolveWarningDefault;
                disableScreenEffects = DisableScreenEffectsDefault;
                disablePayloadParticles = DisablePayloadParticlesDefault;
                tooltipDelay = TooltipDelayDefault;
                runInBackground = RunInBackgroundDefault;
            }
        }

        [Serializable]
        public class Controller : SettingsContainer
        {
            public const bool UseRumbleDefault = true;
            public const float DefaultCursorSensitivityDefault = 1;
            public const float HoveredCursorSensitivityDefault = .3f;
            public const bool VerticalCameraInversionDefault = false;
            public const bool HorizontalCameraInversionDefault = false;

            public bool useRumble = UseRumbleDefault;
            public float defaultCursorSensitivity = DefaultCursorSensitivityDefault;
            public float hoveredCursorSensitivity = HoveredCursorSensitivityDefault;
            public bool verticalCameraInversion = VerticalCameraInversionDefault;
            public bool horizontalCameraInversion = HorizontalCameraInversionDefault;

            public override void Reset()
            {
                useRumble = UseRumbleDefault;
                defaultCursorSensitivity = DefaultCursorSensitivityDefault;
                hoveredCursorSensitivity = HoveredCursorSensitivityDefault;
                verticalCameraInversion = VerticalCameraInversionDefault;
                horizontalCameraInversion = HorizontalCameraInversionDefault;
            }
        }

        [Serializable]
        public class Kbam : SettingsContainer
        {
            public const float MouseScrollSensitivityDefault = 1f;
            public const float MouseWheelZoomSensitivityDefault = 1f;
            public const float KeyboardPanSensitivityDefault = 1f;
            public const float KeyboardRotateSensitivityDefault = 1f;
            public const float KeyboardZoomSensitivityDefault = 1f;
            public const float EdgePanningSensitivityDefault = 1f;
            public const bool EdgePanningEnabledDefault = true;
            public const bool MouseConfinedWindowedModeDefault = false;
            public const bool MouseConfinedFullscreenModeDefault = true;

            /// <summary>
            /// These sensitivities and edgePanningEnabled have no initialisers, so they are 0 or
            /// false until Reset assigns the constants.
            /// </summary>
            public float mouseScrollSensitivity;
            public float mouseWheelZoomSensitivity;
            public float keyboardPanSensitivity;
            public float keyboardRotateSensitivity;
            public float keyboardZoomSensitivity;
            public float edgePanningSensitivity;
            public bool edgePanningEnabled;
            public bool mouseConfinedFullscreenMode = MouseConfinedFullscreenModeDefault;
            public bool mouseConfinedWindowedMode = MouseConfinedWindowedModeDefault;
            /// <summary>
            /// Maps a binding name to its keys; with ObjectCreationHandling.Replace, a loaded file
            /// supplies a fresh dictionary rather than merging into this one.
            /// </summary>
            public Dictionary<string, Key[]> bindings = new Dictionary<string, Key[]>();

            public override void Reset()
            {
                mouseScrollSensitivity = MouseScrollSensitivityDefault;
                mouseWheelZoomSensitivity = MouseWheelZoomSensitivityDefault;
                keyboardPanSensitivity = KeyboardPanSensitivityDefault;
                keyboardRotateSensitivity = KeyboardRotateSensitivityDefault;
                keyboardZoomSensitivity = KeyboardZoomSensitivityDefault;
                edgePanningSensitivity = EdgePanningSensitivityDefault;
                edgePanningEnabled = EdgePanningEnabledDefault;
                mouseConfinedFullscreenMode = MouseConfinedFullscreenModeDefault;
                mouseConfinedWindowedMode = MouseConfinedWindowedModeDefault;
                bindings = new Dictionary<string, Key[]>();
            }
        }

        [Serializable]
        public class Audio : SettingsContainer
        {
            /// <summary>
            /// Every volume defaults to 100, which the mixer mapping in the volume setters turns
            /// into 0 dB.
            /// </summary>
            public const int MasterVolumeDefault = 100;
            public const int MusicVolumeDefault = 100;
            public const int EffectsVolumeDefault = 100;
            public const int AmbientVolumeDefault = 100;
            public const bool RunInBackgroundDefault = false;

            public int masterVolume = MasterVolumeDefault;
            public int effectsVolume = MusicVolumeDefault;
            public int musicVolume = EffectsVolumeDefault;
            public int ambientVolume = AmbientVolumeDefault;
            public bool runInBackground = RunInBackgroundDefault;

            public override void Reset()
            {
                masterVolume = MasterVolumeDefault;
                effectsVolume = MusicVolumeDefault;
                musicVolume = EffectsVolumeDefault;
                ambientVolume = AmbientVolumeDefault;
                runInBackground = RunInBackgroundDefault;
            }
        }

        [Serializable]
        public class Display : SettingsContainer
        {
            /// <summary>
            /// Reset restores resolution, window mode and vsync; scale and safeArea are left alone,
            /// so a fresh instance keeps its initial 80 and 100.
            /// </summary>
            public const int SafeAreaDefault = 100;
            /// <summary>
            /// Computed on each access as the first supported resolution; an empty list yields
            /// FirstOrDefault's default struct, 0 by 0.
            /// </summary>
            public static ScreenResolution ResolutionDefault => Valrovel.View.Utility.ResolutionUtility.GetSupportedResolutions().FirstOrDefault();
            public const FullScreenMode WindowModeDefault = FullScreenMode.FullScreenWindow;
            public const VSyncCount VSyncCountDefault = VSyncCount.EveryVBlank;

            public ScreenResolution resolution;
            public FullScreenMode windowMode = WindowModeDefault;
            public int scale = 80;
            public int safeArea = 100;
            public VSyncCount vSyncCount = UserSettings.VSyncCount.EveryVBlank;
            public bool safeAreaSet;

            public override void Reset()
            {
                resolution = ResolutionDefault;
                windowMode = WindowModeDefault;
                vSyncCount = VSyncCountDefault;
            }

            [Serializable]
            public struct ScreenResolution
            {
                public int width;
                public int height;

                public ScreenResolution(int width, int height)
                {
                    this.width = width;
                    this.height = height;
                }

                /// <summary>
                /// Two resolutions are equal when both width and height match.
                /// </summary>
                public override bool Equals(object obj)
                {
                    var resolution = (ScreenResolution) obj;
                    return (width == resolution.width) && (height == resolution.height);
                }

                public override int GetHashCode()
                {
                    // XOR of the two hashes: equal resolutions hash alike, and so do swapped
                    // dimensions such as 1920 by 1080 and 1080 by 1920.
                    var widthHashCode = width.GetHashCode();
                    var heightHashCode = height.GetHashCode();
                    return widthHashCode ^ heightHashCode;
                }
            }
        }

        [Serializable]
        public class Graphics : SettingsContainer
        {
            /// <summary>
            /// Worked out by QualitySettingsManager.CheckSystemInfo on each access, so Reset picks
            /// the preset from the running system.
            /// </summary>
            public static int GraphicsPresetDefault => ScriptableObjectSingleton<QualitySettingsManager>.instance.CheckSystemInfo();
            public int graphicsPreset;
            public Msaa msaa;
            public PostProcessLayer.Antialiasing antiAliasing;
            public ShadowResolution shadowResolution;
            public bool bloom;
            public bool ambientOcclusion;
            public bool optimisedParticles;

            public override void Reset()
            {
                graphicsPreset = GraphicsPresetDefault;
                // The per-feature values come from the default settings, not from the preset
                // picked above; after a reset, ApplyGraphicsSettings overwrites them with that
                // preset's own values.
                var defaultSettings = ScriptableObjectSingleton<QualitySettingsManager>.instance.GetDefaultSettings();
                msaa = defaultSettings.msaaLevel;
                antiAliasing = defaultSettings.antialiasing;
                shadowResolution = defaultSettings.shadowResolution;
                bloom = defaultSettings.bloom;
                ambientOcclusion= defaultSettings.ambientOcclusion;
                optimisedParticles = defaultSettings.optimisedParticles;
            }
        }

        /// <summary>
        /// UNSET sits after the real languages and records that the player has not chosen one.
        /// </summary>
        public enum Language
        {
            English = 0,
            French = 1,
            German = 2,
            Spanish = 3,
            Portuguese = 4,
            Russian = 5,
            Chinese = 6,
            Japanese = 7,
            UNSET = 8
        }

        /// <summary>
        /// Stored in graphics.msaa, where it is copied from each preset's msaaLevel.
        /// </summary>
        public enum Msaa {
            None = 0,
            X2 = 1,
            X4 = 2,
            X8 = 3
        }

        /// <summary>
        /// Cast straight to QualitySettings.vSyncCount, so the numbers must stay 0, 1 and 2.
        /// </summary>
        public enum VSyncCount
        {
            DontSync = 0,
            EveryVBlank = 1,
            EverySecondVBlank = 2
        }
    }
}
