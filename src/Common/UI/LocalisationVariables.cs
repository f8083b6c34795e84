using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named values that a localised text interpolates into its string, e.g. "turn" for "{turn}".
/// Set takes name, value pairs; OnChanged tells the texts to redraw.
/// </summary>
public class LocalisationVariables : MonoBehaviour
{
    [Serializable]
    public class TestVariable
    {
        public string key;
        public string value;
    }

    /// <summary>
    /// Values shown in edit mode, in place of those the game sets.
    /// </summary>
    [SerializeField] private TestVariable[] testVariables = new TestVariable[0];

    public readonly Dictionary<string, string> variables = new Dictionary<string, string>();

    public event Action OnChanged;

    /// <summary>
    /// Sets name, value pairs: Set("turn", 3, "year", 1960).
    /// </summary>
    public void Set(params object[] pairs)
    {
        if (pairs.Length % 2 != 0)
        {
            Debug.LogErrorFormat(this, "Localisation variables need name, value pairs; got {0} items", pairs.Length);
        }

        for (int i = 0; i + 1 < pairs.Length; i += 2)
        {
            variables[Convert.ToString(pairs[i])] = Convert.ToString(pairs[i + 1], System.Globalization.CultureInfo.InvariantCulture);
        }

        OnChanged?.Invoke();
    }

    /// <summary>
    /// Sets the name, value pairs of a list built up as name, value, name, value...
    /// </summary>
    public void Set(List<string> pairs)
    {
        Set(pairs.ToArray());
    }

    public void Clear()
    {
        variables.Clear();
        OnChanged?.Invoke();
    }

    public void LoadFromTest()
    {
        foreach (TestVariable variable in testVariables)
        {
            variables[variable.key] = variable.value;
        }
    }
}
