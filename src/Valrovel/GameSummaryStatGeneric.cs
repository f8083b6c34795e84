/*
 * Stat row that takes a localisation tag for its name and literal text for its value.
 */
using UnityEngine;

namespace Valrovel
{
    public class GameSummaryStatGeneric : GameSummaryStatBase
    {
        public void Set(string nameTag, string valueString)
        {
            textStatName.tag = nameTag;
            textStatValue.text = valueString;
        }
    }
}
