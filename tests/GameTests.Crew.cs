using System.Linq;
using Valrovel;
using Valrovel.View;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Crew, training and the agency's resources, through their screens.</summary>
public partial class GameTests
{
    [Fact]
    public void T7F_CrewScreenHiresRenamesAndDismissesRecruits()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        BuildAstronautTraining(controller);
        Assert.Equal(3, agency.astronautRecruitPool.Count);

        viewer.EnterCrewContext();
        Game.Pump(() => controller.gameUI.state == viewer.stateCrew && !controller.gameUI.IsProcessing);
        CrewScreen screen = controller.gameUI.GetElement<CrewScreen>();
        CrewPanelMemberList list = Field<CrewPanelMemberList>(screen, "crewList");
        TextSetter cardName = Field<TextSetter>(Field<CrewMemberInfoPanel>(screen, "crewInfo"), "crewMemberName");

        CrewMember Pick(int index)
        {
            CrewMemberNameButton name = list.GetComponentsInChildren<CrewMemberNameButton>().OrderBy(b => b.Crew.guid).ElementAt(index);
            PointerEventData click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1 };
            ExecuteEvents.Execute(name.gameObject, click, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(name.gameObject, click, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(name.gameObject, click, ExecuteEvents.pointerClickHandler);
            Assert.Same(name.Crew, list.SelectedCrewMember);
            Assert.Equal(name.Crew.Name, cardName.text);
            return name.Crew;
        }

        // Two recruits hired: each is picked from the list and the hire button pressed.
        int funds = agency.funds;
        CrewMember first = Pick(1);
        Field<Button>(screen, "hireButton").onClick.Invoke();
        CrewMember second = Pick(0);
        Field<Button>(screen, "hireButton").onClick.Invoke();
        Assert.Equal(new[] { first.guid, second.guid }, agency.astronauts.Select(a => a.guid));
        Assert.Equal(funds - first.hireCost - second.hireCost, agency.funds);

        // One renamed through the rename popup.
        Field<Toggle>(list, "manageCrewTab").isOn = true;
        CrewMember renamed = Pick(0);
        Field<Button>(screen, "renameButton").onClick.Invoke();
        GenericPopupElement popup = QueuedPopup<GenericPopupElement>(controller);
        Field<TMP_InputField>(popup, "inputField").text = "Ada Rookie";
        Field<Button[]>(popup, "buttons")[1].onClick.Invoke();
        Assert.Equal("Ada Rookie", renamed.Name);
        Assert.Equal("Ada Rookie", cardName.text);

        // The other dismissed through the dismiss popup.
        CrewMember dismissed = Pick(1);
        Field<Button>(screen, "dismissButton").onClick.Invoke();
        Field<Button[]>(QueuedPopup<GenericPopupElement>(controller), "buttons")[1].onClick.Invoke();
        Assert.Equal(new[] { renamed.guid }, agency.astronauts.Select(a => a.guid));
        Assert.Equal(CrewMember.State.Fired, dismissed.state);
        Assert.Single(list.GetComponentsInChildren<CrewMemberNameButton>());
    }

    // The astronaut training building, researched and built as the base job does, then finished.
    static void BuildAstronautTraining(Controller controller)
    {
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        Assert.True(viewer.client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.CompleteAllResearch }, true));
        Data.Building training = agency.baseLayout.cells
            .Select(c => new Data.Building { blueprintId = "Building_AstronautTraining", position = c.coordinates })
            .First(b => agency.baseLayout.IsBuildingValid(b, true));
        Assert.True(viewer.client.Send(new NetMessages.BuildingCreate { agency = agency, building = training }, true));
        Assert.True(viewer.client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.FinishCurrentBuildings }, true));
    }

    // The popup a screen queued last: it waits behind the ownership popup.
    static T QueuedPopup<T>(Controller controller) where T : UIPopupElement
    {
        return Field<System.Collections.Generic.List<UIPopupElement>>(controller.gameUI, "waiting").OfType<T>().Last();
    }
}
