/*
 * Passes a target behaviour into tutorial tooltip contexts: Bind hands this component to each
 * non-null context of a tooltip event, and contexts can read typed values back through
 * TryGetValue.
 */
using Valrovel.Tutorial.Tooltips;
using System.Collections.Generic;
using UnityEngine;

namespace Valrovel.Tutorial
{
	public class DataBinding : MonoBehaviour
	{
		public MonoBehaviour target;

		public void Bind(TutorialTooltipEvent tooltip)
		{
			// With no target or no tooltip, no context is called.
			if (target == null || tooltip == null)
			{
				return;
			}

			List<BaseTutorialTooltipContext> contexts = tooltip.Context;
			if (contexts == null)
			{
				return;
			}

			foreach (BaseTutorialTooltipContext context in contexts)
			{
				if (!(context == null))
				{
					context.TryBindData(this);
				}
			}
		}

		public void Bind(TutorialTooltipRewardEvent tooltip)
		{
			if (target == null || tooltip == null)
			{
				return;
			}

			List<BaseTutorialTooltipContext> contexts = tooltip.Context;
			if (contexts == null)
			{
				return;
			}

			foreach (BaseTutorialTooltipContext context in contexts)
			{
				if (context != null)
				{
					context.TryBindData(this);
				}
			}
		}

		public T TryGetValue<T>()
		{
			if (target == null)
			{
				return default(T);
			}

			IDataBinding<T> dataBinding;
			// A value comes only from a target that implements IDataBinding of exactly T; any
			// other target, or none, yields default(T).
			if ((dataBinding = target as IDataBinding<T>) != null)
			{
				return dataBinding.GetBinding();
			}

			return default(T);
		}
	}
}
