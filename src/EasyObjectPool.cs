using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObjectPool
{
    /// <summary>
    /// One pool a type. The scene's pools are added on Awake, more with AddCustomPool; adding a type
    /// again keeps the first. Getting takes an idle object or makes one, places it, marks it not pooled
    /// and activates it; returning marks it pooled and deactivates it.
    /// </summary>
    public class EasyObjectPool : MonoBehaviour
    {
        public static EasyObjectPool instance;

        [SerializeField] private List<PoolInfo> poolInfo = new List<PoolInfo>();
        [SerializeField] private List<FXPoolInfo> fxPoolInfo = new List<FXPoolInfo>();

        private class Pool
        {
            public GameObject prefab;
            public float duration;
            public Stack<GameObject> idle = new Stack<GameObject>();
        }

        private Dictionary<PoolObjectType, Pool> pools = new Dictionary<PoolObjectType, Pool>();
        private Dictionary<PoolFXObjectType, Pool> fxPools = new Dictionary<PoolFXObjectType, Pool>();
        private Dictionary<GameObject, Pool> owners = new Dictionary<GameObject, Pool>();

        public void AddCustomPool(PoolInfo info)
        {
            if (!pools.ContainsKey(info.poolType))
            {
                pools.Add(info.poolType, new Pool { prefab = info.prefab });
            }
        }

        public void AddCustomPool(FXPoolInfo info)
        {
            if (!fxPools.ContainsKey(info.poolType))
            {
                fxPools.Add(info.poolType, new Pool { prefab = info.prefab, duration = info.duration });
            }
        }

        public GameObject GetObjectFromPool(PoolObjectType type, Vector3 position, Quaternion rotation)
        {
            Pool pool;
            if (!pools.TryGetValue(type, out pool))
            {
                Debug.LogWarning("No pool for " + type);
                return null;
            }

            return Take(pool, position, rotation);
        }

        public GameObject GetObjectFromPool(PoolFXObjectType type, Vector3 position, Quaternion rotation)
        {
            Pool pool;
            if (!fxPools.TryGetValue(type, out pool))
            {
                Debug.LogWarning("No pool for " + type);
                return null;
            }

            var obj = Take(pool, position, rotation);
            StartCoroutine(ReturnAfter(obj, pool.duration));
            return obj;
        }

        public void ReturnObjectToPool(GameObject obj)
        {
            Pool pool;
            if (!owners.TryGetValue(obj, out pool) || pool.idle.Contains(obj))
            {
                return;
            }

            var poolObject = obj.GetComponent<PoolObject>();
            if (poolObject != null)
            {
                poolObject.isPooled = true;
            }

            obj.SetActive(false);
            pool.idle.Push(obj);
        }

        protected void Awake()
        {
            instance = this;

            foreach (var info in poolInfo)
            {
                AddCustomPool(info);
            }

            foreach (var info in fxPoolInfo)
            {
                AddCustomPool(info);
            }
        }

        protected void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        private GameObject Take(Pool pool, Vector3 position, Quaternion rotation)
        {
            GameObject obj = null;
            while (obj == null && pool.idle.Count > 0)
            {
                obj = pool.idle.Pop();
            }

            if (obj == null)
            {
                obj = Instantiate(pool.prefab, transform);
                owners.Add(obj, pool);
            }

            obj.transform.position = position;
            obj.transform.rotation = rotation;

            var poolObject = obj.GetComponent<PoolObject>();
            if (poolObject != null)
            {
                poolObject.isPooled = false;
            }

            obj.SetActive(true);
            return obj;
        }

        private IEnumerator ReturnAfter(GameObject obj, float duration)
        {
            yield return new WaitForSeconds(duration);
            ReturnObjectToPool(obj);
        }
    }
}
