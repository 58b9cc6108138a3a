/*
 * A chapter card in the lobby: it shows the chapter number and name, the best record over the
 * stage count, and a lock overlay. SetData stores the ChapterData and redraws. Unlock shows the
 * locked look for one second, then redraws from the current data.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyChapterItem : MonoBehaviour
{
    [SerializeField] ChapterID chpaterID;
    [SerializeField] TextMeshProUGUI titleText;
    [SerializeField] Text recordText;
    [SerializeField] GameObject locked;

    private ChapterData data;
    public ChapterData ChapterData { get { return this.data; } }
    public ChapterID ChpaterID { get { return this.chpaterID; } }

    public void SetData(ChapterData data)
    {
        this.data = data;
        Init();
    }

    public void OnClickMoveToSelect()
    {
        if (LobbyUI.Instance.IsEventLocked) return;

        // Sets the shared lobby lock before the scene change so further lobby clicks are ignored.
        LobbyUI.Instance.IsEventLocked = true;
        SoundManager.Instance.PlayButtonClick();
        GameManager.Instance.MoveToScene(Scene.CHAPTER_SELECT, Color.white);
    }

    public void Unlock()
    {
        StartCoroutine(PlayUnlock());
    }

    private void Init()
    {
        bool isLocked = this.data.Locked;

        this.titleText.text = string.Format("{0}. {1}", this.data.MetaData.no, this.data.MetaData.name);
        // For example, Best 4 with stage_count 10 shows "BEST RECORD 4/10".
        this.recordText.text = isLocked ? "LOCKED" : "BEST RECORD " + this.data.Best + "/" + this.data.MetaData.stage_count;
        this.locked.SetActive(isLocked);
    }

    private IEnumerator PlayUnlock()
    {
        // Forces the locked look whatever the data says, so the change to the state Init reads
        // becomes visible after one second.
        locked.SetActive(true);
        recordText.text = "LOCKED";

        yield return new WaitForSeconds(1f);

        Init();
    }
}
