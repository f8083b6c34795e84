/*
 * Lists save games for loading or for saving. Becoming visible starts a coroutine that frees the
 * pooled rows and fetches every non-AI save into knownSaves. It then copies them into the
 * displayed activeSaves list, adding a placeholder New entry in save mode, and RefreshListing
 * orders that list, rebuilds the rows and selects the first one. Saving, overwriting and renaming
 * set saveInProgress, update the lists locally and run SaveListing, which shows the loading icon
 * until the asynchronous callback clears the flag and then redraws without refetching. The
 * inherited int mode decides between load and save behaviour.
 */
using Ixrevio.Multiplatform;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class LoadSaveGameScreen : AstroViewElement
	{
		/// <summary>
		/// Compared with the inherited int mode through casts, so Loading and Confirm depend on
		/// these values matching the mode set by the view states.
		/// </summary>
		private enum Mode
		{
			LoadGame,
			SaveGame
		}

		/// <summary>
		/// Decides where OnCancel returns: the title screen, or the pause screen with the stored
		/// source.
		/// </summary>
		public enum Origin
		{
			Title,
			Pause
		}

		[Header("UI View States")]
		[SerializeField] private UIViewState loadGameState;
		[SerializeField] private UIViewState saveGameState;

		[Header("Title")]
		[SerializeField] private GameObject saveTitle;
		[SerializeField] private GameObject loadTitle;

		[Header("Buttons")]
		[SerializeField] private Button backButton;
		[SerializeField] private Button loadButton;
		[SerializeField] private Button saveButton;
		[SerializeField] private Button deleteButton;
		[SerializeField] private Button renameButton;
		[SerializeField] private GameObject loadPrompt;
		[SerializeField] private GameObject savePrompt;

		[Header("Slots")]
		[SerializeField] private GameObject loadingIcon;
		[SerializeField] private ScrollRect scrollRect;
		[SerializeField] private Scrollbar savesScrollbar;
		[SerializeField] private SavedGameItem saveItemTemplate;
		[SerializeField] private RectTransform savesContent;
		[SerializeField] private float tweenAnimationSpeed = 0.2f;
		[SerializeField] private Ease tweenAnimationEase = Ease.OutSine;

		[Header("Info")]
		[SerializeField] private SaveGameInfoElement infoElement;

		private Coroutine query;
		private SimplePooler<SavedGameItem> savesPooler;
		private Tween scrollTween;

		private Origin origin;
		private PauseScreen.Source source;
		private SavedGameItem current;

		/// <summary>
		/// Saves fetched from storage. activeSaves is the displayed list: a copy of these, plus the
		/// New placeholder in save mode, filtered and reordered by RefreshListing.
		/// </summary>
		private readonly List<SaveInfo> knownSaves = new List<SaveInfo>();
		private readonly List<SaveInfo> activeSaves = new List<SaveInfo>();

		/// <summary>
		/// Set just before an asynchronous save or update starts, and cleared in its callback.
		/// SaveListingRoutine polls it each frame.
		/// </summary>
		private bool saveInProgress;

		public const int MAX_CONSOLE_SAVES = 6;

		public void RemoveSaveInfo(SaveInfo info) {
			knownSaves.Remove(info);
			activeSaves.Remove(info);
		}

		/// <summary>
		/// Removes every entry with that name from both lists, unlike RemoveSaveInfo, which removes
		/// only the first equal entry.
		/// </summary>
		public void RemoveSaveInfos(string name) {
			knownSaves.RemoveAll(a => a.name == name);
			activeSaves.RemoveAll(a => a.name == name);
		}

		/// <summary>
		/// Adding to both lists lets the next RefreshListing show the entry without querying
		/// storage again.
		/// </summary>
		public void AddSaveInfo(SaveInfo info) {
			knownSaves.Add(info);
			activeSaves.Add(info);
		}

		public bool IsLoadSaveStateActive {
			get {
				var elem = astroController.gameUI.state;
				return elem == loadGameState || elem == saveGameState;
			}
		}

		private bool Loading => mode == (int)Mode.LoadGame;

		/// <summary>
		/// Creates the pooler that the listing routines use, so this must run before the screen
		/// becomes visible.
		/// </summary>
		public override void PostInitialise()
		{
			base.PostInitialise();
			savesPooler = new SimplePooler<SavedGameItem>(saveItemTemplate, savesContent);

			if (backButton != null)
				backButton.onClick.AddListener(OnCancel);

			if (loadButton != null)
				loadButton.onClick.AddListener(OnLoad);

			if (saveButton != null)
				saveButton.onClick.AddListener(OnSave);

			if (deleteButton != null)
				deleteButton.onClick.AddListener(OnDelete);

			if (renameButton != null)
				renameButton.onClick.AddListener(RenameSave);

			// Cancel input goes through the back button rather than calling OnCancel directly.
			SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(backButton), Mode.LoadGame, Mode.SaveGame);

			SetAction(UIAction.Navigate_Additional_Action_2, OnDelete, Mode.LoadGame, Mode.SaveGame);
			SetAction(UIAction.Navigate_Additional_Action_1, RenameSave, Mode.LoadGame, Mode.SaveGame);

			infoElement.Initialise();
		}

		/// <summary>
		/// Starts the listing query and then switches the titles, prompts and primary button to
		/// match the mode.
		/// </summary>
		protected override void OnVisible()
		{
			_Refresh();

			loadTitle.SetActive(Loading);
			saveTitle.SetActive(!Loading);
			loadPrompt.SetActive(Loading);
			savePrompt.SetActive(!Loading);
			loadButton.gameObject.SetActive(Loading);
			saveButton.gameObject.SetActive(!Loading);

			RefreshGlyphs();
		}

		protected override void _Refresh() => QueryListing();

		bool initialLoad;
		/// <summary>
		/// Stops any running listing routine first, so two routines never fill the pool at once.
		/// </summary>
		private void QueryListing()
		{
			loadingIcon.SetActive(false);

			if (query is not null)
				StopCoroutine(query);

			query = StartCoroutine(QueryListingRoutine());
		}

		void SaveListing() {
			if (query is not null)
				StopCoroutine(query);

			query = StartCoroutine(SaveListingRoutine());

		}

		/// <summary>
		/// Disables every button and waits frame by frame while a save is in progress, then redraws
		/// from activeSaves as it already stands.
		/// </summary>
		IEnumerator SaveListingRoutine() {
			savesPooler.FreeAll();

			loadButton.interactable = false;
			saveButton.interactable = false;
			deleteButton.interactable = false;
			renameButton.interactable = false;

			loadingIcon.SetActive(true);

			while (saveInProgress)
				yield return null;

			loadingIcon.SetActive(false);

			RefreshListing();
		}

		Coroutine saveInfoCoroutine;
		/// <summary>
		/// Drops the cached listing and restarts the query from storage.
		/// </summary>
		public void ClearCachedSaves() {
			if (saveInfoCoroutine is not null) StopCoroutine(saveInfoCoroutine);
			if (query is not null) StopCoroutine(query);

			initialLoad = false;
			knownSaves.Clear();

			query = StartCoroutine(QueryListingRoutine());
		}
		
		private IEnumerator QueryListingRoutine()
		{
			savesPooler.FreeAll();

			loadingIcon.SetActive(true);

			loadButton.interactable = false;
			saveButton.interactable = false;
			deleteButton.interactable = false;
			renameButton.interactable = false;

			knownSaves.Clear();
			if (knownSaves.Count == 0) {
				// Yields until the storage query completes. The callback drops AI saves, fills
				// knownSaves and updates the save-number counter.
				yield return Saves.GetAllSaveInfos(allSaves => {
					allSaves = allSaves.Where(x => x.type != SaveType.AI).ToArray();
					knownSaves.AddRange(allSaves);
					UpdateSavedGameCounter(allSaves);
				});
			} else {
				UpdateSavedGameCounter(knownSaves.ToArray());
			}

			activeSaves.Clear();
			activeSaves.AddRange(knownSaves);

			// Support creating a new save context when saving
			if (!Loading) {
				// A freshly generated info retyped as New serves as the "create a new save" row,
				// which OnSave tells apart from an existing save.
				var info = astroController.clientViewer.GenerateSaveInfo(SaveType.Normal, false);
				info.type = SaveType.New;
				activeSaves.Add(info);
			}

			loadingIcon.SetActive(false);

			RefreshListing();
		}

		/// <summary>
		/// Keeps the highest saveNumber seen for each count key, among Normal saves only. For
		/// example, two saves with count 3 and save numbers 2 and 5 leave counter[3] = 5.
		/// </summary>
		private void UpdateSavedGameCounter(params SaveInfo[] infos) {
			if (!clientViewer) return;
			foreach (var info in infos) {
				if (info.type != SaveType.Normal) continue;
				if (clientViewer.savedGamesCounter.ContainsKey(info.count)) {
					clientViewer.savedGamesCounter[info.count] = Mathf.Max(info.saveNumber, clientViewer.savedGamesCounter[info.count]);
				} else {
					clientViewer.savedGamesCounter.Add(info.count, info.saveNumber);
				}
			}
		}

		/// <summary>
		/// Sorts newest first, then pulls types forward in the order Internal, Autosave, New. The
		/// result is New first, then autosaves, then internals, then the rest newest first. Each
		/// pull reverses order within its group, so [X, A1 newer, A2 older] becomes [A2, A1, X].
		/// </summary>
		private void RefreshListing(bool noScroll = false) {
			if (!Loading)
				activeSaves.RemoveAll(p => p.type is SaveType.Autosave or SaveType.Internal);

			activeSaves.Sort((x, y) => y.time.CompareTo(x.time));

			MoveTypeToFront(SaveType.Internal);
			MoveTypeToFront(SaveType.Autosave);
			MoveTypeToFront(SaveType.New);

			savesPooler.FreeAll();
			foreach (var save in activeSaves)
				savesPooler.Get().Setup(save);

			// Select below recomputes delete and rename for the chosen entry.
			loadButton.interactable = activeSaves.Count > 0;
			saveButton.interactable = activeSaves.Count > 0;
			deleteButton.interactable = activeSaves.Count > 0;
			renameButton.interactable = activeSaves.Count > 0 && !Loading;

			// Selects the first entry without a tween. An empty list hides the info panel instead.
			if (activeSaves.Count > 0)
				Select(activeSaves[0], false, noScroll);
			else
				infoElement.gameObject.SetActive(false);
		}

		/// <summary>
		/// When no pooled row has an equal Info, current becomes null and nothing else changes.
		/// ValidateCurrentSave later falls back to the first row.
		/// </summary>
		public void Select(SaveInfo info, bool tween, bool noScroll = false)
		{
			var instance = savesPooler.Find(i => i.Info.Equals(info));

			current = instance;

			if (instance == null)
				return;

			current.Select();

			var obj = instance.gameObject;

			if (!noScroll)
			{
				if (tween)
				{
					TweenToShowItem(obj);
				}
				else
				{
					ScrollToShowItem(obj);
				}
			}

			infoElement.Populate(info);

			deleteButton.interactable = info.type != SaveType.New && activeSaves.Count > 0;
			renameButton.interactable = info.type != SaveType.New && activeSaves.Count > 0;
		}

		/// <summary>
		/// Finds the target position by jumping there, reading the position and restoring it, then
		/// tweens to it. Any previous tween is killed so two tweens never move the rect at once.
		/// </summary>
		void TweenToShowItem(GameObject obj)
		{
			var origin = scrollRect.normalizedPosition;

			ScrollToShowItem(obj);

			var final = scrollRect.normalizedPosition;

			scrollRect.normalizedPosition = origin;

			scrollTween?.Kill();
			scrollTween = scrollRect.DONormalizedPos(final, tweenAnimationSpeed).SetEase(tweenAnimationEase);
		}

		public void Confirm()
		{
			switch ((Mode)mode)
			{
				case Mode.LoadGame:
					OnLoad();
					break;

				case Mode.SaveGame:
					OnSave();
					break;
			}
		}

		public void EnterLoadContext(Origin origin, PauseScreen.Source source = PauseScreen.Source.Default)
		{
			this.origin = origin;
			this.source = source;

			controller.SetViewState(loadGameState);
		}

		/// <summary>
		/// Saving is only reachable from the pause screen, so the origin is fixed to Pause.
		/// </summary>
		public void EnterSaveContext(PauseScreen.Source source = PauseScreen.Source.Strategy)
		{
			this.origin = Origin.Pause;
			this.source = source;
			controller.SetViewState(saveGameState);
		}

		void OnCancel() {
			switch (origin) {
				case Origin.Title:
					astroController.clientViewer.EnterTitleContext();
					break;
				case Origin.Pause:
					astroController.clientViewer.EnterPauseContext(source, PauseScreen.OnAbort, PauseScreen.OnContinue);
					break;
				default:
					Debug.LogError("Unsupported origin passed to screen");
					break;
			}
		}

		/// <summary>
		/// On a failed load, returns to the title screen and shows an error popup.
		/// </summary>
		void OnLoad()
		{
			if (!ValidateCurrentSave()) return;
			astroController.clientViewer.LoadAndEnterGame(current.Info, success =>
			{
				if (!success)
				{
					astroController.clientViewer.EnterTitleContext();
					clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab).Setup("Load_Save_Title_LoadError", "Load_Save_Prompt_LoadError",
							new GenericPopupElement.Option("button_ok", UIAction.Navigate_Additional_Action_1));
					astroController.gameUI.RefreshPopups();
				}
			});
		}


		/// <summary>
		/// An existing entry leads to an overwrite confirmation. For the New row, keyboard or mouse
		/// users are asked for a name first, and the save runs only from the rename callback.
		/// Controller users save straight away under the default name.
		/// </summary>
		void OnSave()
		{
			if (!ValidateCurrentSave()) return;

			var info = astroController.clientViewer.GenerateSaveInfo(SaveType.Normal, true);

			if (current.Info.type != SaveType.New) {
				OnOverwrite(info);
			} else {
				if (!ActiveInputDeviceTracker.LastSourceWasController) {
					RenameSaveInfo(info, _ => ConfirmSave(info));
					return;
				} 
				
				ConfirmSave(info);
			}
		}

		private void ConfirmSave(SaveInfo info) {
			// Added before the save completes, so SaveListingRoutine's redraw already contains it.
			// When the save finishes, the list scrolls to its top through a delayed call.
			AddSaveInfo(info);
			saveInProgress = true;
			SaveListing();
			astroController.clientViewer.SaveGame(info, _ => {
				saveInProgress = false;
				this.Delay(1, () => scrollRect.verticalNormalizedPosition = 1);
			});
		}

		/// <summary>
		/// current is validated before the New check reads it, so with nothing listed nothing happens.
		/// </summary>
		void OnDelete()
		{
			if (!ValidateCurrentSave()) return;
			if (current.Info.type == SaveType.New)
				return;
			
			var popup = clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab);
			
			popup.Setup("load_save_title_delete", "load_save_prompt_delete",
					new GenericPopupElement.Option("button_cancel", UIAction.Navigate_Cancel), 
					new GenericPopupElement.Option("load_save_button_delete", UIAction.Navigate_Additional_Action_1, () => {
						// Removes the entry from both lists, then deletes it from storage and
						// redraws from the local lists without refetching.
						RemoveSaveInfo(current.Info);
						Saves.Delete(current.Info, _ => RefreshListing());
					}));

			popup.variables.Set("saveinfo", GetSavePopupString(current.Info));
			
			astroController.gameUI.RefreshPopups();
		}

		void OnOverwrite(SaveInfo info) {
			if (!ValidateCurrentSave()) return;
			
			var popup = clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab);
			// Captured now, so confirming overwrites the save that was selected when the popup
			// opened.
			var previousSave = current.Info;
			
			popup.Setup("load_save_title_overwrite", "load_save_prompt_overwrite",
					new GenericPopupElement.Option("button_cancel", UIAction.Navigate_Cancel),
					new GenericPopupElement.Option("load_save_button_overwrite", UIAction.Navigate_Additional_Action_1, () => ConfirmOverwrite(previousSave, info)));
			
			popup.variables.Set("saveinfo", GetSavePopupString(previousSave));
			
			astroController.gameUI.RefreshPopups();
		}

		/// <summary>
		/// The new save takes the old display name. Once the save succeeds, the old entry is
		/// removed from the lists and deleted from storage, with the delete result ignored, and the
		/// new entry is added.
		/// </summary>
		void ConfirmOverwrite(SaveInfo previousInfo, SaveInfo newInfo) {
			saveInProgress = true;
			SaveListing();
			newInfo.displayName = previousInfo.displayName;
			astroController.clientViewer.SaveGame(newInfo, _ => {
				RemoveSaveInfo(previousInfo);
				Saves.Delete(previousInfo, __ => { });
				AddSaveInfo(newInfo);
				saveInProgress = false;
				this.Delay(1, () => scrollRect.verticalNormalizedPosition = 1);
			});
		}

		private string GetSavePopupString(SaveInfo save) {
			if (!string.IsNullOrWhiteSpace(save.displayName))
				return save.displayName;
			return GetDefaultName(save);
		}

		/// <summary>
		/// Falls back to the first pooled row when nothing is selected. Returns false only when the
		/// pool is empty.
		/// </summary>
		private bool ValidateCurrentSave()
		{
			if (current == null && savesPooler.Count > 0)
				current = savesPooler[0];

			return current != null;
		}

		void MoveTypeToFront(SaveType type)
		{
			for (var i = 0; i < activeSaves.Count; ++i)
			{
				if (activeSaves[i].type != type) continue;
				MoveItemAtIndexToFront(activeSaves, i);
			}
		}

		/// <summary>
		/// Shifts the items before index one place right. For example, [a, b, c, d] with index 2
		/// becomes [c, a, b, d].
		/// </summary>
		static void MoveItemAtIndexToFront<T>(IList<T> list, int index)
		{
			var item = list[index];

			for (var i = index; i > 0; --i)
				list[i] = list[i - 1];

			list[0] = item;
		}

		/// <summary>
		/// Uses the on-mission key when there is a mission tag and the save is mid-mission, the
		/// next-mission key when there is a tag otherwise, and the none key when there is no tag.
		/// </summary>
		private string GetDefaultName(SaveInfo saveInfo) {

			if (!string.IsNullOrEmpty(saveInfo.missionLocalisationTag)) {
				if (saveInfo.midMission) {
					return ScriptableObjectSingleton<Localisation>.instance.Localise("Load_Save_AutoGeneratedName_OnMission", "mission", saveInfo.missionLocalisationTag);
				} else {
					return ScriptableObjectSingleton<Localisation>.instance.Localise("Load_Save_AutoGeneratedName_NextMission", "mission", saveInfo.missionLocalisationTag);
				}
			} else {
				return ScriptableObjectSingleton<Localisation>.instance.Localise("Load_Save_AutoGeneratedName_NextMissionNone");
			}
		}

		private void RenameSave() {
			if (current == null) return;
			if (current.Info.type == SaveType.New) return;

			// The lambda reads current when the rename is confirmed, not when it was requested.
			RenameSaveInfo(current.Info, (newName) => UpdateSaveInfo(current.Info));
		}

		/// <summary>
		/// OnConfirm stores null for a blank name or an unchanged default name, so the generated
		/// name keeps being used, and it sets displayName before calling onRename. The platform
		/// text input is tried first. If it returns false, an in-game popup with a 30-character
		/// field is shown, and both of its buttons restore the mode captured before the popup
		/// opened.
		/// </summary>
		private void RenameSaveInfo(SaveInfo saveInfo, Action<string> onRename, Action onCancel = null)
		{
			var defaultName = GetDefaultName(saveInfo);

			void OnConfirm(string newName)
			{
				if (newName == defaultName || string.IsNullOrWhiteSpace(newName))
				{
					newName = null;
				}
				saveInfo.displayName = newName;
				onRename?.Invoke(newName);
			}

			if (!MultiplatformSupport.OpenPlatformTextInput(!string.IsNullOrWhiteSpace(saveInfo.displayName) ? saveInfo.displayName : defaultName,
					ScriptableObjectSingleton<Localisation> .instance.Localise("Load_Save_Prompt_NameSave_Title"),
					ScriptableObjectSingleton<Localisation>.instance.Localise("Load_Save_Prompt_NameSave_Content"), OnConfirm, 30))
			{
				var cachedMode = mode; 
				var popup = clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab);
				popup.Setup("Load_Save_Prompt_NameSave_Title", "Load_Save_Prompt_NameSave_Content",
					new GenericPopupElement.PopupInputField(!string.IsNullOrWhiteSpace(saveInfo.displayName) ? saveInfo.displayName : defaultName, 30,
						null), 
					new GenericPopupElement.Option("Load_Save_Prompt_NameSave_Cancel", UIAction.Navigate_Cancel, () =>
					{
						SetMode(cachedMode);
						onCancel?.Invoke();
					}),
					new GenericPopupElement.Option("Load_Save_Prompt_NameSave_Confirm", UIAction.Navigate_Additional_Action_1, () =>
					{
						SetMode(cachedMode);
						OnConfirm(popup.InputFieldValue);
					}));
				controller.RefreshPopups();
			}
		}

		/// <summary>
		/// Persists current.Info and waits through SaveListing. The outcome is ignored, apart from
		/// clearing the flag and scrolling to the top.
		/// </summary>
		private void UpdateSaveInfo(SaveInfo saveInfo) {
			saveInProgress = true;
			SaveListing();

			Saves.UpdateSaveInfo(current.Info, outcome => {
				saveInProgress = false;
				this.Delay(1, () => scrollRect.verticalNormalizedPosition = 1);
			});
		}
	}
}
