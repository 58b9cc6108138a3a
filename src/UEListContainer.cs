using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A list built from one item prefab: one item a data row, laid out in columns of cellSize, each
/// filled through the OnUpdateItem delegate. RefreshAll fills them again.
/// </summary>
public class UEListContainer : MonoBehaviour
{
    public delegate void OnUpdateItem(int index, UEListComponent item);

    private List<UEListComponent> items = new List<UEListComponent>();
    private OnUpdateItem onUpdateItem;

    public void InitListData(GameObject prefab, int count, int columns, float cellSize, ScrollRect scrollRect, OnUpdateItem onUpdateItem)
    {
        this.onUpdateItem = onUpdateItem;

        Transform parent = scrollRect != null && scrollRect.content != null ? scrollRect.content : transform;

        for (int i = 0; i < count; i++)
        {
            var obj = Instantiate(prefab, parent);
            obj.transform.localPosition = new Vector3((i % columns) * cellSize, -(i / columns) * cellSize, 0f);

            items.Add(obj.GetComponent<UEListComponent>());
        }

        RefreshAll();
    }

    public void ClearList()
    {
        foreach (var item in items)
        {
            Destroy(item.gameObject);
        }

        items.Clear();
    }

    public void RefreshAll()
    {
        for (int i = 0; i < items.Count; i++)
        {
            onUpdateItem(i, items[i]);
        }
    }
}
