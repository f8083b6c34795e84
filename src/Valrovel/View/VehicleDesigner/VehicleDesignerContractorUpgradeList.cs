/*
 * Shows a pooled list of either contractors or vehicle upgrades for the vehicle being designed,
 * picked by the mode set through SetListMode before Enable. Enable rebuilds the list, queues a
 * delayed auto-selection of the current choice, shows up to two construction trait effects of the
 * payload and fades the panel in. Picking an item writes the choice into the shared
 * VehicleDesignerState. SaveAndExit commits the changes. The back action restores the design
 * instead. Both then return to vehicle select in Designer mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Model.ConstructionTraits;
using static Valrovel.Data;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
	public class VehicleDesignerContractorUpgradeList : MonoBehaviour, IVehicleDesignerElement
	{
		/// <summary>
		/// Decides which data set RefreshList builds, which label key the header gets, which item
		/// is auto-selected and whose selection Disable marks as seen.
		/// </summary>
		public enum ListMode
		{
			Contractors = 0,
			Upgrades = 1
		}

		[Header("Header")]
		[SerializeField]
		private AutoLocalise listName;

		[Header("List")]
		[SerializeField]
		private ContractorListItem contractorTemplate;

		[SerializeField]
		private VehicleUpgradeListItem upgradeTemplate;

		[SerializeField]
		private RectTransform listParent;

		[Header("Canvas Groups")]
		[SerializeField]
		private CanvasGroup mainCanvasGroup;

		[Header("Animation")]
		[SerializeField]
		private float tweenTime = 0.25f;

		[SerializeField]
		private Ease tweenEase = Ease.InOutQuad;

		[Header("Construction Traits")]
		[SerializeField]
		private ConstructionReportTraitEffect[] constructionReportTraits;

		private ReusableSimplePooler<ContractorListItem> contractorsPooler;

		private ReusableSimplePooler<VehicleUpgradeListItem> upgradesPooler;

		private VehicleDesignerScreen screen;

		private VehicleDesignerState state;

		private ListMode mode;

		/// <summary>
		/// Set by Enable so the first SetContractor or SetUpgrade call afterwards passes silent:
		/// false to the state; every later call in the same session passes silent: true.
		/// </summary>
		private bool forceRefresh;

		/// <summary>
		/// Discards edits through RestoreDesign; SaveAndExit is the path that keeps them.
		/// </summary>
		public Action BackOverride => delegate
		{
			state.RestoreDesign();
			screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
		};

		/// <summary>
		/// Must run before Enable. Both poolers share listParent, so items of both kinds are
		/// parented under the same transform; each new instance is initialised once through the
		/// callback.
		/// </summary>
		public void Initialise(VehicleDesignerScreen screen)
		{
			this.screen = screen;
			contractorsPooler = new ReusableSimplePooler<ContractorListItem>(contractorTemplate, listParent, 13, delegate(ContractorListItem i)
			{
				i.Initialise();
			});
			upgradesPooler = new ReusableSimplePooler<VehicleUpgradeListItem>(upgradeTemplate, listParent, 23, delegate(VehicleUpgradeListItem i)
			{
				i.Initialise();
			});
		}

		public void SetListMode(ListMode mode)
		{
			this.mode = mode;
		}

		public void Enable(VehicleDesignerState state)
		{
			forceRefresh = true;
			this.state = state;
			// The mode must already be set here, since the header key is chosen from it.
			listName.tag = ((mode == ListMode.Contractors) ? "Contractors" : "Vehicle_Designer_Upgrades");
			// RefreshList's Reuse calls sit between SetDirty and Clean on both poolers, so this
			// order must be kept; the pooler for the mode not shown gets no Reuse calls in
			// between.
			contractorsPooler.SetDirty();
			upgradesPooler.SetDirty();
			RefreshList();
			contractorsPooler.Clean();
			upgradesPooler.Clean();
			if (mode == ListMode.Contractors)
			{
				// Deferred through Delay(1) rather than run now, so state.TempVehicle is read when
				// the delay fires, not at Enable time.
				MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, delegate
				{
					AutoSelect<Data.Contractor, ContractorListItem>(contractorsPooler, state.TempVehicle.contractor);
				});
			}
			else
			{
				MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(1, delegate
				{
					AutoSelect<Data.VehicleUpgrade, VehicleUpgradeListItem>(upgradesPooler, state.TempVehicle.vehicleUpgrade);
				});
			}
			ShowPayloadConstructionTraits();
			EnableCanvasGroup(mainCanvasGroup);
		}

		/// <summary>
		/// Clears the static selection for the item type, then reuses one pooled item per entry,
		/// wiring SetContractor or SetUpgrade and SaveAndExit as callbacks. Contractors are matched
		/// against state.GetContractor(), upgrades against TempVehicle.vehicleUpgrade.
		/// </summary>
		private void RefreshList()
		{
			ListMode listMode = mode;
			if (listMode != ListMode.Contractors)
			{
				if (listMode == ListMode.Upgrades)
				{
					ContractorUpgradeListItem<Data.VehicleUpgrade>.ResetSelected();
					foreach (Data.VehicleUpgrade upgrade in state.Upgrades)
					{
						VehicleUpgradeListItem vehicleUpgradeListItem = upgradesPooler.Reuse();
						vehicleUpgradeListItem.Setup(state, upgrade, SetUpgrade, SaveAndExit);
						vehicleUpgradeListItem.SetSelected(state.TempVehicle.vehicleUpgrade);
					}
				}
			}
			else
			{
				ContractorUpgradeListItem<Data.Contractor>.ResetSelected();
				foreach (Data.Contractor contractor in state.Contractors)
				{
					ContractorListItem contractorListItem = contractorsPooler.Reuse();
					contractorListItem.Setup(state, contractor, SetContractor, SaveAndExit);
					contractorListItem.SetSelected(state.GetContractor());
				}
			}
		}

		private void SetContractor(Data.Contractor contractor)
		{
			state.UpdateContractor(contractor, silent: !forceRefresh);
			forceRefresh = false;
		}

		private void SetUpgrade(Data.VehicleUpgrade upgrade)
		{
			// The "Upgrade_None" entry maps to null, so the state receives no upgrade rather than
			// that entry.
			if (upgrade.id == "Upgrade_None")
			{
				upgrade = null;
			}
			state.UpdateUpgrade(upgrade, silent: !forceRefresh);
			forceRefresh = false;
		}

		public void SaveAndExit()
		{
			state.SaveChanges();
			screen.OpenVehicleSelect(VehicleDesignerSelectVehicle.EMode.Designer);
		}

		/// <summary>
		/// An empty pool returns without selecting or scrolling. Otherwise the first item whose
		/// CompareData matches active and whose Data is non-null is selected; failing that, or when
		/// active is null, the first active item is. Example: active null with three items selects
		/// item 0 and scrolls it into view.
		/// </summary>
		private void AutoSelect<T, I>(SimplePooler<I> pooler, T active) where I : ContractorUpgradeListItem<T>
		{
			if (pooler.Count <= 0)
			{
				return;
			}
			ContractorUpgradeListItem<T> contractorUpgradeListItem = null;
			bool found = false;
			if (active != null)
			{
				I match = pooler.Active.FirstOrDefault((I i) => i.CompareData(active));
				if (match != null && match.Data != null)
				{
					contractorUpgradeListItem = match.Select();
					found = true;
				}
			}
			if (!found)
			{
				contractorUpgradeListItem = pooler.Active[0].Select();
			}
			screen.ScrollToShowItem(contractorUpgradeListItem.gameObject);
		}

		/// <summary>
		/// With no payload it returns before hiding any trait widgets. Otherwise all are hidden,
		/// then only the first one or two effects get a widget; with three effects, slots 0 and 1
		/// show effects 0 and 1.
		/// </summary>
		private void ShowPayloadConstructionTraits()
		{
			if (state.Payload == null)
			{
				return;
			}
			foreach (ConstructionReportTraitEffect constructionReportTraitEffect in constructionReportTraits)
			{
				constructionReportTraitEffect.gameObject.SetActive(value: false);
			}
			if (state.Payload.ConstructionTrait != null)
			{
				List<ConstructionTraitEffect> list = state.Payload.ConstructionTrait.Effects.ToList();
				if (list.Count > 0)
				{
					constructionReportTraits[0].gameObject.SetActive(value: true);
					constructionReportTraits[0].Refresh(state.Payload.ConstructionTrait, list[0], "");
					if (list.Count > 1)
					{
						constructionReportTraits[1].gameObject.SetActive(value: true);
						constructionReportTraits[1].Refresh(state.Payload.ConstructionTrait, list[1], "");
					}
				}
			}
		}

		/// <summary>
		/// Marks the current selection of the shown item type as seen, hides every trait widget and
		/// fades out.
		/// </summary>
		public void Disable()
		{
			if (mode == ListMode.Contractors)
			{
				ContractorUpgradeListItem<Data.Contractor>.MarkSelectedAsSeen();
			}
			else
			{
				ContractorUpgradeListItem<Data.VehicleUpgrade>.MarkSelectedAsSeen();
			}
			foreach (ConstructionReportTraitEffect constructionReportTraitEffect in constructionReportTraits)
			{
				constructionReportTraitEffect.gameObject.SetActive(value: false);
			}
			DisableCanvasGroup(mainCanvasGroup);
		}

		/// <summary>
		/// DOKill stops any running fade-out first, so its onComplete cannot deactivate the object
		/// after this fade-in begins.
		/// </summary>
		private void EnableCanvasGroup(CanvasGroup cg, bool instant = false)
		{
			cg.DOKill();
			if (instant)
			{
				cg.alpha = 1f;
				cg.gameObject.SetActive(value: true);
			}
			else
			{
				cg.gameObject.SetActive(value: true);
				cg.DOFade(1f, tweenTime).SetEase(tweenEase);
			}
		}

		/// <summary>
		/// No DOKill here; the object is deactivated only when the fade to zero completes.
		/// </summary>
		private void DisableCanvasGroup(CanvasGroup cg, bool instant = false)
		{
			if (instant)
			{
				cg.alpha = 0f;
				cg.gameObject.SetActive(value: false);
			}
			else
			{
				cg.DOFade(0f, tweenTime).SetEase(tweenEase).onComplete += delegate
				{
					cg.gameObject.SetActive(value: false);
				};
			}
		}
	}
}
