using System;
using UnityEngine;

namespace ObjectPool
{
    /// <summary>
    /// An effect pool. Nothing returns an effect, so the pool takes it back after duration seconds.
    /// </summary>
    [Serializable]
    public class FXPoolInfo
    {
        public PoolFXObjectType poolType;
        public GameObject prefab;
        public float duration = 1f;
    }
}
