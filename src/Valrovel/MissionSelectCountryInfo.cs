/*
 * Country row whose properties read and write the shown name and victory points directly on the
 * TextMeshPro labels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Valrovel
{
    public class MissionSelectCountryInfo : MonoBehaviour
    {
        [SerializeField]
        private Image m_icon;

        [SerializeField]
        private TextMeshProUGUI m_countryName;

        [SerializeField]
        private TextMeshProUGUI m_victoryPoints;

        /// <summary>
        /// Swaps the Image reference itself, not its sprite.
        /// </summary>
        public Image Icon
        {
            get { return m_icon; }
            set { m_icon = value; }
        }

        public string CountryName
        {
            get { return m_countryName.text; }
            set { m_countryName.text = value; }
        }

        public int VictoryPoints
        {
            // Parsing round-trips a value set here, such as 12, but any other label text throws.
            get { return Int32.Parse(m_victoryPoints.text); }
            set { m_victoryPoints.text = value.ToString(); }
        }
    }
}
