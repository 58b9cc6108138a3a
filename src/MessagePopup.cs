/*
 * General message dialog with up to two buttons, each with an optional callback. A button is shown
 * only when its label is not null, and a dialog with neither label can be closed by tapping the
 * background; button handlers run the callback and then hide the dialog.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MessagePopup : UEPopup
{
	[SerializeField]    private Text                messageText;
	[SerializeField]    private TextMeshProUGUI     button1Text;
	[SerializeField]    private TextMeshProUGUI     button2Text;
    [SerializeField]    private GameObject          button1Object;
    [SerializeField]    private GameObject          button2Object;

	private DelOnClickButton onClickButton1Callback;
	private DelOnClickButton onClickButton2Callback;

	public static MessagePopup ShowPopup(string msg, string button1Text = null, DelOnClickButton button1Callback = null, string button2Text = null, DelOnClickButton button2Callback = null)
	{
		var popup = GetInstantiateComponent<MessagePopup>("Prefabs/Popups/MessagePopup");
		popup.Show(msg, button1Text, button1Callback, button2Text, button2Callback);

		return popup;
	}

	public void Show(string msg, string button1Text, DelOnClickButton button1Callback, string button2Text, DelOnClickButton button2Callback)
	{
		base.Show(DEFAULT_TWEEN_DURATION);

        // A null label hides the button, so passing only a message gives a dialog with no buttons.
        button1Object.SetActive(button1Text != null);

        messageText.text = msg;
		this.button1Text.text = button1Text;
        onClickButton1Callback = button1Callback;

        button2Object.SetActive(button2Text != null);

        this.button2Text.text = button2Text;
        onClickButton2Callback = button2Callback;

        // Without any button the background is the only way to close it.
        canBackgroundClose  = (button1Text == null && button2Text == null);
	}

	public void Hide()
	{
		base.Hide(DEFAULT_TWEEN_DURATION);
	}

	public void OnClickButton1()
	{
		SoundManager.Instance.PlayButtonClick();

        // The callback runs before the hide, so it may open another popup, such as a retry prompt
        // that calls itself again.
        if (onClickButton1Callback != null) onClickButton1Callback();

		Hide();
	}

	public void OnClickButton2()
	{
		SoundManager.Instance.PlayButtonClick();

        if (onClickButton2Callback != null) onClickButton2Callback();

        Hide();
	}

	public delegate void DelOnClickButton();
}
