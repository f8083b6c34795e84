/*
 * Shows one agency's progress entry in a save's details: the flag, the localised default name, and
 * either a percentage or a locked marker. The nested AgencyProgress struct holds the same three
 * inputs that Populate takes, with value equality over all of them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class SaveDetailsAgencyProgress : MonoBehaviour
    {
        [SerializeField] private Image agencyFlag;
        [SerializeField] private TextSetter agencyName;
        [SerializeField] private TextSetter progressText;
        [SerializeField] private GameObject lockedState;

        public void Populate(Agency.Type type, int progress, bool hasSovietUnionFallen)
        {
            // The flag image is enabled only if the sprite lookup succeeded; the sprite is
            // assigned either way.
            agencyFlag.enabled = ViewData.TryGetAgencyTypeSprite(type, hasSovietUnionFallen, out Sprite typeSprite);
            agencyFlag.sprite = typeSprite;

            // Before the Soviet Union falls, Russia uses the Soviet_Union name key; every other
            // case uses the enum name.
            string flagName = !hasSovietUnionFallen && type == Agency.Type.Russia ? "Soviet_Union" : type.ToString();

            agencyName.text = ScriptableObjectSingleton<Localisation>.instance.Localise("Agency_Default_Name_" + flagName);
            // A negative progress marks an agency with no launches: for -1 the text is still set
            // to "-1%" but hidden, and the locked state is shown instead.
            var hasLaunches = progress >= 0;
            progressText.text = $"{progress}%";

            progressText.gameObject.SetActive(hasLaunches);
            lockedState.gameObject.SetActive(!hasLaunches);
            this.gameObject.SetActive(true);
        }

        public struct AgencyProgress : IEquatable<AgencyProgress>
        {
            public Agency.Type type;
            public int progress;
            public bool hasSovietUnionFallen;

            public AgencyProgress(Agency.Type type, int progress, bool hasSovietUnionFallen)
            {
                this.type = type;
                this.progress = progress;
                this.hasSovietUnionFallen = hasSovietUnionFallen;
            }

            public bool Equals(AgencyProgress other)
            {
                return type == other.type && progress == other.progress && hasSovietUnionFallen == other.hasSovietUnionFallen;
            }
            
            public override int GetHashCode()
            {
                // Hashes the same three fields that Equals compares, so equal values hash alike.
                return (type, progress, hasSovietUnionFallen).GetHashCode();
            }
        }
    }

}
