/*
 * Drives a chapter picker that shows one chapter item at a time and steps forward and back in the
 * order DataManager reports. Confirming writes the chosen chapter ID into GameManager and returns
 * to the lobby. Start waits for data to load, binds every list item to its chapter data and picks
 * the item matching the current chapter. SetChapterData then recomputes the neighbours, the arrow
 * buttons and the select button. curChatperItem is the shared cursor: each navigation hides it,
 * reassigns it and calls SetChapterData, so it must be set before any click handler runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Dorteria;
using UnityEngine.Events;
using Spine.Unity;
using Spine;
using Event = Spine.Event;

public class ChapterSelectUI : GameObjectSingleton<ChapterSelectUI> {

    [SerializeField]
    private GameObject nextChatperBtn, prevChatperBtn;

    [SerializeField]
    private List<LobbyChapterItem> chapterUIList;

    [SerializeField]
    private GameObject selectButton;

    /// <summary>
    /// The cursor item plus its two neighbours; a neighbour is null when no chapter lies that way.
    /// </summary>
    private LobbyChapterItem curChatperItem;
    private LobbyChapterItem nextChapterItem;
    private LobbyChapterItem prevChatperItem;

    #region Public Functions
    public void OnClickNextChatper() {
        SoundManager.Instance.PlayButtonClick();

        // The neighbour is null at either end of the sequence, or when no list item carries the
        // reported chapter's ID, so the click then only plays the sound.
        if (nextChapterItem != null) {
            curChatperItem.gameObject.SetActive(false);
            curChatperItem = nextChapterItem;
            SetChapterData();
        }
    }

    public void OnClickPrevChatper() {
        SoundManager.Instance.PlayButtonClick();

        if (prevChatperItem != null) {
            curChatperItem.gameObject.SetActive(false);
            curChatperItem = prevChatperItem;
            SetChapterData();
        }
    }

    public void OnClickChapterSelect() {
        SoundManager.Instance.PlayButtonClick();

        // No Locked check happens here because SetChapterData hides the select button for a locked
        // chapter.
        GameManager.Instance.SelectedChapterId = curChatperItem.ChpaterID;
        MoveToLobby();
    }

    public void OnClickBack() {
        MoveToLobby();
    }
    #endregion // Public Functions

    #region Unity Functions

    protected override void Awake() {
        // When no GameManager exists, loads the splash scene with a 0.5 second white transition.
        if (GameManager.Instance == null) {
            Transition.LoadLevel(StringValues.Scene.SCENE_SPLASH, 0.5f, Color.white);
            return;
        }
    }

    protected IEnumerator Start() {
        // Polls each frame until DataManager exists and reports its data loaded, so
        // InitChatperData never reads chapter data early.
        yield return new WaitUntil(() => DataManager.Instance != null && DataManager.Instance.IsDataLoaded);
        this.InitChatperData(DataManager.Instance.GetCurrentChapterData());
    }

    protected void Update() {
        // The Escape key serves as the Android back button and is only checked on that platform.
        if (Application.platform == RuntimePlatform.Android && Input.GetKey(KeyCode.Escape)) {
            MoveToLobby();
        }
    }
    #endregion // Unity Functions

    #region Methods
    private void InitChatperData(ChapterData curChatperData) {
        // Every item gets its data, but only the matching item becomes the cursor; if IDs repeat,
        // the last match wins.
        foreach (LobbyChapterItem chapterUI in chapterUIList) {
            chapterUI.SetData(DataManager.Instance.GetChapterData(chapterUI.ChpaterID));

            if (chapterUI.ChpaterID == curChatperData.ChapterID) {
                this.curChatperItem = chapterUI;
            }
        }

        SetChapterData();
    }

    private void SetChapterData() {
        curChatperItem.gameObject.SetActive(true);
        // Neighbours come from DataManager's chapter order and are mapped back to list items by
        // ID.
        this.nextChapterItem = FindChapterUI(DataManager.Instance.GetNextChapter(this.curChatperItem.ChapterData));
        this.prevChatperItem = FindChapterUI(DataManager.Instance.GetPrevChapter(this.curChatperItem.ChapterData));

        // An unavailable direction keeps its button visible but disables its AnimatedButton and
        // dims the image to half alpha.
        this.nextChatperBtn.GetComponent<AnimatedButton>().enabled = nextChapterItem != null;
        this.nextChatperBtn.GetComponent<Image>().color = nextChapterItem != null ? Color.white : new Color(1f, 1f, 1f, 0.5f);
        this.prevChatperBtn.GetComponent<AnimatedButton>().enabled = prevChatperItem != null;
        this.prevChatperBtn.GetComponent<Image>().color = prevChatperItem != null ? Color.white : new Color(1f, 1f, 1f, 0.5f);

        this.selectButton.SetActive(!curChatperItem.ChapterData.Locked);
    }

    private LobbyChapterItem FindChapterUI(ChapterData data) {
        // Null means DataManager found no chapter in that direction; Find also returns null when
        // no item has the ID.
        if (data == null) return null;

        return chapterUIList.Find((LobbyChapterItem chapterUI) => chapterUI.ChpaterID == data.ChapterID);
    }

    private void MoveToLobby() {
        GameManager.Instance.MoveToScene(Scene.LOBBY, Color.white);
    }
    #endregion // Methods
}
