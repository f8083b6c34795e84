/*
 * Singleton settings asset whose Tooltips section holds a delay that defaults to 0.75.
 */
using System;

public class ViewRules : ScriptableObjectSingleton<ViewRules>
{
    public Tooltips tooltips;

    [Serializable]
    public class Tooltips
    {
        public float delay = 0.75f;
    }
}
