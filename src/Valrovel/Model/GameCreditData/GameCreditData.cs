/*
 * Serializable data for one credits entry, holding its object kind (text, localised text or
 * space), its text and its display style. The parameterless constructor gives None, empty text and
 * None, and the read-only properties return the public fields unchanged.
 */
using System;
using UnityEngine;

namespace Valrovel.Model.GameCreditData
{
    [Serializable]
    public class GameCreditData
    {
        public enum EObjectType
        {
            None,
            Text,
            LocalisedText,
            Space
        }

        public enum EStyle
        {
            None,
            Company,
            Role,
            Staff,
            SpecialThanks
        }

        public EObjectType objectType;
        public string text;
        public EStyle style;

        public GameCreditData(EObjectType _objectType, string _text, EStyle _style)
        {
            objectType = _objectType;
            text = _text;
            style = _style;
        }

        public GameCreditData()
        {
            objectType = EObjectType.None;
            text = string.Empty;
            style = EStyle.None;
        }

        public EObjectType ObjectType { get { return objectType; } }
        public string Text { get { return text; } }
        public EStyle Style { get { return style; } }
    }
}
