/*
 * A list row for one vehicle upgrade in the designer. Setup compares the upgrade's point cost with
 * the points available and checks whether a crew-survival upgrade has no effect on an unmanned
 * mission. It then styles the row as normal or invalid, and passes the double-click callback to
 * the base class only when the upgrade is both affordable and effective.
 */
using UnityEngine;
using UnityEngine.UI;

using static Valrovel.Data;

namespace Valrovel.View.VehicleDesigner
{
	public class VehicleUpgradeListItem : ContractorUpgradeListItem<VehicleUpgrade>
	{
		#region Fields

		[Header("Upgrade Point Cost")]
		[SerializeField]
		private TextSetter textUpgradePoints;
		[SerializeField]
		private TextSetter textUpgradePointsToggled;
		[SerializeField]
		private Image iconUpgradePoints;

		[Header("Warning Icon")]
		[SerializeField]
		private Image iconCritical;

		[Header("Selected Background Sprites")]
		[SerializeField]
		private Image selectedBg;
		[SerializeField]
		private Sprite defaultSelectedBG;
		[SerializeField]
		private Sprite invalidSelectedBG;
		[SerializeField]
		private Sprite warningSelectedBG;

		/// <summary>
		/// The id of the "no upgrade" entry; it matches a null selection and is never flagged as
		/// new.
		/// </summary>
		private const string EmptyId = "Upgrade_None";

		#endregion

		public override void Setup(VehicleDesignerState state, VehicleUpgrade data, System.Action<VehicleUpgrade> callback, System.Action onDouble)
		{
			// Crew-survival upgrades count as having no effect unless the state is manned.
			bool upgradeNoEffectOnMission = !state.IsManned && (data.effect.type == VehicleUpgrade.Effect.EType.CrewSurviveLaunch || data.effect.type == VehicleUpgrade.Effect.EType.CrewSurviveMission);
			
			int pointsCost = state.GetVehicleUpgradePointsCost(data);
            int pointsTotal = state.GetVehicleUpgradePoints();

            bool canAffordUpgrade = pointsCost <= pointsTotal;

            textUpgradePoints.text = textUpgradePointsToggled.text = pointsCost.ToString();

            SetVisuals(canAffordUpgrade, upgradeNoEffectOnMission);

            // Unaffordable or ineffective rows get no double-click action, while the single-click
            // callback is passed unchanged.
            var double_callback = canAffordUpgrade && !upgradeNoEffectOnMission ? onDouble : null;
			base.Setup(state, data, callback, double_callback);
		}

		public override bool CompareData(VehicleUpgrade other)
		{
			// The empty entry matches null; otherwise ids are compared, and a null other never
			// matches a real upgrade.
			return (this.data.id == EmptyId && other == null) || (other != null && this.data.id == other.id);
		}

		protected override bool IsNew()
		{
			// An upgrade counts as new until GameStats has an entry for its id under
			// VehicleUpgrade; MarkAsSeen writes that entry the first time.
			return data.id != EmptyId && !GameStats.HasEntry("VehicleUpgrade", data.id);
		}

        protected override void MarkAsSeen()
        {
            if (IsNew())
				GameStats.Set("VehicleUpgrade", data.id);
        }

		protected override string GetName(Agency agency)
		{
			return data.NameLocalised;
		}

		private void SetVisuals(bool canAffordUpgrade, bool upgradeNoEffectOnMission)
		{
			if (canAffordUpgrade && !upgradeNoEffectOnMission)
			{
				// DefaultEvents
				defaultBlock.ApplyToToggle(toggle);
				selectedBg.sprite = defaultSelectedBG;

				iconCritical.gameObject.SetActive(false);

				SetMaterialOnSelectionGraphics(useStencilMaterial: false);
			}
			else
			{
				invalidBlock.ApplyToToggle(toggle);
				selectedBg.sprite = invalidSelectedBG;

				iconCritical.gameObject.SetActive(true);


				SetMaterialOnSelectionGraphics(useStencilMaterial: true);
			}
		}

		protected override Sprite GetSprite()
		{
			return ViewData.GetVehicleUpgradeSprite(data);
		}
	}
}
