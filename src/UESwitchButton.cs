using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// An on/off switch: shows the on or off object; a click flips it and tells onSwitch the new state.
/// </summary>
public class UESwitchButton : MonoBehaviour
{
    [SerializeField] private GameObject onObj;
    [SerializeField] private GameObject offObj;

    public UnityEvent<bool> onSwitch = new UnityEvent<bool>();

    private bool isOn;

    public void SetOnOff(bool on)
    {
        isOn = on;
        onObj.SetActive(on);
        offObj.SetActive(!on);
    }

    public void OnClick()
    {
        SetOnOff(!isOn);
        onSwitch.Invoke(isOn);
    }
}
