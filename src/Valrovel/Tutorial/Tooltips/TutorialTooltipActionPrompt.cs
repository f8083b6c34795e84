/*
 * Shows a single line of prompt text, with an optional input glyph, from a tutorial action
 * context. Callers run SetDirty, then SetContent or Refresh, then Clean. Only a successful SetText
 * marks the prompt as having content. Clean hides the object when nothing was written since the
 * last SetDirty.
 */
using Valrovel.View;
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipActionPrompt : MonoBehaviour
	{
		[SerializeField]
		private TextSetter actionText;
		
		/// <summary>
		/// Last context passed to SetContent, reused by Refresh to redraw without a new context.
		/// </summary>
		private TutorialTooltipActionContext cachedContext;
		private bool hasContent;
		
		public void SetDirty()
		{
			hasContent = false;
		}

		public void Clean()
		{
			// Shows the object only if SetText ran since the last SetDirty.
			gameObject.SetActive(hasContent);
		}
		
		public void SetContent(TutorialTooltipActionContext context)
		{
			// A null context keeps the previous cached context, so Refresh still redraws the old
			// one.
			if (context == null)
			{
				return;
			}
			
			cachedContext = context;
			Refresh();
		}

		public void Refresh()
		{
			if (cachedContext == null)
			{
				return;
			}

			// Picks the private overload by runtime type. A context of another subclass writes
			// nothing and leaves hasContent unchanged.
			switch (cachedContext)
			{
				case TutorialTooltipStaticActionContext staticContext:
				{
					// Overload resolution picks the private overload for the specific type here,
					// so this is not a recursive call.
					SetContent(staticContext);
					break;
				}
				
				case TutorialToggleValidationActionContext validationContext:
				{
					SetContent(validationContext);
					break;
				}
				
				case TutorialToggleResearchActionContext researchContext:
				{
					SetContent(researchContext);
					break;
				}
			}
		}

		private void SetContent(TutorialTooltipStaticActionContext context)
		{
			if (string.IsNullOrEmpty(context.actionLocalisation))
			{
				return;
			}
				
			SetText(context.action, context.actionLocalisation);
		}
		
		private void SetContent(TutorialToggleValidationActionContext context)
		{
			// Every input the check needs must be present. Otherwise no text is set and the prompt
			// stays empty after Clean.
			if (context.validation == null
			    || string.IsNullOrEmpty(context.isValidLocalisation)
			    || string.IsNullOrEmpty(context.isNotValidLocalisation)
			    || context.agency == null
			    || context.simulation == null)
			{
				return;
			}

			var validation = context.validation.IsValid(context.agency, context.simulation, context.mission);
			SetText(context.action, validation ? context.isValidLocalisation : context.isNotValidLocalisation);
		}
		
		private void SetContent(TutorialToggleResearchActionContext context)
		{
			if (context.researchTreeState == null
			    || context.research == null)
			{
				return;
			}
			
			// Completed is checked first, then unlockable, so a completed item never shows the
			// unavailable text.
			if (context.researchTreeState.IsResearchCompleted(context.research))
			{
				// Completed research shows only text, with no input glyph, since there is nothing
				// left to toggle.
				SetText(UIAction.None, context.isCompleteLocalisation);
			}
			else if (!context.researchTreeState.IsResearchUnlockable(context.research))
			{
				SetText(context.action, context.isUnavailableLocalisation);
			}
			else
			{
				// Chooses the set or not-set text by whether this item is the tree's active
				// research.
				var isResearchActive = context.researchTreeState.ActiveResearch == context.research;
				SetText(context.action, isResearchActive ? context.isSetLocalisation : context.isNotSetLocalisation);
			}
		}

		private void SetText(UIAction action, string localisation)
		{
			var localisedText = ScriptableObjectSingleton<Localisation>.instance.Localise(localisation);
			// Any action other than None is prefixed with a glyph tag named after the enum value,
			// followed by a space and the localised text.
			actionText.text = action != UIAction.None ? $"<glyph name=\"{action.ToString()}\"/> {localisedText}" : localisedText;
			hasContent = true;
		}
	}
}
