/*
 * Lays out the active RectTransform children of a queue parent as a horizontal row, and animates
 * one of them out of the row into a current-action slot while the others slide into place.
 * RefreshChildPositions snaps positions at once, and DOActionToCurrentAction builds a DOTween
 * sequence. Both share queueTween, so a new layout first ends any running one. Children that are
 * inactive or not RectTransforms are skipped, and they leave no gap.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class MissionGameplayActionContainer : MonoBehaviour
	{
		#region Public Interface

		public Vector3 CurrentActionPosition => currentActionTarget.position;
		public RectTransform CurrentActionTarget => currentActionTarget;
		public RectTransform QueueParent => queueParent;

		#endregion // Public Interface

		#region Serialized Data

		[Header("Queue")]
		[SerializeField] private RectTransform queueParent;
		[SerializeField] private float spacing = 12;

		[Header("Current Action")]
		[SerializeField] private RectTransform currentActionTarget;

		[Header("Tween")]
		[SerializeField] private float tweenTime = 0.5f;
		[SerializeField] private Ease tweenEase = Ease.InOutQuad;

		/// <summary>
		/// Last sequence from DOActionToCurrentAction; kept so the next layout call can finish or
		/// kill it.
		/// </summary>
		private Tween queueTween;

		#endregion // Serialized Data

		#region Messages

		private void OnEnable()
		{
			RefreshChildPositions();
		}

		#endregion // Messages

		#region Public Functions

		[ContextMenu("Refresh Child Positions")]
		public void RefreshChildPositions()
		{
			// Finishing the running tween first stops it from moving children after they have been
			// snapped below.
			queueTween?.Kill(true);

			if (queueParent == null)
				return;

			bool atLeastOne = false;

			float nextPos = 0;
			for (int i = 0; i < queueParent.childCount; i++)
			{
				var child = queueParent.GetChild(i);
				// Only active
				if (!child.gameObject.activeSelf) continue;

				var rTf = child as RectTransform;
				if (rTf == null) continue;

				// Each child is centred by its pivot, with spacing only between children. With two
				// children of width 100, pivot 0.5 and spacing 12, the first goes to 50 and the
				// second to 100+50+12=162, leaving nextPos at 212.
				nextPos += rTf.sizeDelta.x * rTf.pivot.x + (atLeastOne ? spacing : 0);

				child.localPosition = new Vector3(nextPos, 0);

				nextPos += rTf.sizeDelta.x * (1f - rTf.pivot.x);
				atLeastOne = true;
			}
		}

		public Tween DOActionToCurrentAction(float delay = 0, int minCurrentIndex = 0)
		{
			queueTween?.Complete(true);

			Sequence s = DOTween.Sequence();

			bool atLeastOne = false;
			bool selectedOne = false;
			float nextPos = 0;
			
			// With a nonzero minimum index the row starts left of zero instead of at zero.
			if (minCurrentIndex != 0) nextPos = -58;

			RectTransform selectedTf = null;
			for (int i = 0; i < queueParent.childCount; i++)
			{
				var child = queueParent.GetChild(i);
				// Only active
				if (!child.gameObject.activeSelf) continue;

				var rTf = child as RectTransform;
				if (rTf == null) continue;

				// The first active RectTransform child at index minCurrentIndex or later is taken
				// out of the row; earlier children stay in the row. Inactive children still count
				// toward i.
				if(!selectedOne && i >= minCurrentIndex)
				{
					selectedTf = rTf;
					selectedOne = true;

					continue;
				}

				nextPos += rTf.sizeDelta.x * rTf.pivot.x + (atLeastOne ? spacing : 0);

				Vector3 end = new Vector3(nextPos, 0);
				// Every tween is inserted at the same delay, so all children move together.
				s.Insert(delay, rTf.DOAnchorPos(end, tweenTime).SetEase(tweenEase));

				nextPos += rTf.sizeDelta.x * (1f - rTf.pivot.x);
				atLeastOne = true;
			}

			if(selectedTf != null)
			{
				// Keeping the world position makes the tween to anchor zero start from where the
				// child was in the queue.
				selectedTf.SetParent(currentActionTarget, true);
				s.Insert(delay, selectedTf.DOAnchorPos(Vector2.zero, tweenTime).SetEase(tweenEase));
			}

			// Runs on unscaled time, so it still plays when Time.timeScale is 0.
			s.SetUpdate(true);
			queueTween = s;
			return s;
		}

		#endregion // Public Functions
	}
}
