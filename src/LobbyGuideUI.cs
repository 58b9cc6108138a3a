/*
 * A guide button. For the Upgrade type it hides itself, switches the lobby to the upgrade tab and
 * stores SHOW_UPGRADE_GUIDE as true; other types do nothing on click.
 */
using UnityEngine;

public class LobbyGuideUI : MonoBehaviour
{
    [SerializeField] GuideType guideType;

    public void OnClickGuide()
    {
        switch (this.guideType)
        {
            case GuideType.Upgrade:
                {
                    gameObject.SetActive(false);
                    LobbyTabUI.Instance.MoveToUpgrade();
                    PreferenceManager.SetBoolPreferce(Pref.SHOW_UPGRADE_GUIDE, true);
                }
                break;
        }
    }
}
