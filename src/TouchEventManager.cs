using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Each frame with a touch, tells the listeners the touch's world position, its phase and whether it
/// is over the UI.
/// </summary>
public class TouchEventManager : GameObjectSingleton<TouchEventManager>
{
    public delegate void OnTouchEvent(Vector3 position, TouchPhase phase, bool isPointerOverUI);

    private OnTouchEvent onTouch;

    public void AddOnTouch(OnTouchEvent listener)
    {
        onTouch += listener;
    }

    public void RemoveOnTouch(OnTouchEvent listener)
    {
        onTouch -= listener;
    }

    protected void Update()
    {
        if (Input.touchCount == 0 || onTouch == null)
        {
            return;
        }

        Touch touch = Input.GetTouch(0);
        Vector3 position = Camera.main.ScreenToWorldPoint(touch.position);
        bool isPointerOverUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(touch.fingerId);
        onTouch(position, touch.phase, isPointerOverUI);
    }
}
