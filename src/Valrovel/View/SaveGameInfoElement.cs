/*
 * Fills a save slot's summary panel from a SaveInfo: a header with flag, agency name and slot
 * type, a preview image, mission and ranking counts, current research, Mars readiness, and the
 * next and last missions. An empty save hides the panel. Otherwise every field is written and the
 * panel is activated at the end. Initialise only hides the panel.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class SaveGameInfoElement : MonoBehaviour
    {
        [Header("Meta")]
        [SerializeField] private LocalisationVariables variables;
        [Header("Header")]
        [SerializeField] private Image agencyFlag;
        [SerializeField] private TextSetter agencyName;
        [SerializeField] private AutoLocalise gameName;

        
        [Header("Image")]
        [SerializeField] private RawImage previewImage;
        [Header("Info")]
        [SerializeField] private TextSetter completedMissions;
        [SerializeField] private AutoLocalise researchName;
        [SerializeField] private TextSetter researchProgress;
        [SerializeField] private GameObject marsReadiness;
        [SerializeField] private TextSetter marsReadinessProgress;
        [SerializeField] private AutoLocalise nextMissionHeader;
        [SerializeField] private AutoLocalise nextMissionText;
        [SerializeField] private AutoLocalise lastMissionText;
        [SerializeField] private TextSetter[] missionRankings;


        public void Initialise()
        {
            gameObject.SetActive(false);
        }
        
        public void Populate(SaveInfo info)
        {
            if (info.type == SaveType.Empty)
            {
                gameObject.SetActive(false);
                return;
            }

            // Autosave and Internal saves get a type-specific suffix key such as
            // Load_Save_Autosave_Suffix; other types use the save count key.
            string suffixTag = info.type == SaveType.Autosave || info.type == SaveType.Internal ?
                $"Load_Save_{info.type}_Suffix" : "Load_Save_Slot_Field_Save_Count";
            // The variables are passed as alternating name and value arguments.
            variables.Set(
                "gameNumber", info.count,
                "saveNumber", info.saveNumber,
                "suffix", suffixTag);

            bool isCustomSprite = !string.IsNullOrEmpty(info.customSprite);
            Sprite typeSprite;
            // A non-empty custom sprite name takes precedence over the agency type sprite, which
            // depends on whether the Soviet Union has fallen by the save's turn. The flag is shown
            // only if the lookup succeeds.
            agencyFlag.enabled = isCustomSprite
                ? ViewData.TryGetCustomAgencySprite(info.customSprite, out typeSprite)
                : ViewData.TryGetAgencyTypeSprite(info.human, Data.instance.HasSovietUnionFallen(info.turn), out typeSprite);
            agencyFlag.sprite = typeSprite;
            // A custom agency name is shown as typed; otherwise the default name key is built from
            // the agency type and turn.
            agencyName.text = string.IsNullOrEmpty(info.customName)
                ? ScriptableObjectSingleton<Localisation>.instance.Localise("Agency_Default_Name_" + Simulation.AgencyTypeToString(info.human, info.turn))
                : info.customName;
            gameName.tag = "Load_Save_Slot_Type_" + info.type;
            
            previewImage.texture = ViewData.GetSaveInfoTexture(info);
            
            // Shows completed milestones over the total mission template count, for example 12/40.
            completedMissions.text = info.completedMilestonePositions.Length + "/" + Data.instance.missionTemplates.Length;
            for (var i = 0; i < missionRankings.Length; i++) {
                var cell = missionRankings[i];
                // The first three cells count exact positions 1, 2 and 3. Each later cell at index
                // i counts every position of i+1 or more, so with four cells the last one counts
                // fourth place and below.
                var count = info.completedMilestonePositions.Count( x => i < 3 ? x == (i + 1) : x >= (i + 1));
                cell.text = count.ToString();
            }

            if (!string.IsNullOrEmpty(info.researchLocalisationTag))
            {
                researchName.tag = info.researchLocalisationTag;
                researchProgress.gameObject.SetActive(true);
            }
            else
            {
                researchName.tag = "Name_None";
                researchProgress.gameObject.SetActive(false);
            }

            // This is set even when no research is active, in which case the progress object is
            // hidden.
            researchProgress.text = $"{info.researchAmount}/{info.targetResearchAmount}";
            
            // The readiness row appears from era 3 onward, while its text is written in both
            // branches.
            if (info.era >= 3)
            {
                marsReadiness.gameObject.SetActive(true);
                marsReadinessProgress.text = ScriptableObjectSingleton<Localisation>.instance.Localise(
                    "PercentageValue",
                    "value", info.marsReadiness);
            }
            else
            {
                marsReadiness.gameObject.SetActive(false);
                marsReadinessProgress.text = ScriptableObjectSingleton<Localisation>.instance.Localise(
                    "PercentageValue",
                    "value", info.marsReadiness);
            }

            // midMission selects between the on-mission and next-mission header keys.
            nextMissionHeader.tag = info.midMission ? "Load_Save_OnMission" : "Load_Save_NextMission";
            
            if (!string.IsNullOrEmpty(info.missionLocalisationTag))
            {
                nextMissionText.tag = info.missionLocalisationTag;
            }
            else
            {
                nextMissionText.tag = "Name_None";
            }

            if (!string.IsNullOrEmpty(info.lastLocalisationTag))
            {
                lastMissionText.tag = info.lastLocalisationTag;
            }
            else
            {
                lastMissionText.tag = "Name_None";
            }
            
            gameObject.SetActive(true);
        }

        public static string GetSignedNumericalString(int val)
        {
            // Zero counts as positive: 0 gives "+0", and -7 gives "-7".
            return (val >= 0 ? "+" : "-") + Mathf.Abs(val);
        }
    }
}
