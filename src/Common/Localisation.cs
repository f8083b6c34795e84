using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Spreadsheets;
using UnityEngine;

/// <summary>
/// The game's texts for the chosen locale. Each locale has a table of key and text under
/// Resources/Localisation (e.g. "Localisation/en"); a key missing from the locale's table falls
/// back to the English one, and a key found in neither comes back as the key itself. Keys are
/// matched whatever their case, since AutoLocalise stores its tags lower-case. Texts name their
/// variables in braces, e.g. "{value}%".
/// </summary>
public class Localisation : ScriptableObjectSingleton<Localisation>
{
    public const string DefaultLocale = "en";
    private const string TableFolder = "Localisation/";

    private static readonly Regex variablePattern = new Regex(@"\{([A-Za-z0-9_]+)\}");

    /// <summary>
    /// Raised after the texts of a new locale are loaded, so shown texts can be localised again.
    /// </summary>
    public event Action localisationChanged;

    [SerializeField] private string _locale = DefaultLocale;

    private Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, string> fallbackTexts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private bool loaded;

    /// <summary>
    /// One of "en fr de es pt ru zh_cn jp". Once texts are loaded, a change loads the new
    /// locale's table and raises localisationChanged; setting the same locale again does nothing.
    /// </summary>
    public string locale
    {
        get { return _locale; }
        set
        {
            string newLocale = string.IsNullOrEmpty(value) ? DefaultLocale : value;
            if (newLocale == _locale)
            {
                return;
            }

            _locale = newLocale;

            if (loaded)
            {
                LoadLocalisations();
            }
        }
    }

    public static string GetLocaleFromLanguage(SystemLanguage language)
    {
        switch (language)
        {
            case SystemLanguage.French:
                return "fr";
            case SystemLanguage.German:
                return "de";
            case SystemLanguage.Spanish:
                return "es";
            case SystemLanguage.Portuguese:
                return "pt";
            case SystemLanguage.Russian:
                return "ru";
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
                return "zh_cn";
            case SystemLanguage.Japanese:
                return "jp";
            default:
                return DefaultLocale;
        }
    }

    /// <summary>
    /// Loads the texts the splash and the first screens need; they are the same tables as the full
    /// load, so a later LoadLocalisationsCO only reloads them.
    /// </summary>
    public IEnumerator LoadInitialLocalisationsCO(MonoBehaviour owner)
    {
        if (!loaded)
        {
            yield return LoadLocalisationsCO(owner);
        }
    }

    /// <summary>
    /// Loads the English table and then the locale's own, a frame apart.
    /// </summary>
    public IEnumerator LoadLocalisationsCO(MonoBehaviour owner)
    {
        fallbackTexts = ReadTable(DefaultLocale);
        yield return null;
        SetTexts(_locale == DefaultLocale ? fallbackTexts : ReadTable(_locale));
    }

    public void LoadLocalisations()
    {
        fallbackTexts = ReadTable(DefaultLocale);
        SetTexts(_locale == DefaultLocale ? fallbackTexts : ReadTable(_locale));
    }

    public bool IsValidPath(string tag)
    {
        return !string.IsNullOrEmpty(tag) && (texts.ContainsKey(tag) || fallbackTexts.ContainsKey(tag));
    }

    public string Localise(string tag)
    {
        return Localise(tag, (Dictionary<string, string>)null);
    }

    public string Localise(string tag, Dictionary<string, string> variables)
    {
        if (string.IsNullOrEmpty(tag))
        {
            return string.Empty;
        }

        string text;
        if (!texts.TryGetValue(tag, out text) && !fallbackTexts.TryGetValue(tag, out text))
        {
            return tag;
        }

        return Interpolate(text, variables);
    }

    /// <summary>
    /// Variables come in pairs of name and value, e.g. Localise("PercentageValue", "value", 5).
    /// </summary>
    public string Localise(string tag, string name, object value, params object[] more)
    {
        var args = new object[2 + (more != null ? more.Length : 0)];
        args[0] = name;
        args[1] = value;
        if (more != null)
        {
            more.CopyTo(args, 2);
        }
        return Localise(tag, args);
    }

    /// <summary>
    /// The pairs of name and value in an array, as GetLocalisationTag(out args) gives them. It is
    /// generic so that a null or new() variables argument still means the dictionary form.
    /// </summary>
    public string Localise<T>(string tag, T[] args)
    {
        Dictionary<string, string> variables = null;

        if (args != null && args.Length > 0)
        {
            if (args.Length % 2 != 0)
            {
                Debug.LogErrorFormat("[Localisation] '{0}' was given an odd number of variable arguments", tag);
            }

            variables = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                variables[Convert.ToString(args[i])] = args[i + 1] != null ? args[i + 1].ToString() : string.Empty;
            }
        }

        return Localise(tag, variables);
    }

    /// <summary>
    /// Replaces each {name} in the text with its variable; a name without a variable is left as
    /// it is. A variable holding a key, bare or in braces (a mission's "Name_" key, or
    /// "{Load_Save_Slot_Type_Normal}"), gives that key's text.
    /// </summary>
    public string Interpolate(string text, Dictionary<string, string> variables)
    {
        if (string.IsNullOrEmpty(text) || variables == null || variables.Count == 0)
        {
            return text ?? string.Empty;
        }

        return variablePattern.Replace(text, match =>
        {
            string value;
            if (!variables.TryGetValue(match.Groups[1].Value, out value))
            {
                return match.Value;
            }
            string key = value != null && value.Length > 2 && value[0] == '{' && value[value.Length - 1] == '}' ? value.Substring(1, value.Length - 2) : value;
            return IsValidPath(key) ? Localise(key) : value;
        });
    }

    private void SetTexts(Dictionary<string, string> newTexts)
    {
        texts = newTexts;
        loaded = true;
        localisationChanged?.Invoke();
    }

    private static Dictionary<string, string> ReadTable(string tableLocale)
    {
        var table = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var asset = Resources.Load<TextAsset>(TableFolder + tableLocale);

        if (asset == null)
        {
            if (tableLocale == DefaultLocale)
            {
                Debug.LogErrorFormat("[Localisation] no table at 'Resources/{0}{1}'", TableFolder, tableLocale);
            }
            return table;
        }

        foreach (var record in CSV.RecordsFromCSV(asset.text, "key", "text"))
        {
            string key = record.GetString("key");
            if (!string.IsNullOrEmpty(key))
            {
                table[key.Trim()] = record.GetString("text");
            }
        }

        return table;
    }
}
