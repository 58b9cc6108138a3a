using UnityEngine;

/// <summary>
/// Base of the items that a UEListContainer builds and fills.
/// </summary>
public class UEListComponent : MonoBehaviour
{
}
