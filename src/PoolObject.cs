using UnityEngine;

namespace ObjectPool
{
    /// <summary>
    /// An object that lives in EasyObjectPool. isPooled is true while it waits in the pool.
    /// </summary>
    public class PoolObject : MonoBehaviour
    {
        public bool isPooled;
    }
}
