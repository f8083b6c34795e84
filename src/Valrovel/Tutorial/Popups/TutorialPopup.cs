using System;
using Valrovel.Tutorial.Validation;
using UnityEngine;

namespace Valrovel.Tutorial.Popups
{
	[Serializable]
	public class TutorialPopup
	{
		public enum EAlignment
		{
			Auto,
			Left,
			Right,
			Above,
			Below,
			OnPosition
		}

		[Header("Alignment")]
		[SerializeField]
		private EAlignment alignment;

		[SerializeField]
		private RectTransform targetRect;

		[SerializeField]
		private bool hideArrow;

		[Header("Data")]
		[Tooltip("The tutorial popup data to create this popup with")]
		public TutorialPopupData popupData;

		public void Align(TutorialPopupElement element, float targetWidth, float targetHeight)
		{
			if (element == null)
			{
				Debug.LogError("[TutorialPopup] Alignment requires an element");
				return;
			}
			// The element's own transform is the container being placed; its parent rect gives the
			// screen bounds.
			RectTransform popupContainer = (RectTransform)element.transform;
			// With no target the popup is centred in its parent and shows no arrow.
			if (targetRect == null)
			{
				element.ArrowAnchor.gameObject.SetActive(false);
				popupContainer.pivot = new Vector2(0.5f, 0.5f);
				popupContainer.anchoredPosition = Vector2.zero;
				return;
			}
			Rect rect = ((RectTransform)popupContainer.parent).rect;
			float num = rect.width;
			float num2 = rect.height;
			Vector2 delta = default(Vector2);
			bool flag = hideArrow;
			EAlignment eAlignment = this.alignment;
			if (eAlignment == EAlignment.Auto)
			{
				eAlignment = GetAutoAlignment(num, num2);
			}
			float arrowRotation = 0f;
			switch (eAlignment)
			{
			case EAlignment.Left:
				popupContainer.pivot = new Vector2(1f, 0.5f);
				// The anchor offset leaves room for the arrow; with the arrow hidden the popup
				// sits flush to the target.
				delta.x -= (flag ? 0f : element.AnchorOffset);
				arrowRotation = -90f;
				break;
			case EAlignment.Right:
				popupContainer.pivot = new Vector2(0f, 0.5f);
				delta.x += (flag ? 0f : element.AnchorOffset);
				arrowRotation = 90f;
				break;
			case EAlignment.Above:
				popupContainer.pivot = new Vector2(0.5f, 0f);
				delta.y += (flag ? 0f : element.AnchorOffset);
				arrowRotation = 180f;
				break;
			case EAlignment.Below:
				popupContainer.pivot = new Vector2(0.5f, 1f);
				delta.y -= (flag ? 0f : element.AnchorOffset);
				break;
			// OnPosition centres the popup on the target and always hides the arrow.
			case EAlignment.OnPosition:
				flag = true;
				popupContainer.pivot = new Vector2(0.5f, 0.5f);
				break;
			}
			// Shifts from the target's pivot to the matching target edge. Example: popup pivot x 0
			// (Right), target pivot 0.5, width 200 gives (1-0-0.5)*200 = +100, its right edge.
			if (eAlignment != EAlignment.OnPosition)
			{
				Vector2 pivot = popupContainer.pivot;
				delta.x += (1f - pivot.x - targetRect.pivot.x) * targetRect.rect.width;
				delta.y += (1f - pivot.y - targetRect.pivot.y) * targetRect.rect.height;
			}
			// World position first so the pivot delta is then applied in the parent's anchored
			// space.
			popupContainer.position = targetRect.position;
			popupContainer.anchoredPosition += delta;
			// Delta now holds how far clamping moved the popup, so the arrow can be shifted back
			// to keep pointing at the target.
			popupContainer.anchoredPosition = EnsureOnScreen(popupContainer, num, num2, targetWidth, targetHeight, out delta);
			if (flag)
			{
				element.ArrowAnchor.gameObject.SetActive(false);
			}
			else
			{
				PositionArrow(element, popupContainer, arrowRotation, delta);
				element.ArrowAnchor.gameObject.SetActive(true);
			}
		}

		private void PositionArrow(TutorialPopupElement element, RectTransform rect, float arrowRotation, Vector2 delta)
		{
			Vector2 pivot = rect.pivot;
			// The arrow is anchored at the popup pivot, the side facing the target, and offset by
			// the clamp amount.
			element.ArrowAnchor.anchorMin = pivot;
			element.ArrowAnchor.anchorMax = pivot;
			element.ArrowAnchor.anchoredPosition = delta;
			element.ArrowAnchor.transform.eulerAngles = new Vector3(0f, 0f, arrowRotation);
		}

		/// <summary>
		/// Clamps the anchored position so the popup, sized targetWidth by targetHeight, stays 16
		/// units inside the parent on every side. Delta is positive when pushed down or left,
		/// negative when pushed up or right, zero when untouched.
		/// </summary>
		private Vector2 EnsureOnScreen(RectTransform rect, float parentWidth, float parentHeight, float targetWidth, float targetHeight, out Vector2 delta)
		{
			float num = -(parentWidth * rect.anchorMin.x) + targetWidth * rect.pivot.x + 16f;
			float num2 = -(parentHeight * rect.anchorMin.y) + targetHeight * rect.pivot.y + 16f;
			float num3 = (parentWidth * (1f - rect.anchorMax.x)) - targetWidth * (1f - rect.pivot.x) - 16f;
			float num4 = (parentHeight * (1f - rect.anchorMax.y)) - targetHeight * (1f - rect.pivot.y) - 16f;
			Vector2 anchoredPosition = rect.anchoredPosition;
			delta = default(Vector2);
			if (anchoredPosition.x < num)
			{
				delta.x = anchoredPosition.x - num;
				anchoredPosition.x = num;
			}
			else if (anchoredPosition.x > num3)
			{
				delta.x = anchoredPosition.x - num3;
				anchoredPosition.x = num3;
			}
			if (anchoredPosition.y < num2)
			{
				delta.y = anchoredPosition.y - num2;
				anchoredPosition.y = num2;
			}
			else if (anchoredPosition.y > num4)
			{
				delta.y = anchoredPosition.y - num4;
				anchoredPosition.y = num4;
			}
			return anchoredPosition;
		}

		/// <summary>
		/// Targets in the left 35% of the parent get a popup on their right, the right 35% on their
		/// left; otherwise above in the lower half and below in the upper half.
		/// </summary>
		private EAlignment GetAutoAlignment(float width, float height)
		{
			Vector2 anchorMax = targetRect.anchorMax;
			Vector2 anchorMin = targetRect.anchorMin;
			float num = -(width * anchorMin.x);
			float num2 = -(height * anchorMin.y);
			float num3 = width * anchorMax.x;
			float num4 = height * anchorMax.y;
			float num5 = Mathf.InverseLerp(num, num3, targetRect.anchoredPosition.x);
			float value = Mathf.InverseLerp(num2, num4, targetRect.anchoredPosition.y);
			if (num5 < 0.35f)
			{
				return EAlignment.Right;
			}
			if (num5 > 0.65f)
			{
				return EAlignment.Left;
			}
			if (!(value < 0.5f))
			{
				return EAlignment.Below;
			}
			return EAlignment.Above;
		}
	}
}
