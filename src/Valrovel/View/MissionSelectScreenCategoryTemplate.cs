using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// Mission select screen category template.
    /// </summary>
    public class MissionSelectScreenCategoryTemplate : MonoBehaviour
    {
        [SerializeField]
        private AutoLocalise categoryName;

        [SerializeField]
        private GameObject arrowTemplate;

        [SerializeField]
        private MissionSelectScreenMissionTemplate missionButtonTemplate;

        [SerializeField]
        private Transform missionsParent;

        private MonoBehaviourPooler<MissionTemplateInstance, MissionSelectScreenMissionTemplate> missionsPooler;
        private MissionSelectScreen.CategoryData currentCategory;
        private MissionSelectScreen.CategoryData.CategoryType currentCategoryType;

        /// <summary>
        /// Gets parent mission select screen.
        /// </summary>
        [HideInInspector]
        public MissionSelectScreen screen;

        /// <summary>
        /// Setup the category with the given data.
        /// </summary>
        /// <param name="categoryData">Category data.</param>
        public void Setup(MissionSelectScreen.CategoryData categoryData)
        {
            // Category data is cached so SetMissionButton and OnMissionButtonPressed can read
            // request data and pass the category on without it being handed in again.
            this.currentCategory = categoryData;
            this.currentCategoryType = categoryData.type;

            this.categoryName.tag = "Mission_Select_Category_Window_" + categoryData.type;
            // The pooler is built once and reused on later Setup calls, so buttons are recycled
            // rather than created again each time the category is shown.
            this.missionsPooler = this.missionsPooler ?? new MonoBehaviourPooler<MissionTemplateInstance, MissionSelectScreenMissionTemplate>(this.missionButtonTemplate, this.missionsParent);
            // The template itself stays hidden; only pooled copies are shown.
            this.missionButtonTemplate.gameObject.SetActive(false);

            this.RefreshMissions(categoryData.missions);
            // A category with no missions hides itself entirely.
            this.gameObject.SetActive(this.missionsPooler.Instances.Count != 0);
        }

        /// <summary>
        /// Try to select a mission at the given index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <returns><c>True</c> if was able to select.</returns>
        public bool TrySelectMission(int index)
        {
            if (index >= 0 &&
                this.missionsPooler != null &&
                this.missionsPooler.Shortcuts.Count > index)
            {
                // Routes through the same path as a click, so keyboard or pad selection updates
                // the info panel and breadcrumb bar exactly as a press would.
                this.OnMissionButtonPressed(this.missionsPooler.Shortcuts[index], this.missionsPooler.Get(this.missionsPooler.Shortcuts[index]));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Try to select a mission in a grouping.
        /// </summary>
        /// <returns><c>True</c> if was able to select.</returns>
        /// <param name="isLastRow">Is this the last row of missions.</param>
        /// <param name="index">Index of the mission in row.</param>
        /// <param name="rowLength">Number of missions per row.</param>
        public bool TrySelectMissionInRow(bool isLastRow, int index, int rowLength)
        {
            if (this.missionsPooler == null)
            {
                return false;
            }

            if (!isLastRow)
            {
                // An index at or above the row length is wrapped into the first row, e.g. index 7
                // with rows of 3 gives 1, and an index equal to the row length gives 0.
                var newIndex = index >= rowLength ? index % rowLength : index;
                if (this.TrySelectMission(newIndex))
                {
                    return true;
                }
            }
            else
            {
                // determine last missions index in row
                int rowsCount = Mathf.CeilToInt((float)this.missionsPooler.Shortcuts.Count / (float)rowLength);
                // Maps the column onto the last row, e.g. 8 missions in rows of 3 gives 3 rows, so
                // column 1 becomes index 7.
                var newIndex = ((rowsCount - 1) * rowLength) + index;

                // The last row may be short, so a column past its end selects nothing and the call
                // returns false.
                if (this.missionsPooler.Shortcuts.Count > newIndex)
                {
                    if (this.TrySelectMission(newIndex))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Try to select the last mission in the category.
        /// </summary>
        /// <returns><c>True</c> if was able to select.</returns>
        public bool TrySelectLastMissionInCategory()
        {
            // Returns false both before Setup has built the pooler and when the category has no
            // missions.
            if (this.missionsPooler == null || this.missionsPooler.Shortcuts.Count == 0)
            {
                return false;
            }

            var lastIndex = this.missionsPooler.Shortcuts.Count - 1;
            this.OnMissionButtonPressed(this.missionsPooler.Shortcuts[lastIndex], this.missionsPooler.Get(this.missionsPooler.Shortcuts[lastIndex]));
            return true;
        }

        private void RefreshMissions(System.Collections.Generic.List<MissionTemplateInstance> missions)
        {
            // Clears old buttons first so that none from the previous mission list stay visible.
            this.missionsPooler.Clear();
            // Listeners and icons are bound through MapActive straight after the new mission list
            // is applied.
            this.missionsPooler.SetActive(missions, false);
            this.missionsPooler.MapActive(this.SetMissionButton);

            // Only the Mars category shows the progress arrow.
            if (this.currentCategoryType == MissionSelectScreen.CategoryData.CategoryType.MarsMission)
            {
                this.MoveArrowObject();
            }
        }

        private void MoveArrowObject()
        {
            // Walks the leading run of Mars-required missions and stops at the first one that is
            // not, so the arrow follows the last of that run. If the first mission is not
            // Mars-required, the arrow stays hidden.
            MissionSelectScreenMissionTemplate lastCompleteMarsMission = null;

            for (int i = 0; i < this.missionsPooler.Shortcuts.Count; ++i)
            {
                if (!this.missionsPooler.Shortcuts[i].template.isMarsRequiredMission)
                {
                    break;
                }

                lastCompleteMarsMission = this.missionsPooler.Instances[i];
            }

            this.arrowTemplate.SetActive(false);
            if (lastCompleteMarsMission != null)
            {
                // Taking the sibling index and then moving the arrow into the same parent at that
                // index puts the arrow just before that button in the layout order.
                int order = lastCompleteMarsMission.transform.GetSiblingIndex();
                this.arrowTemplate.transform.parent = lastCompleteMarsMission.transform.parent;
                this.arrowTemplate.transform.SetSiblingIndex(order);
                this.arrowTemplate.SetActive(true);
            }
        }

        private void SetMissionButton(MissionTemplateInstance missionInstance, MissionSelectScreenMissionTemplate element)
        {
            if (this.screen == null)
            { // Avoid error in the playtest editor when transitioning in/out of play mode.
                return;
            }

            RequestMissionData requestData;
            // The return value is ignored, so requestData stays at its default when no request
            // data exists for this mission.
            this.currentCategory.TryGetRequestMissionData(missionInstance, out requestData);

            bool isResearchRequirementLocking = !this.screen.Sim.AgencyMeetMissionResearchRequirements(this.screen.agency, missionInstance.template);

            element.name = "Mission: " + missionInstance.template.id;
            element.IsSelected = false;
            // Locked missions never show the new badge, even if they have not been seen yet.
            element.IsNew = !GameStats.HasEntry("MissionSelect", missionInstance.GetStatsId(requestData)) && !isResearchRequirementLocking;
            element.SetIcon(this.screen.agency, this.screen.Sim, missionInstance, this.currentCategoryType, requestData);
            // Buttons are pooled and rebound on every refresh, so old listeners must be removed or
            // one press would fire several handlers.
            element.Toggle.onValueChanged.RemoveAllListeners();
            element.Toggle.onValueChanged.AddListener(isOn =>
            {
                // A toggle also fires when it turns off; only turning on counts as a selection.
                if (isOn)
                {
                    this.OnMissionButtonPressed(missionInstance, element);
                }
            });
        }

        private void OnMissionButtonPressed(MissionTemplateInstance mission, MissionSelectScreenMissionTemplate element)
        {
            // If the mission is not found in the list, index stays 0.
            int index = 0;
            for (int i = 0; i < this.missionsPooler.Shortcuts.Count; i++)
            {
                if (mission == this.missionsPooler.Shortcuts[i])
                {
                    index = i;
                    break;
                }
            }

            ClientViewer.GetViewElement<MissionBreadcrumbBar>().SetupForMissionSelect(mission.template);
            this.screen.RefreshMissionInfo(mission, element, this.currentCategory, index);
        }
    }
}
