/*
 * Shows one clickable requirement tile on the Mars readiness screen, holding either a research
 * project or a mission milestone. SetResearch and SetMission each reset what the tile points at,
 * fill in the icon, shadow and completion, and finish with SetNodeVisuals, which picks the
 * completed or unlocked look. A left click or submit runs the onSelect callback built by the last
 * Set call, opening the research screen at that node or mission select for that template.
 * Completed tiles ignore input. Initialise must supply the screen before any click, since the
 * callbacks read that field when they run.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Valrovel.Tutorial.Tooltips;
using Valrovel.View.Research;
using Valrovel.TechTrees.Runtime;

namespace Valrovel.View.RaceToMars
{
	public class MarsReadinessRequirement : MonoBehaviour, IPointerClickHandler, ISubmitHandler,
		IDataBinding<Agency>,
		IDataBinding<Data.Research>,
		IDataBinding<ResearchTreeState>,
		IDataBinding<Data.MarsReadiness.Catergory>,
		IDataBinding<Mission>
	{
		[Header("Progress")]
		[SerializeField] private GameObject      progressObject  = default;
		[SerializeField] private Image           progressFill    = default;
		[Header("Icons")]
		[SerializeField] private Image           image           = default;
		[SerializeField] private GameObject      completedIcon   = default;
		[Header("Shadow")]
		[SerializeField] private Shadow          shadow          = default;
		[Space]
		[SerializeField] private Color           shadowComplete  = default;
		[SerializeField] private Color           shadowUnlocked  = default;
		[Header("Interaction")]
		[SerializeField] private ButtonMultistate button         = default;
		[SerializeField] private UIOnClicks      onClicks        = default;
		[SerializeField] private ButtonAudio     buttonAudio     = default;
		[Header("Sprite Blocks")]
		[SerializeField] private ScriptableSpriteBlock backgroundSpritesUnlocked = default;
		[SerializeField] private ScriptableSpriteBlock backgroundSpritesCompleted = default;
		[Space]
		[SerializeField] private ScriptableSpriteBlock nametagSpritesUnlocked     = default;
		[SerializeField] private ScriptableSpriteBlock nametagSpritesCompleted    = default;
		[Space]
		[SerializeField] private ScriptableColorBlock  textColorsUnlocked         = default;
		[Header("Animated Research Icon")]
		[SerializeField] private AnimatedResearchIcon researchIcon                = default;

		private MarsReadinessState state = default;
		private MarsReadinessScreen screen = default;
		private System.Action       onSelect = default;
		/// <summary>
		/// Drives both the look chosen in SetNodeVisuals and the early return in Select.
		/// </summary>
		private bool completed = false;
		private Data.Research research;
		/// <summary>
		/// A throwaway Mission wrapping the template, built only so the tutorial Mission binding
		/// has something to return; research tiles leave it null.
		/// </summary>
		private Mission tempMission = default;

        public void Initialise(MarsReadinessScreen screen)
        {
            this.screen = screen;
        }

        /// <summary>
        /// If no tech node matches the id, the tile logs an error, clears onSelect and returns
        /// before any visuals change, so it keeps whatever it showed before.
        /// </summary>
        public void SetResearch(MarsReadinessState state, string id)
        {
            this.state = state;
            tempMission = null;

			// Research node cache
            TechNodeData node = state.Simulation.GetNodeFromResearch(id);
            if (node == null)
            {
                onSelect = null;
                Debug.LogError("[MarsReadinessRequirement] Cannot get TechNode");
                return;
            }
            onSelect = () => screen.EnterResearchScreen(node);


			// Icons
			image.enabled = false;
			// The image stays hidden until the sprite callback arrives, and stays hidden if the
			// callback delivers null.
			node.GetResearchImage(state.Agency.type, state.Simulation, (spr) =>
            {
                image.sprite  = spr;
                image.enabled = spr != null;
            });

			// Shadow
			shadow.enabled = node.UseResearchImageShadow();

			// Progress & Completed
			research  = node.GetResearch(state.Agency.type, state.Simulation);
			completed = state.HasCompletedResearch(id);

			// The fill is research progress divided by cost; for example, 30 of 120 gives 0.25.
			// The bar object shows only when progress is not roughly zero and the research is not
			// complete. A cost of zero or less skips the division and hides the bar.
			int researchCost = research.GetCost(state.Agency, state.Simulation);
			if (researchCost > 0)
			{
				// Progress
				float progressPercentage = (float)state.Simulation.GetAgencyResearchProgress(state.Agency, research) / researchCost;

				if (progressFill   != null) progressFill  .fillAmount = progressPercentage;
				if (progressObject != null) progressObject.SetActive(!Mathf.Approximately(0, progressPercentage) && !completed);
			}
			else // Completed
			{
				if (progressObject != null) progressObject.SetActive(false);
				if (progressFill   != null) progressFill  .fillAmount = 0;
			}

			// Check if this is the current research
			if (researchIcon != null) researchIcon.gameObject.SetActive(state.Agency.ActiveResearchNode == node);

            SetNodeVisuals();
        }

        /// <summary>
        /// Clears research so the Data.Research binding returns null for mission tiles, and
        /// switches the shadow off. On a null template it logs, clears onSelect and returns without
        /// changing visuals.
        /// </summary>
        public void SetMission(MarsReadinessState state, Data.MissionTemplate mission)
        {
            this.state = state;
            research = null;
            tempMission = null;

            if (mission == null)
            {
                onSelect = null;
                Debug.LogError("[MarsReadinessRequirement] No Mission Given");
                return;
            }
            tempMission = new Mission
            {
                templateInstance = new Data.MissionTemplateInstance(mission),
            };

            onSelect = () => screen.EnterMissionSelect(mission);
            image.sprite  = ViewData.GetMilestoneSprite(mission.id);
            image.enabled = image.sprite != null;
            shadow.enabled = false;

            completed = state.HasCompletedMilestone(mission);

            SetNodeVisuals();
        }

        /// <summary>
        /// Both branches use textColorsUnlocked; only the background and nametag sprites, the
        /// shadow colour and the click and audio components differ. Additional transition slot 0
        /// gets the nametag sprites and slots 1 to 3 get the text colours.
        /// </summary>
        private void SetNodeVisuals()
        {
            ScriptableSpriteBlock spritesBackground;
            ScriptableSpriteBlock spritesNametag;
            ScriptableColorBlock  colors;

            // Setup visuals and interaction states
            if (completed) // Completed
            {
                spritesBackground = backgroundSpritesCompleted;
                spritesNametag    = nametagSpritesCompleted;
                colors            = textColorsUnlocked;
                shadow  .effectColor  = shadowComplete;

                onClicks   .enabled = false;
                buttonAudio.enabled = false;
            }
            else // Unlocked
            {
                spritesBackground = backgroundSpritesUnlocked;
                spritesNametag    = nametagSpritesUnlocked;
                colors            = textColorsUnlocked;
                shadow.effectColor    = shadowUnlocked;

                onClicks.enabled    = true;
                buttonAudio.enabled = true;
            }

            // Apply visuals
            spritesBackground.ApplyToSelectable   (button);
            spritesNametag   .ApplyToAdditionalTransition(button, 0);
            colors           .ApplyToAdditionalTransition(button, 1);
            colors           .ApplyToAdditionalTransition(button, 2);
            colors           .ApplyToAdditionalTransition(button, 3);

			// Checkbox
			completedIcon.SetActive(completed);
        }

		/// <summary>
		/// Runs the tile's action, then makes this button the selected UI object if it is not
		/// already, so keyboard or controller focus follows the click.
		/// </summary>
		private void Select()
        {
			if (completed) return;

			onSelect?.Invoke();

			if (EventSystem.current.currentSelectedGameObject != gameObject)
			{
				button.OnSelect(null);
				button.Select();
			}
        }

		// IPointerClickHandler
		public void OnPointerClick(PointerEventData eventData)
		{
			// Right and middle clicks are ignored.
			if(eventData.button != PointerEventData.InputButton.Left) return;

			Select();
		}

		// ISubmitHandler
		public void OnSubmit(BaseEventData eventData) => Select();

		// IDataBinding<> Tutorial Hooks
		Agency                     IDataBinding<Agency>.GetBinding()                     => state.Agency;
		Data.Research              IDataBinding<Data.Research>.GetBinding()              => research;
		/// <summary>
		/// Reads the tree state from the research tree screen's view element, not from this tile's
		/// state.
		/// </summary>
		ResearchTreeState          IDataBinding<ResearchTreeState>.GetBinding()          => ClientViewer.GetViewElement<ResearchTreeScreen>().TreeState;
		/// <summary>
		/// Returns the expertise category of the agency's current readiness, whatever the tile
		/// shows.
		/// </summary>
		Data.MarsReadiness.Catergory IDataBinding<Data.MarsReadiness.Catergory>.GetBinding() => state.Agency.marsReadinessCurrent.GetCategory<Data.MarsReadiness.Expertise>();
		Mission                    IDataBinding<Mission>.GetBinding()                    => tempMission;

	}

}
