/*
 * Keeps a Unity scene of base cells, buildings and blockers in step with a base layout and with
 * messages from the client stream. PostInitialise subscribes to layout, building, blocker and turn
 * messages. Each handler creates, destroys or restates objects through the Create and TryDestroy
 * methods, which keep the object lists and the coordinate and data-to-object dictionaries
 * consistent. Grid objects report their changes through a static event, which queues their cells.
 * RefreshCellVisuals then restates the queued cells and rebuilds the dividers and icons between
 * linked buildings. Objects come from a pool while playing, and are instantiated or destroyed at
 * once in the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Base.Experimental;
using Valrovel.Common.Utilities;
using static Valrovel.Data;
using static Valrovel.View.NetMessages;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Timeline;
using Building = Valrovel.Data.Building;
using Cursor = UnityEngine.Cursor;

namespace Valrovel.View
{
    /// <summary>
    /// Creates a base scene where players can manage buildings.
    /// </summary>
    public partial class BaseScene : SceneController
    {
        /// <summary>
        /// Gets the base screen.
        /// </summary>
        /// <value>The screen.</value>
        public BaseScreen Screen => ClientViewer.GetViewElement<BaseScreen>();

        /// <summary>
        /// Gets the cursor currently targeting the scene.
        /// </summary>
        /// <value>The cursor.</value>
        public BaseExperimentalCursor Cursor => cursor;


        /// <summary>
        /// Assigned in the inspector; its rotation is what TranslateDirection uses to turn a
        /// requested move into a grid step.
        /// </summary>
        [SerializeField]
        private BaseExperimentalCursor cursor;

        /// <summary>
        /// Gets the simulation that influences this scene.
        /// </summary>
        /// <value>The simulation.</value>
        public Simulation Simulation => astroController.simulation;

        /// <summary>
        /// Gets the cell prefab.
        /// </summary>
        /// <value>The cell prefab.</value>
        public BaseCellObject CellObjectPrefab
        {
            get { return cellObjectPrefab; }
        }

        /// <summary>
        /// Gets the environment.
        /// </summary>
        /// <value>The environment.</value>
        public EnvironmentObject EnvironmentObject
        {
            get { return environmentObject; }
        }

        /// <summary>
        /// Template for every cell made by CreateCellObject; while it is unassigned, SetLayout
        /// creates no cells.
        /// </summary>
        [HeaderAttribute("Cells")]
        [SerializeField]
        private BaseCellObject cellObjectPrefab;

        /// <summary>
        /// Parent of the cell objects, and the hierarchy Refresh searches, inactive children
        /// included, to rebuild cellObjects.
        /// </summary>
        [SerializeField]
        private Transform cellsContainer;

        /// <summary>
        /// Serialized but hidden from the inspector. Refresh replaces it from cellsContainer, and
        /// cellObjectLookup is built from it.
        /// </summary>
        [SerializeField, HideInInspector]
        private List<BaseCellObject> cellObjects = new List<BaseCellObject>();

        /// <summary>
        /// Pooled by RefreshCellVisuals, with one placed on each edge shared by cells of two linked
        /// buildings.
        /// </summary>
        [HeaderAttribute("Dividers")]
        [SerializeField]
        private BaseCellObject cellDividerObjectPrefab;

        [SerializeField]
        private Transform cellDividersContainer;

        /// <summary>
        /// Pooled by RefreshAdjacencyIcon, with one icon per adjacency link between two buildings.
        /// </summary>
        [HeaderAttribute("Adjacency Icons")]
        [SerializeField]
        private BaseAdjacencyIconObject adjacencyIconPrefab;

        [SerializeField]
        private Transform adjacencyIconContainer;

        [HeaderAttribute("Buildings & Blockers")]
        [SerializeField]
        private Transform buildingsContainer;

        [SerializeField]
        private Transform blockersContainer;

        /// <summary>
        /// The building and blocker lists are what the refresh and clear methods iterate; the
        /// dictionaries below are derived from them.
        /// </summary>
        [SerializeField, HideInInspector]
        private List<BuildingObject> buildingObjects = new List<BuildingObject>();

        [SerializeField, HideInInspector]
        private List<BlockerObject> blockerObjects = new List<BlockerObject>();

        /// <summary>
        /// Maps coordinates to cells. IsBuildingValid requires every cell of a shape to be in here,
        /// so a building fits only on existing cells.
        /// </summary>
        private Dictionary<IntVector2, BaseCellObject> cellObjectLookup = new Dictionary<IntVector2, BaseCellObject>();
        /// <summary>
        /// Maps each occupied coordinate to a building object; if two buildings claim a cell, the
        /// one added last holds it.
        /// </summary>
        private Dictionary<IntVector2, BuildingObject> coordinatesToBuildingObjectLookup = new Dictionary<IntVector2, BuildingObject>();
        /// <summary>
        /// Filled only when CreateBuildingObject makes an object, and emptied by removal or
        /// ClearBuildingObjects. RefreshBuildingLookup never rebuilds it, so it keeps the cells a
        /// building had when it was created.
        /// </summary>
        private Dictionary<IntVector2, BuildingObject> cachedCoordinatesToBuildingObjectLookup = new Dictionary<IntVector2, BuildingObject>();
        /// <summary>
        /// Reverse map holding the copied cell list each building was registered with. Removal
        /// clears exactly those coordinates, even if the building has since moved.
        /// </summary>
        private Dictionary<BuildingObject, List<IntVector2>> buildingObjectToCoordinatesLookup = new Dictionary<BuildingObject, List<IntVector2>>();
        private Dictionary<BuildingObject, List<IntVector2>> cachedBuildingObjectToCoordinatesLookup = new Dictionary<BuildingObject, List<IntVector2>>();
        /// <summary>
        /// Maps building data to its object, so network messages that carry only data can find the
        /// object to destroy.
        /// </summary>
        private Dictionary<Building, BuildingObject> buildingToBuildingObjectLookup = new Dictionary<Building, BuildingObject>();
        /// <summary>
        /// Blocker lookups mirror the building ones, but only active blockers are ever entered.
        /// </summary>
        private Dictionary<BlockerObject, List<IntVector2>> blockerObjectToCoordinatesLookup = new Dictionary<BlockerObject, List<IntVector2>>();
        private Dictionary<IntVector2, BlockerObject> coordinatesToBlockerObjectLookup = new Dictionary<IntVector2, BlockerObject>();
        private Dictionary<Data.Blocker, BlockerObject> blockerToBlockerObjectLookup = new Dictionary<Data.Blocker, BlockerObject>();

        /// <summary>
        /// Freed back to the pool and rebuilt on every RefreshCellVisuals call.
        /// </summary>
        private List<BaseCellObject> cellDividers = new List<BaseCellObject>();
        private List<BaseAdjacencyIconObject> adjacencyIcons = new List<BaseAdjacencyIconObject>();

        /// <summary>
        /// Keyed by the midpoint of an edge, for example cells (2,3) and (3,3) give (2.5,3). This
        /// stops two dividers landing on the same edge.
        /// </summary>
        private Dictionary<Vector2, BaseCellObject> cellDividersLookup = new Dictionary<Vector2, BaseCellObject>();

        /// <summary>
        /// Cells queued since the last visual refresh, and the cells drawn by that refresh. A cell
        /// drawn last time is redrawn next time even if nothing queues it again.
        /// </summary>
        private HashSet<IntVector2> currentRefreshArea = new HashSet<IntVector2>();
        private HashSet<IntVector2> previousRefreshArea = new HashSet<IntVector2>();

        /// <summary>
        /// Set by AddCellsToRefresh and cleared at the start of RefreshCellVisuals.
        /// </summary>
        private bool updateCellVisuals;

        /// <summary>
        /// Search state for TryGetNearestValidBuildingCoordinates, cleared at the start of each
        /// call and shared between calls.
        /// </summary>
        private PriorityQueue<IntVector2> priortyQueue = new PriorityQueue<IntVector2>();
        private Dictionary<IntVector2, IntVector2> cameFrom = new Dictionary<IntVector2, IntVector2>();
        private Dictionary<IntVector2, float> costSoFar = new Dictionary<IntVector2, float>();

        [SpaceAttribute, SerializeField]
        private EnvironmentObject environmentObject;

        private List<int> listeners = new List<int>();

        /// <summary>
        /// Ids returned by Listen; OnDestroy needs them to remove each subscription.
        /// </summary>
        private int baseLayoutCreateListener;
        private int buildingCreateListener;
        private int buildingDestroyListener;
        private int blockerRemoveListener;
        private int universeAdvanceTurnListener;

        /// <summary>
        /// Removes the five stream subscriptions by id, and is skipped when astroController is
        /// null.
        /// </summary>
        private void OnDestroy()
        {
            if (astroController != null)
            {
                astroController.clientStream.RemoveListener<BaseLayoutCreate>(baseLayoutCreateListener);
                astroController.clientStream.RemoveListener<BuildingCreate>(buildingCreateListener);
                astroController.clientStream.RemoveListener<BuildingDestroy>(buildingDestroyListener);
                astroController.clientStream.RemoveListener<BlockerRemove>(blockerRemoveListener);
                astroController.clientStream.RemoveListener<UniverseAdvanceTurn>(universeAdvanceTurnListener);
            }
        }

        /// <summary>
        /// Wires the scene to the screen, the stream and the static grid-object event, then builds
        /// the agency's layout if an agency is already present.
        /// </summary>
        protected override void PostInitialise()
        {
            base.PostInitialise();

            // Hands this scene to the base screen before any layout is built.
            ClientViewer.GetViewElement<BaseScreen>().SetScene(this);

            // Add listeners.
            baseLayoutCreateListener = astroController.clientStream.Listen<BaseLayoutCreate>(OnBaseLayoutCreated);
            buildingCreateListener = astroController.clientStream.Listen<BuildingCreate>(OnBuildingCreated);
            buildingDestroyListener = astroController.clientStream.Listen<BuildingDestroy>(OnBuildingDestroyed);
            blockerRemoveListener = astroController.clientStream.Listen<BlockerRemove>(OnBlockerRemoved);
            universeAdvanceTurnListener = astroController.clientStream.Listen<UniverseAdvanceTurn>(OnUniverseAdvanceTurn);

            // Clearing the static event first means a handler left by an earlier scene is dropped,
            // and this handler is not attached twice.
            BaseInteractableGridObject.RemoveAllListeners();
            BaseInteractableGridObject.onBaseInteractableUpdated += OnInteractableObjectUpdated;

            // With no agency yet, the layout is built later by OnBaseLayoutCreated.
            if (agency != null)
            {
                SetLayout(agency.baseLayout);
            }
        }

        private void OnBaseLayoutCreated(BaseLayoutCreate @event)
        {
            SetLayout(@event.baseLayout);
        }

        /// <summary>
        /// Destroys any object already registered for the building first, so a repeated create
        /// message leaves one object rather than two. The swatch is applied inside
        /// CreateBuildingObject, so the callback is empty.
        /// </summary>
        private void OnBuildingCreated(BuildingCreate @event)
        {
            TryDestroyBuilding(@event.building);

            CreateBuildingObject(@event.building, b => { });
        }

        private void OnBuildingDestroyed(BuildingDestroy @event)
        {
            TryDestroyBuilding(@event.building);
        }

        private void OnBlockerRemoved(BlockerRemove @event)
        {
            TryDestroyBlocker(@event.blocker);
        }

        /// <summary>
        /// A new turn can finish construction or change blocker activity, so states are recomputed
        /// from the data.
        /// </summary>
        private void OnUniverseAdvanceTurn(UniverseAdvanceTurn @event)
        {
            RefreshGridObjects();
        }

        /// <summary>
        /// Builds a layout from the live objects. A missing environment yields a new empty
        /// Environment. The `as` casts give null entries for objects whose data is of another type.
        /// </summary>
        public BaseLayout GetLayout()
        {
            return new BaseLayout()
            {
                environment = environmentObject ? environmentObject.GetData() as Data.Environment : new Data.Environment(),
                buildings = buildingObjects.Select(x => x.GetData() as Building).ToList(),
                blockers = blockerObjects.Select(x => x.GetData() as Data.Blocker).ToList(),
                cells = cellObjects.Select(x => x.GetData() as BaseGridData).ToList(),
            };
        }

        /// <summary>
        /// Refresh first gathers every object under the containers into the lists, so ClearAll also
        /// destroys objects that were only in the hierarchy. Cells are then made at once. Building
        /// and blocker objects are added inside the Bundles callbacks, so they exist only once
        /// those callbacks have run.
        /// </summary>
        public void SetLayout(BaseLayout layout)
        {
            Refresh();
            ClearAll();

            cellObjects.Clear();
            buildingObjects.Clear();
            blockerObjects.Clear();

            layout.cells.ForEach(x => { CreateCellObject(x); });
            layout.buildings.ForEach(x => { CreateBuildingObject(x, b => { ViewData.ApplySwatchToBuilding(b, agency); }); });
            layout.blockers.ForEach(x => { CreateBlockerObject(x, b => { }); });
        }

        /// <summary>
        /// Adopts objects that already exist instead of creating them. It destroys the objects in
        /// the current lists first, then takes copies of the given sequences as the new lists.
        /// </summary>
        public void SetLayout(EnvironmentObject environmentObject, IEnumerable<BaseCellObject> cellObjects, IEnumerable<BuildingObject> buildingObjects, IEnumerable<BlockerObject> blockerObjects, bool refreshLookups = true)
        {
            ClearAll();

            this.environmentObject = environmentObject;
            this.cellObjects = cellObjects.ToList();
            this.buildingObjects = buildingObjects.ToList();
            this.blockerObjects = blockerObjects.ToList();
        }

        /// <summary>
        /// Outside play mode, it detaches every handler and ignores the update. A building change
        /// rebuilds the whole building lookup, because its cells may have moved. A blocker is
        /// removed and re-added alone, which drops it when it has become inactive. The object's
        /// current cells are queued; its old cells are still in previousRefreshArea and get redrawn
        /// too.
        /// </summary>
        private void OnInteractableObjectUpdated(BaseInteractableGridObject interactableObject)
        {
            if (!Application.isPlaying)
            {
                BaseInteractableGridObject.RemoveAllListeners();
                return;
            }

            // The `as` cast gives null for non-buildings, and Unity's bool conversion makes the
            // test false for those.
            if (interactableObject as BuildingObject)
            {
                RefreshBuildingLookup();
            }

            var blockerObject = interactableObject as BlockerObject;

            if (blockerObject)
            {
                RemoveBlockerObjectFromLookups(blockerObject);
                AddBlockerObjectToLookups(blockerObject);
            }

            AddCellsToRefresh(interactableObject.Cells);
        }

        /// <summary>
        /// Refreshes the scene.
        /// </summary>
        public void Refresh()
        {
            // Without a root there is no hierarchy to read, so every list and lookup keeps its
            // state.
            if (!root)
            {
                return;
            }

            // The `true` argument includes inactive children, so disabled objects stay in the
            // lists.
            environmentObject = root.GetComponentInChildren<EnvironmentObject>();
            cellObjects = new List<BaseCellObject>(cellsContainer.GetComponentsInChildren<BaseCellObject>(true));
            buildingObjects = new List<BuildingObject>(buildingsContainer.GetComponentsInChildren<BuildingObject>(true));
            blockerObjects = new List<BlockerObject>(blockersContainer.GetComponentsInChildren<BlockerObject>(true));

            RefreshLookups();

            // Visual state, pooling-dependent refreshes and swatches apply only while playing; in
            // the editor only the lists and lookups are rebuilt.
            if (Application.isPlaying)
            {
                RefreshGridObjects();

                AddAllCellsToRefresh();
                RefreshCellVisuals();

                foreach (var buildingObject in buildingObjects)
                {
                    ViewData.ApplySwatchToBuilding(buildingObject, agency);
                }
            }
        }

        /// <summary>
        /// The lookups are rebuilt from the lists, so Refresh must replace the lists before calling
        /// this.
        /// </summary>
        private void RefreshLookups()
        {
            RefreshCellLookup();
            RefreshBuildingLookup();
            RefreshBlockerLookup();
        }

        private void RefreshCellLookup()
        {
            cellObjectLookup.Clear();

            foreach (var cellObject in cellObjects)
            {
                // Cells sharing coordinates overwrite each other, and the last one in the list
                // wins.
                cellObjectLookup[cellObject.Coordinates] = cellObject;
            }
        }

        /// <summary>
        /// The screen's selected building is registered as well, so its cells count as occupied
        /// even when it is not in buildingObjects. If it is in the list, adding it again only
        /// rewrites the same entries.
        /// </summary>
        private void RefreshBuildingLookup()
        {
            buildingToBuildingObjectLookup.Clear();
            coordinatesToBuildingObjectLookup.Clear();
            buildingObjectToCoordinatesLookup.Clear();

            foreach (var buildingObject in buildingObjects)
            {
                AddBuildingObjectToLookups(buildingObject);
            }

            if (Application.isPlaying && Screen && Screen.SelectedBuildingObject)
            {
                AddBuildingObjectToLookups(Screen.SelectedBuildingObject);
            }
        }

        /// <summary>
        /// A null or destroyed object is ignored. The cells are copied to a list so later removal
        /// uses the cells registered now, not wherever the building has moved to.
        /// </summary>
        private void AddBuildingObjectToLookups(BuildingObject buildingObject)
        {
            if (!buildingObject)
            {
                return;
            }

            buildingToBuildingObjectLookup[buildingObject.building] = buildingObject;
            buildingObjectToCoordinatesLookup[buildingObject] = buildingObject.Cells.ToList();

            foreach (var cell in buildingObject.Cells)
            {
                coordinatesToBuildingObjectLookup[cell] = buildingObject;
            }
        }

        private void AddBuildingObjectToCachedLookups(BuildingObject buildingObject)
        {
            if (!buildingObject)
            {
                return;
            }

            cachedBuildingObjectToCoordinatesLookup[buildingObject] = buildingObject.Cells.ToList();

            foreach (var cell in buildingObject.Cells)
            {
                cachedCoordinatesToBuildingObjectLookup[cell] = buildingObject;
            }
        }

        /// <summary>
        /// Clears the live and cached entries using the stored cell lists rather than the
        /// building's current cells.
        /// </summary>
        private void RemoveBuildingObjectFromLookups(BuildingObject buildingObject)
        {
            if (!buildingObject)
            {
                return;
            }

            buildingToBuildingObjectLookup.Remove(buildingObject.building);

            List<IntVector2> coordinates;
            if (buildingObjectToCoordinatesLookup.TryGetValue(buildingObject, out coordinates))
            {
                foreach (var coordinate in coordinates)
                {
                    coordinatesToBuildingObjectLookup.Remove(coordinate);
                }
            }

            buildingObjectToCoordinatesLookup.Remove(buildingObject);

            if (cachedBuildingObjectToCoordinatesLookup.TryGetValue(buildingObject, out coordinates))
            {
                foreach (var coordinate in coordinates)
                {
                    cachedCoordinatesToBuildingObjectLookup.Remove(coordinate);
                }
            }

            cachedBuildingObjectToCoordinatesLookup.Remove(buildingObject);
        }

        private void RefreshBlockerLookup()
        {
            blockerToBlockerObjectLookup.Clear();
            coordinatesToBlockerObjectLookup.Clear();
            blockerObjectToCoordinatesLookup.Clear();

            foreach (var blockerObject in blockerObjects)
            {
                AddBlockerObjectToLookups(blockerObject);
            }
        }

        /// <summary>
        /// Inactive blockers are skipped, so their cells count as free for placement highlighting
        /// and coordinate lookups.
        /// </summary>
        private void AddBlockerObjectToLookups(BlockerObject blockerObject)
        {
            if (!blockerObject || !blockerObject.IsActive)
            {
                return;
            }

            blockerToBlockerObjectLookup[blockerObject.blocker] = blockerObject;
            blockerObjectToCoordinatesLookup[blockerObject] = blockerObject.Cells.ToList();

            foreach (var cell in blockerObject.Cells)
            {
                coordinatesToBlockerObjectLookup[cell] = blockerObject;
            }
        }

        private void RemoveBlockerObjectFromLookups(BlockerObject blockerObject)
        {
            if (!blockerObject)
            {
                return;
            }

            blockerToBlockerObjectLookup.Remove(blockerObject.blocker);

            List<IntVector2> coordinates;

            if (blockerObjectToCoordinatesLookup.TryGetValue(blockerObject, out coordinates))
            {
                foreach (var coordinate in coordinates)
                {
                    coordinatesToBlockerObjectLookup.Remove(coordinate);
                }
            }

            blockerObjectToCoordinatesLookup.Remove(blockerObject);
        }

        /// <summary>
        /// Adds all cells to refreshed.
        /// </summary>
        public void AddAllCellsToRefresh()
        {
            // Queues every cell, so the next RefreshCellVisuals restates the whole grid.
            AddCellsToRefresh(cellObjects.Select(x => x.Coordinates));
        }

        /// <summary>
        /// Adds a cell for the next refresh.
        /// </summary>
        public void AddCellsToRefresh(IEnumerable<IntVector2> area)
        {
            // Because this is a set union, a cell queued twice is drawn once.
            currentRefreshArea.UnionWith(area);
            updateCellVisuals = true;
        }

        /// <summary>
        /// Places one icon between the buildings of a link. It averages the cells of a that touch
        /// b, and the cells of b that touch a. For example, (2,0) and (2,1) against (3,0) and (3,1)
        /// average to (2,0.5) and (3,0.5). The icon then sits at (2.5,1,0.5), facing along (1,0).
        /// </summary>
        private void RefreshAdjacencyIcon(Building.AdjacencyLink adjacencyLink)
        {
            Vector2 intersectionA = Vector2.zero;
            Vector2 intersectionB = Vector2.zero;

            int count = 0;

            foreach (var intersection in adjacencyLink.a.Cells.Intersect(adjacencyLink.b.AdjacentCells))
            {
                intersectionA += (Vector2)intersection;
                count++;
            }

            intersectionA /= count;

            count = 0;

            foreach (var intersection in adjacencyLink.b.Cells.Intersect(adjacencyLink.a.AdjacentCells))
            {
                intersectionB += (Vector2)intersection;
                count++;
            }

            intersectionB /= count;

            // Create icon.
            var icon = Singleton<Pooler>.instance.Get(adjacencyIconPrefab, adjacencyIconContainer);
            icon.adjacencyLink = adjacencyLink;

            // Position.
            Vector2 averagePosition = (intersectionA + intersectionB) * 0.5f;
            icon.transform.localPosition = new Vector3(averagePosition.x, 1, averagePosition.y);

            // Orient.
            Vector2 direction = intersectionB - intersectionA;
            // Vector2.Angle is unsigned, from 0 to 180, so any direction with positive x is
            // mirrored to 360 minus the angle. For example, (1,0) gives 90, then 270, and adding
            // 90 gives a yaw of 360. (-1,0) gives 180, and (0,1) gives 90.
            float signedAngle = Vector2.Angle(Vector2.up, direction);

            if (direction.x > 0)
            {
                signedAngle = 360f - signedAngle;
            }

            icon.transform.localEulerAngles = new Vector3(
                0,
                signedAngle + 90f,
                0
            );

            // Science income shows the research icon and every other effect type shows PR; the
            // second argument is true unless the effect is negative.
            icon.SetState(
                adjacencyLink.bonus.effect.type == Effect.Type.Income_Science
                    ? BaseAdjacencyIconObject.State.Research
                    : BaseAdjacencyIconObject.State.PR,
                !adjacencyLink.bonus.effect.IsEffectNegative());

            adjacencyIcons.Add(icon);
        }

        /// <summary>
        /// A zero-strength effect is neutral whatever its sign; otherwise the sign picks negative
        /// or positive.
        /// </summary>
        private BaseCellObject.EState GetCellDividerState(Data.Blueprint.AdjacencyBonus adjacencyBonus)
        {
            if (adjacencyBonus.effect.strength != 0)
            {
                return adjacencyBonus.effect.IsEffectNegative()
                    ? BaseCellObject.EState.Modifier_Negative
                    : BaseCellObject.EState.Modifier_Positive;
            }

            return BaseCellObject.EState.Modifier_Neutral;
        }

        /// <summary>
        /// Reused set of the cells to redraw, cleared on each call instead of being allocated anew.
        /// </summary>
        private HashSet<IntVector2> workingRefreshArea = new HashSet<IntVector2>();

        /// <summary>
        /// Redraws the cells queued since the last refresh together with those drawn by it, so a
        /// cell that lost its highlight is drawn plain again. A hovered or selected building or
        /// blocker is highlighted, and the building being edited shows whether it can be placed.
        /// The dividers and icons between touching buildings are then laid out again.
        /// </summary>
        public void RefreshCellVisuals()
        {
            updateCellVisuals = false;

            workingRefreshArea.Clear();
            // Joining the previous area means a cell highlighted last time but not queued now is
            // reset. For example, when the hover moves from building A to building B, A's cells
            // come back from previousRefreshArea and are drawn plain.
            workingRefreshArea.UnionWith(previousRefreshArea);
            workingRefreshArea.UnionWith(currentRefreshArea);

            var screen = Screen;
            // Placement colours apply only in BuildingEdit mode with a selected building.
            bool editing = screen != null && screen.Mode == BaseScreen.EMode.BuildingEdit && screen.SelectedBuildingObject;

            foreach (var coordinates in workingRefreshArea)
            {
                // Coordinates without a cell object, such as those of a building hanging off the
                // grid, have nothing to draw and are skipped.
                if (!cellObjectLookup.TryGetValue(coordinates, out var cellObject) || !cellObject)
                {
                    continue;
                }

                var state = BaseCellObject.EState.Default;

                if (editing && screen.SelectedBuildingObject.Cells.Contains(coordinates))
                {
                    // A blocker beats the other cases: it shows as blocked even when a building
                    // also overlaps. An invalid shape marks all the building's cells invalid
                    // together, because IsBuildingValid judges the whole building.
                    if (coordinatesToBlockerObjectLookup.ContainsKey(coordinates))
                    {
                        state = BaseCellObject.EState.Placement_Invalid_Blocker;
                    }
                    else if (buildingObjects.Any(b => b && b != screen.SelectedBuildingObject && b.Cells.Contains(coordinates)) || !IsBuildingValid(screen.SelectedBuildingObject))
                    {
                        state = BaseCellObject.EState.Placement_Invalid_Building;
                    }
                    else
                    {
                        state = BaseCellObject.EState.Placement_Valid;
                    }
                }
                else if (coordinatesToBuildingObjectLookup.TryGetValue(coordinates, out var buildingObject) && buildingObject)
                {
                    // Cells of other buildings stay Default, so only the hovered or selected
                    // building is outlined.
                    if (screen != null && (buildingObject == screen.HoveredBuildingObject || buildingObject == screen.SelectedBuildingObject))
                    {
                        state = BaseCellObject.EState.Building;
                    }
                }
                else if (coordinatesToBlockerObjectLookup.TryGetValue(coordinates, out var blockerObject) && blockerObject)
                {
                    if (screen != null && (blockerObject == screen.HoveredBlockerObject || blockerObject == screen.SelectedBlockerObject))
                    {
                        state = BaseCellObject.EState.Blocker;
                    }
                }

                cellObject.SetState(state);
            }

            // The current area becomes the previous one for the next call, and new queueing starts
            // from empty.
            previousRefreshArea.Clear();
            previousRefreshArea.UnionWith(currentRefreshArea);
            currentRefreshArea.Clear();

            // Dividers and icons are rebuilt from the buildings as they now stand.
            foreach (var divider in cellDividers)
            {
                Singleton<Pooler>.instance.Free(divider);
            }

            cellDividers.Clear();
            cellDividersLookup.Clear();

            foreach (var icon in adjacencyIcons)
            {
                Singleton<Pooler>.instance.Free(icon);
            }

            adjacencyIcons.Clear();

            // Each unordered pair is visited once, because j starts after i, so the work grows
            // with the square of the building count.
            for (int i = 0; i < buildingObjects.Count; i++)
            {
                for (int j = i + 1; j < buildingObjects.Count; j++)
                {
                    if (!buildingObjects[i] || !buildingObjects[j] ||
                        !Building.TryGetAdjacencyLink(buildingObjects[i].building, buildingObjects[j].building, out var adjacencyLink, true))
                    {
                        continue;
                    }

                    foreach (var cell in adjacencyLink.a.Cells)
                    {
                        // Only orthogonal neighbours of a's cells that lie in b get a divider.
                        foreach (var next in cell.adjacent4.Intersect(adjacencyLink.b.Cells))
                        {
                            // A divider sits on the edge between the two cells, turned to lie
                            // along it.
                            Vector2 edge = ((Vector2)cell + (Vector2)next) * 0.5f;

                            // A shared edge can be reached again through another pair of cells or
                            // links, and the lookup keeps only the first divider on it.
                            if (cellDividersLookup.ContainsKey(edge))
                            {
                                continue;
                            }

                            var divider = Singleton<Pooler>.instance.Get(cellDividerObjectPrefab, cellDividersContainer);
                            divider.transform.localPosition = new Vector3(edge.x, 0, edge.y);
                            // Cells differing in x share an edge running along y, so the divider
                            // turns 90 degrees. For example, (2,3) and (3,3) give 90, and (2,3)
                            // and (2,4) give 0.
                            divider.transform.localEulerAngles = new Vector3(0, cell.x != next.x ? 90f : 0f, 0);
                            divider.SetState(GetCellDividerState(adjacencyLink.bonus));

                            cellDividers.Add(divider);
                            cellDividersLookup[edge] = divider;
                        }
                    }

                    RefreshAdjacencyIcon(adjacencyLink);
                }
            }
        }

        /// <summary>
        /// Restates every live building from its completion flag and every blocker from its
        /// activity, without touching the lookups.
        /// </summary>
        private void RefreshGridObjects()
        {
            foreach (var buildingObject in buildingObjects)
            {
                if (buildingObject)
                {
                    buildingObject.SetState(buildingObject.building.IsComplete
                        ? BuildingObject.EState.Complete
                        : BuildingObject.EState.UnderConstruction);
                }
            }

            foreach (var blockerObject in blockerObjects)
            {
                if (blockerObject)
                {
                    blockerObject.SetState(blockerObject.IsActive
                        ? BlockerObject.EState.Active
                        : BlockerObject.EState.Inactive);
                }
            }
        }

        /// <summary>
        /// The environment is destroyed only on request; cells, buildings and blockers are always
        /// destroyed and their lists emptied.
        /// </summary>
        public void ClearAll(bool includeEnvironment = false)
        {
            Debug.Log(this.name + " CLEAR ALLL");
            if (environmentObject & includeEnvironment)
            {
                DestroyObject(environmentObject);
            }

            ClearCellObjects();
            ClearBuildingObjects();
            ClearBlockerObjects();
        }

        /// <summary>
        /// Destroyed objects are skipped by the Unity bool check, but the list and lookup are
        /// cleared either way.
        /// </summary>
        public void ClearCellObjects()
        {
            foreach (var cellObject in cellObjects)
            {
                if (cellObject)
                {
                    DestroyObject(cellObject);
                }
            }

            cellObjects.Clear();
            cellObjectLookup.Clear();
        }

        public void ClearBuildingObjects()
        {
            foreach (var buildingObject in buildingObjects)
            {
                if (buildingObject)
                {
                    DestroyObject(buildingObject);
                }
            }

            buildingObjects.Clear();
            coordinatesToBuildingObjectLookup.Clear();
            cachedBuildingObjectToCoordinatesLookup.Clear();
            cachedCoordinatesToBuildingObjectLookup.Clear();
        }

        public void ClearBlockerObjects()
        {
            foreach (var blockerObject in blockerObjects)
            {
                if (blockerObject)
                {
                    DestroyObject(blockerObject);
                }
            }

            blockerObjects.Clear();
            coordinatesToBlockerObjectLookup.Clear();
        }

        /// <summary>
        /// Groups a renderable object with its mesh filter and renderer for BatchEnvironment.
        /// </summary>
        struct BatchInfo
        {
            public GameObject gameObject;
            public MeshFilter meshFilter;
            public MeshRenderer meshRenderer;
        }

        /// <summary>
        /// Marks every active transform under the environment as static. Active, enabled objects
        /// with a mesh filter and renderer are grouped by shared material, and
        /// StaticBatchingUtility.Combine is called on each of them as a root.
        /// </summary>
        private static void BatchEnvironment(EnvironmentObject environmentObject)
        {
            Dictionary<Material, List<BatchInfo>> batchInfos = new Dictionary<Material, List<BatchInfo>>();

            Transform[] transforms = environmentObject.GetComponentsInChildren<Transform>();

            foreach (var t in transforms)
            {
                t.gameObject.isStatic = true;

                MeshFilter meshFilter = t.GetComponent<MeshFilter>();
                MeshRenderer meshRenderer = t.GetComponent<MeshRenderer>();

                if (t.gameObject.activeSelf && meshFilter && meshRenderer && meshRenderer.enabled)
                {
                    Material sharedMaterial = meshRenderer.sharedMaterial;
                    List<BatchInfo> batchInfo;
                    if (!batchInfos.TryGetValue(sharedMaterial, out batchInfo))
                    {
                        batchInfo = new List<BatchInfo>();
                        batchInfos[sharedMaterial] = batchInfo;
                    }

                    batchInfo.Add(new BatchInfo()
                    {
                        gameObject = t.gameObject,
                        meshFilter = meshFilter,
                        meshRenderer = meshRenderer
                    });

                    StaticBatchingUtility.Combine(t.gameObject);
                }
            }
        }

        /// <summary>
        /// A null building, missing blueprint or empty blueprint id calls back with null at once.
        /// Otherwise the prefab is fetched by blueprint id, and the callback gets the new object,
        /// or null if no prefab came back.
        /// </summary>
        public void CreateBuildingObject(Building building, Action<BuildingObject> callback)
        {
            if (building == null || building.Blueprint == null || string.IsNullOrEmpty(building.Blueprint.id))
            {
                callback(null);
                return;
            }

            Bundles.instance.GetBuilding(building.Blueprint.id, prefab =>
            {
                callback(CreateBuildingObject(building, prefab));
            });
        }

        /// <summary>
        /// Registers the new object in both the live and the cached lookups. Its state and swatch
        /// are set before it is returned, and a null prefab adds nothing.
        /// </summary>
        private BuildingObject CreateBuildingObject(Building building, BuildingObject prefab)
        {
            if (prefab != null)
            {
                var buildingObject = CreateObject(prefab, buildingsContainer, building);
                buildingObject.building = building;
                buildingObject.SetState(building.IsComplete
                    ? BuildingObject.EState.Complete
                    : BuildingObject.EState.UnderConstruction);
                buildingObjects.Add(buildingObject);

                AddBuildingObjectToLookups(buildingObject);
                AddBuildingObjectToCachedLookups(buildingObject);

                ViewData.ApplySwatchToBuilding(buildingObject, agency);

                return buildingObject;
            }

            return null;
        }

        /// <summary>
        /// Mirrors the building path: invalid data calls back with null at once, and otherwise the
        /// prefab is fetched by blocker id.
        /// </summary>
        public void CreateBlockerObject(Data.Blocker blocker, Action<BlockerObject> callback)
        {
            if (blocker == null || string.IsNullOrEmpty(blocker.blockerId))
            {
                callback(null);
                return;
            }

            Bundles.instance.GetBaseBlocker(blocker.blockerId, prefab =>
            {
                callback(CreateBlockerObject(blocker, prefab));
            });
        }

        /// <summary>
        /// The state comes from the object's own IsActive after the blocker is assigned. An
        /// inactive blocker is listed but not entered in the lookups.
        /// </summary>
        private BlockerObject CreateBlockerObject(Data.Blocker blocker, BlockerObject prefab)
        {
            if (prefab != null)
            {
                var blockerObject = CreateObject(prefab, blockersContainer, blocker);
                blockerObject.blocker = blocker;
                blockerObject.SetState(blockerObject.IsActive
                    ? BlockerObject.EState.Active
                    : BlockerObject.EState.Inactive);

                blockerObjects.Add(blockerObject);
                AddBlockerObjectToLookups(blockerObject);
                return blockerObject;
            }

            return null;
        }

        /// <summary>
        /// Returns null for null data or a missing prefab; otherwise the cell is listed and looked
        /// up under its coordinates.
        /// </summary>
        private BaseCellObject CreateCellObject(BaseGridData gridData)
        {
            if (gridData == null)
            {
                return null;
            }

            BaseCellObject baseCellPrefab = cellObjectPrefab;

            if (baseCellPrefab != null)
            {
                var cellObject = CreateObject(baseCellPrefab, cellsContainer, gridData);

                cellObjects.Add(cellObject);
                cellObjectLookup[cellObject.Coordinates] = cellObject;

                return cellObject;
            }

            return null;
        }

        /// <summary>
        /// Uses the pool while playing and plain instantiation in the editor. The prefab's name
        /// replaces Unity's clone suffix. Data is set before Initialise, so Initialise can read it.
        /// A null prefab returns null.
        /// </summary>
        public static T CreateObject<T>(T prefab, Transform parent, IBaseData data) where T : BaseObject, new()
        {
            if (!prefab)
            {
                return null;
            }

            T instance = null;

            if (Application.isPlaying)
            {
                instance = Singleton<Pooler>.instance.Get(prefab, parent);
            }
            else
            {
                instance = Instantiate(prefab, parent);
            }

            instance.name = prefab.name;

            if (data != null)
            {
                instance.SetData(data);
            }

            instance.Initialise();

            return instance;
        }

        /// <summary>
        /// Finds the object by its building data, so it returns false for a building never
        /// registered or already removed.
        /// </summary>
        public bool TryDestroyBuilding(Building building)
        {
            BuildingObject buildingObject;
            if (TryGetBuildingObject(building, out buildingObject))
            {
                RemoveBuildingObjectFromLookups(buildingObject);
                buildingObjects.Remove(buildingObject);
                DestroyObject(buildingObject);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The blocker is set Inactive before it leaves the lookups and is destroyed.
        /// </summary>
        public bool TryDestroyBlocker(Data.Blocker blocker)
        {
            BlockerObject blockerObject;
            if (TryGetBlockerObject(blocker, out blockerObject))
            {
                blockerObject.SetState(BlockerObject.EState.Inactive);

                RemoveBlockerObjectFromLookups(blockerObject);
                blockerObjects.Remove(blockerObject);
                DestroyObject(blockerObject);
                return true;
            }

            return false;
        }

        /// <summary>
        /// While playing, the object goes back to the pool, and is destroyed only if Free returns
        /// false. In the editor it is destroyed at once.
        /// </summary>
        public static void DestroyObject<T>(T instance) where T : BaseObject
        {
            if (Application.isPlaying)
            {
                if (!Singleton<Pooler>.instance.Free(instance))
                {
                    Destroy(instance.gameObject);
                }
            }
            else
            {
                DestroyImmediate(instance.gameObject);
            }
        }

        /// <summary>
        /// Gets the transform that holds an object.
        /// </summary>
        /// <returns>The container.</returns>
        /// <param name="prefab">Prefab.</param>
        public Transform GetContainer(BaseObject prefab)
        {
            // Matches the prefab's type to its parent transform, and returns null for any other
            // type.
            if (prefab is BaseCellObject)
            {
                return cellsContainer;
            }

            if (prefab is BuildingObject)
            {
                return buildingsContainer;
            }

            if (prefab is BlockerObject)
            {
                return blockersContainer;
            }

            if (prefab is EnvironmentObject)
            {
                return root.transform;
            }

            return null;
        }

        /// <summary>
        /// Tries to move a building object.
        /// Returns true if successful, false if the object in invalid.
        /// </summary>
        /// <param name="buildingObject">Building object.</param>
        /// <param name="direction">Direction.</param>
        public bool TryMoveBuildingObject(BuildingObject buildingObject, IntVector2 direction)
        {
            // Returns true whenever the object exists; the step is made relative to the cursor's
            // facing, and validity and visuals are left to the caller.
            if (buildingObject)
            {
                direction = TranslateDirection(direction);
                buildingObject.Coordinates += direction;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to rotate the building object.
        /// </summary>
        /// <param name="buildingObject">Building object.</param>
        /// <param name="clockwise">If set to <c>true</c> clockwise.</param>
        public bool TryRotateBuildingObject(BuildingObject buildingObject, bool clockwise)
        {
            if (buildingObject)
            {
                // Rotation changes by 90 degrees per call and is not wrapped here. Visuals are
                // redrawn at once so placement colours follow the new shape.
                buildingObject.Rotation += clockwise ? 90 : -90;
                RefreshCellVisuals();
                AudioManager.Instance.Play(AudioClipId.SFX_BuildingRotate);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if a cell can be added at a coordinate.
        /// </summary>
        public bool CanAddCellObject(IntVector2 coordinates)
        {
            // A coordinate is free only when no cell object is registered there.
            if (cellObjectLookup.ContainsKey(coordinates))
            {
                return false;
            }

            return true;
        }

        public bool CanRemoveBlockerObject(BlockerObject blockerObject)
        {
            // A blocker can be removed only if it exists, is active and the simulation says the
            // agency can afford it.
            if (blockerObject && blockerObject.IsActive && this.Simulation.GetAgencyIsBlockerAffordable(agency, blockerObject.blocker))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if a building fits in its current location.
        /// </summary>
        public bool IsBuildingValid(BuildingObject buildingObject, bool canIgnoreBlockers = false, bool canIgnoreBuildings = false)
        {
            // Checks the building where it currently stands, with its current rotation.
            if (!buildingObject)
            {
                return false;
            }

            return IsBuildingValid(buildingObject, buildingObject.Coordinates, buildingObject.Rotation, canIgnoreBlockers, canIgnoreBuildings);
        }

        /// <summary>
        /// Checks if a building with the provided data fits in a coordinate.
        /// </summary>
        public bool IsBuildingValid(BuildingObject buildingObject, IntVector2 coordinates, int rotation, bool ignoreBlockingObjects = false, bool ignoreBuildingObjects = false)
        {
            if (!buildingObject)
            {
                return false;
            }

            // Every cell of the blueprint shape, placed at the given coordinates and rotation,
            // must have a cell object. The agency's layout check, given the building data and the
            // two ignore flags, must also pass. The check stops at the first failure.
            foreach (var oriented in buildingObject.building.Blueprint.shape.CellsOriented(coordinates, rotation))
            {
                if (!cellObjectLookup.ContainsKey(oriented) || !Screen.agency.baseLayout.IsBuildingValid(buildingObject.building, ignoreBlockingObjects, ignoreBuildingObjects))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Searches outward from the destination over the four neighbours of each cell, ranked by
        /// cost plus the heuristic to the destination. It returns the first dequeued coordinate
        /// where the building fits. The search stops with no result once it reaches the building's
        /// current coordinates.
        /// </summary>
        public bool TryGetNearestValidBuildingCoordinates(BuildingObject buildingObject, IntVector2 destination, out IntVector2 validCoordinates, bool ignoreBlockingObjects, bool ignoreBuildingObjects)
        {
            var currentCoordinates = destination;
            priortyQueue.Clear();
            priortyQueue.Enqueue(currentCoordinates, 0);
            cameFrom.Clear();
            cameFrom[currentCoordinates] = currentCoordinates;
            costSoFar.Clear();
            costSoFar[currentCoordinates] = 0;

            while (priortyQueue.Count > 0)
            {
                currentCoordinates = priortyQueue.Dequeue();

                if (IsBuildingValid(buildingObject, currentCoordinates, buildingObject.Rotation, ignoreBlockingObjects, ignoreBuildingObjects))
                {
                    validCoordinates = currentCoordinates;
                    return true;
                }

                // Reaching the building's own position without a fit ends the search rather than
                // going past it.
                if (currentCoordinates.Equals(buildingObject.Coordinates))
                {
                    break;
                }

                foreach (var next in currentCoordinates.adjacent4)
                {
                    // A neighbour is queued again only when this route reaches it more cheaply
                    // than any route so far.
                    float newCost = costSoFar[currentCoordinates] + IntVector2.Distance(currentCoordinates, next);
                    if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next])
                    {
                        costSoFar[next] = newCost;
                        float priority = newCost + IntVector2.Heuristic(next, destination);
                        priortyQueue.Enqueue(next, priority);
                        cameFrom[next] = currentCoordinates;
                    }
                }
            }

            validCoordinates = default(IntVector2);
            return false;
        }

        /// <summary>
        /// Tries to get the object at a coordinate.
        /// </summary>
        /// <returns><c>true</c>, if object was found, <c>false</c> otherwise.</returns>
        public bool TryGetCellObject(IntVector2 coordinates, out BaseCellObject cellObject)
        {
            return cellObjectLookup.TryGetValue(coordinates, out cellObject);
        }

        /// <summary>
        /// Tries to get the building at a coordinate.
        /// </summary>
        /// <returns><c>true</c>, if object was found, <c>false</c> otherwise.</returns>
        public bool TryGetBuildingObject(IntVector2 coordinates, out BuildingObject buildingObject, bool GetCachedValue = false)
        {
            // The cached lookup answers with the cells a building had when it was created, while
            // the live one follows the last refresh.
            if (GetCachedValue)
            {
                return cachedCoordinatesToBuildingObjectLookup.TryGetValue(coordinates, out buildingObject);
            }
            else
            {
                return coordinatesToBuildingObjectLookup.TryGetValue(coordinates, out buildingObject);
            }
        }

        /// <summary>
        /// Tries to get the building object for a building.
        /// </summary>
        /// <returns><c>true</c>, if building object was found, <c>false</c> otherwise.</returns>
        public bool TryGetBuildingObject(Building building, out BuildingObject buildingObject)
        {
            return buildingToBuildingObjectLookup.TryGetValue(building, out buildingObject);
        }

        /// <summary>
        /// Tries to get the blocker at a coordinate.
        /// </summary>
        /// <returns><c>true</c>, if object was found, <c>false</c> otherwise.</returns>
        public bool TryGetBlockerObject(IntVector2 coordinates, out BlockerObject blockerObject)
        {
            return coordinatesToBlockerObjectLookup.TryGetValue(coordinates, out blockerObject);
        }

        /// <summary>
        /// Tries to get the blocker object for a blocker.
        /// </summary>
        /// <returns><c>true</c>, if blocker object was found, <c>false</c> otherwise.</returns>
        public bool TryGetBlockerObject(Data.Blocker blocker, out BlockerObject blockerObject)
        {
            return blockerToBlockerObjectLookup.TryGetValue(blocker, out blockerObject);
        }

        /// <summary>
        /// Rotates the step by the cursor and flattens it to the ground. A step whose z part is at
        /// least 0.5 becomes a y step: positive z gives (0,-1) and negative z gives (0,1). Any
        /// other step uses x's sign. With an unrotated cursor, (1,0) gives (1,0) and (0,1) gives
        /// (0,-1).
        /// </summary>
        private IntVector2 TranslateDirection(IntVector2 direction)
        {
            Vector3 rotatedTargetDirection = Cursor.transform.rotation * new Vector3(direction.x, 0, direction.y);
            rotatedTargetDirection.y = 0;

            if (Mathf.Abs(Vector3.Dot(Vector3.forward, rotatedTargetDirection)) >= 0.5f)
            {
                return rotatedTargetDirection.z > 0 ? new IntVector2(0, -1) : new IntVector2(0, 1);
            }
            else
            {
                return rotatedTargetDirection.x > 0 ? new IntVector2(1, 0) : new IntVector2(-1, 0);
            }
        }

        /// <summary>
        /// World x and z become grid x and y and height is dropped, reversing CoordinatesToPosition
        /// for positions on cell centres.
        /// </summary>
        public static IntVector2 PositionToCoordinates(Vector3 position)
        {
            return new IntVector2(MathUtility.RoundToInt(position.x), MathUtility.RoundToInt(position.z));
        }

        public static Vector3 CoordinatesToPosition(IntVector2 coordinates)
        {
            // Grid y maps to world z at height 0, so (4,7) becomes (4,0,7).
            return new Vector3(coordinates.x, 0f, coordinates.y);
        }
    }
}
