/*
 * Places a tutorial popup element beside a target rect inside its parent and turns an arrow toward
 * that target. Align takes the configured side, or works one out for Auto from where the target
 * sits in the parent. It moves the popup's pivot to the edge that faces the target and offsets the
 * popup by the target's size plus an arrow gap. EnsureOnScreen then clamps the popup into the
 * parent's bounds, and PositionArrow shifts the arrow opposite to that clamp. Without a target
 * rect the popup is centred in its parent with no arrow.
 */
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

		/// <summary>
		/// targetWidth and targetHeight are the popup's own size; only the on-screen clamp uses
		/// them.
		/// </summary>
		public void Align(TutorialPopupElement element, float targetWidth, float targetHeight)
		{
			if (element == null)
			{
				Debug.LogError("[TutorialPopup] Alignment requires an element");
				return;
			}
			RectTransform popupContainer = (RectTransform)element.transform;
			// With no target there is nothing to point at, so the popup is centred on its anchor
			// with the arrow hidden.
			if (targetRect == null)
			{
				element.ArrowAnchor.gameObject.SetActive(false);
				popupContainer.pivot = new Vector2(0.5f, 0.5f);
				popupContainer.anchoredPosition = Vector2.zero;
				return;
			}
			// The parent must be a RectTransform. Its size feeds both the Auto choice and the
			// clamp bounds.
			Rect rect = ((RectTransform)popupContainer.parent).rect;
			float parentWidth = rect.width;
			float parentHeight = rect.height;
			Vector2 delta = default(Vector2);
			bool arrowHidden = hideArrow;
			EAlignment eAlignment = this.alignment;
			if (eAlignment == EAlignment.Auto)
			{
				eAlignment = GetAutoAlignment(parentWidth, parentHeight);
			}
			float arrowRotation = 0f;
			switch (eAlignment)
			{
			// Each side puts the pivot on the popup edge nearest the target, so the popup grows
			// away from it. AnchorOffset leaves a gap for the arrow unless the arrow is hidden.
			case EAlignment.Left:
				popupContainer.pivot = new Vector2(1f, 0.5f);
				delta.x -= (arrowHidden ? 0f : element.AnchorOffset);
				arrowRotation = -90f;
				break;
			case EAlignment.Right:
				popupContainer.pivot = new Vector2(0f, 0.5f);
				delta.x += (arrowHidden ? 0f : element.AnchorOffset);
				arrowRotation = 90f;
				break;
			case EAlignment.Above:
				popupContainer.pivot = new Vector2(0.5f, 0f);
				delta.y += (arrowHidden ? 0f : element.AnchorOffset);
				arrowRotation = 180f;
				break;
			case EAlignment.Below:
				popupContainer.pivot = new Vector2(0.5f, 1f);
				delta.y -= (arrowHidden ? 0f : element.AnchorOffset);
				break;
			// OnPosition centres the popup on the target's position, with no edge offset and the
			// arrow forced off.
			case EAlignment.OnPosition:
				arrowHidden = true;
				popupContainer.pivot = new Vector2(0.5f, 0.5f);
				break;
			}
			if (eAlignment != EAlignment.OnPosition)
			{
				Vector2 pivot = popupContainer.pivot;
				// Moves from the target's pivot to the matching target edge. For Left (pivot.x 1)
				// against a target with pivot 0.5 and width 200: (1-1-0.5)*200 = -100, the
				// target's left edge. For Right: (1-0-0.5)*200 = +100.
				delta.x += (1f - pivot.x - targetRect.pivot.x) * targetRect.rect.width;
				delta.y += (1f - pivot.y - targetRect.pivot.y) * targetRect.rect.height;
			}
			// The world position is copied first so that the offset and the clamp then work in the
			// popup's anchored space.
			popupContainer.position = targetRect.position;
			popupContainer.anchoredPosition += delta;
			// delta is reused here to receive how far the clamp moved the popup. The arrow needs
			// that value.
			popupContainer.anchoredPosition = EnsureOnScreen(popupContainer, parentWidth, parentHeight, targetWidth, targetHeight, out delta);
			if (arrowHidden)
			{
				element.ArrowAnchor.gameObject.SetActive(false);
			}
			else
			{
				PositionArrow(element, popupContainer, arrowRotation, delta);
				element.ArrowAnchor.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Anchors the arrow at the popup's pivot, which is the edge facing the target. It then
		/// offsets the arrow by the clamp delta. The popup moved by minus delta, so the arrow keeps
		/// its place relative to the target.
		/// </summary>
		private void PositionArrow(TutorialPopupElement element, RectTransform rect, float arrowRotation, Vector2 delta)
		{
			Vector2 pivot = rect.pivot;
			element.ArrowAnchor.anchorMin = pivot;
			element.ArrowAnchor.anchorMax = pivot;
			element.ArrowAnchor.anchoredPosition = delta;
			// Below uses 0°, Left -90°, Right 90° and Above 180°.
			element.ArrowAnchor.transform.eulerAngles = new Vector3(0f, 0f, arrowRotation);
		}

		/// <summary>
		/// Bounds are in anchored space with a 16-unit margin. Example: parent 1000 wide, anchors
		/// 0.5, popup 300 wide with pivot.x 1: minX = -500+300+16 = -184. An x of -250 gives
		/// delta.x = -66 and x = -184.
		/// </summary>
		private Vector2 EnsureOnScreen(RectTransform rect, float parentWidth, float parentHeight, float targetWidth, float targetHeight, out Vector2 delta)
		{
			float minX = -(parentWidth * rect.anchorMin.x) + targetWidth * rect.pivot.x + 16f;
			float minY = -(parentHeight * rect.anchorMin.y) + targetHeight * rect.pivot.y + 16f;
			float maxX = (parentWidth * (1f - rect.anchorMax.x)) - targetWidth * (1f - rect.pivot.x) - 16f;
			float maxY = (parentHeight * (1f - rect.anchorMax.y)) - targetHeight * (1f - rect.pivot.y) - 16f;
			Vector2 anchoredPosition = rect.anchoredPosition;
			delta = default(Vector2);
			// Each axis is clamped on its own. When minX exceeds maxX, a value below minX ends at
			// minX.
			if (anchoredPosition.x < minX)
			{
				delta.x = anchoredPosition.x - minX;
				anchoredPosition.x = minX;
			}
			else if (anchoredPosition.x > maxX)
			{
				delta.x = anchoredPosition.x - maxX;
				anchoredPosition.x = maxX;
			}
			if (anchoredPosition.y < minY)
			{
				delta.y = anchoredPosition.y - minY;
				anchoredPosition.y = minY;
			}
			else if (anchoredPosition.y > maxY)
			{
				delta.y = anchoredPosition.y - maxY;
				anchoredPosition.y = maxY;
			}
			return anchoredPosition;
		}

		/// <summary>
		/// Turns the target's anchored position into a 0–1 fraction of the span set by its anchors.
		/// InverseLerp clamps the fraction. Example: width 1000, anchors 0.5, x = -300 gives a
		/// fraction of 0.2, so the result is Right.
		/// </summary>
		private EAlignment GetAutoAlignment(float width, float height)
		{
			Vector2 anchorMax = targetRect.anchorMax;
			Vector2 anchorMin = targetRect.anchorMin;
			float left = -(width * anchorMin.x);
			float bottom = -(height * anchorMin.y);
			float right = width * anchorMax.x;
			float top = height * anchorMax.y;
			float horizontalFraction = Mathf.InverseLerp(left, right, targetRect.anchoredPosition.x);
			float verticalFraction = Mathf.InverseLerp(bottom, top, targetRect.anchoredPosition.y);
			// The horizontal test wins. A target in the outer 35% on either side gets a popup on
			// the opposite side. Only a target in the middle band is placed by vertical half.
			if (horizontalFraction < 0.35f)
			{
				return EAlignment.Right;
			}
			if (horizontalFraction > 0.65f)
			{
				return EAlignment.Left;
			}
			// A target in the upper half (fraction ≥ 0.5) gets its popup below it. A target in the
			// lower half gets its popup above.
			if (!(verticalFraction < 0.5f))
			{
				return EAlignment.Below;
			}
			return EAlignment.Above;
		}
	}
}
