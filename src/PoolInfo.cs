using System;
using UnityEngine;

namespace ObjectPool
{
    [Serializable]
    public class PoolInfo
    {
        public PoolObjectType poolType;
        public GameObject prefab;
    }
}
