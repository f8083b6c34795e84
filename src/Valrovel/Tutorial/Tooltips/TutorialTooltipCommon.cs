/*
 * Fills and shows a tutorial tooltip's header, subheader and description from a common context.
 * The three has-flags follow the same cycle as the action prompt. SetDirty clears them, SetContent
 * sets the flag of each part that got a non-empty tag, and Clean turns objects on or off from
 * those flags. Refresh runs the full cycle on the last context.
 */
using UnityEngine;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipCommon : MonoBehaviour
	{
		[Header("View")]
		[SerializeField]
		private GameObject headerObject;
		[SerializeField]
		private AutoLocalise headerText;
		[SerializeField]
		private AutoLocalise subheaderText;
		[SerializeField]
		private AutoLocalise descriptionText;
		
		private TutorialTooltipCommonContext cachedContext;
		
		private bool hasHeader;
		private bool hasSubheader;
		private bool hasDescription;

		/// <summary>
		/// The whole tooltip section stays visible if any one of the three parts has text.
		/// </summary>
		private bool HasContent => hasHeader || hasSubheader || hasDescription;
		
		public void SetDirty()
		{
			hasHeader = false;
			hasSubheader = false;
			hasDescription = false;
		}

		public void Clean()
		{
			// The header container stays on while either the header or the subheader has text.
			// Only the text element that is actually empty is hidden.
			if (hasHeader || hasSubheader)
			{
				headerText.gameObject.SetActive(hasHeader);
				subheaderText.gameObject.SetActive(hasSubheader);
				
				headerObject.SetActive(true);
			}
			else
			{
				headerObject.SetActive(false);
			}

			descriptionText.gameObject.SetActive(hasDescription);
			gameObject.SetActive(HasContent);
		}

		/// <summary>
		/// Moves the description below any siblings, but only when it is shown.
		/// </summary>
		public void SetDescriptionAsLastSibling()
		{
			if (descriptionText == null
			    || !hasDescription)
			{
				return;
			}
			
			descriptionText.transform.SetAsLastSibling();
		}
		
		public void Refresh()
		{
			if (cachedContext == null)
			{
				return;
			}
			
			SetDirty();
			SetContent(cachedContext);
			Clean();
		}

		/// <summary>
		/// Caches the context for Refresh. It does not clear old flags, so callers run SetDirty
		/// first to drop parts that are now empty.
		/// </summary>
		public void SetContent(TutorialTooltipCommonContext context)
		{
			cachedContext = context;
			var headerTag = context.GetHeaderTag(out var localiseHeader, out var headerArgs);
			var subheaderTag = context.GetSubheaderTag();
			var descriptionTag = context.GetDescriptionTag(out var descriptionArgs);
			
			if (!string.IsNullOrEmpty(headerTag))
			{
				// A localised header sets a tag for AutoLocalise to resolve; a raw header bypasses
				// localisation and writes the text directly.
				if (localiseHeader)
				{
					headerText.ignoreLocalisation = false;
					headerText.tag = headerTag;
				}
				else
				{
					headerText.ignoreLocalisation = true;
					headerText.text = headerTag;
				}
				
				// Arguments are applied only when both the component's variables and the arguments
				// exist; otherwise earlier variables stay in place.
				if (headerText.variables != null
				    && headerArgs != null)
				{
					headerText.variables.Set(headerArgs);
				}
				
				hasHeader = true;
			}

			if (!string.IsNullOrEmpty(subheaderTag))
			{
				subheaderText.tag = subheaderTag;
				hasSubheader = true;
			}

			if (!string.IsNullOrEmpty(descriptionTag))
			{
				descriptionText.tag = descriptionTag;
				if (descriptionText.variables != null
				    && descriptionArgs != null)
				{
					descriptionText.variables.Set(descriptionArgs);
				}
				hasDescription = true;
			}
		}
	}
}
