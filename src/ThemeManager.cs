/*
 * Holds per-scene layout and pool definitions: the cannon spawn position, the horizontal range
 * Shooter clamps both cannons into, vertical limits, four ball types with matching effects, a
 * ground effect and a boss prefab. Start waits for the pool singleton and registers all nine
 * pools. Spawning from these pool types only works after that.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ThemeManager : GameObjectSingleton<ThemeManager> {
    public Vector3 cannonSpawnPos = new Vector3(0f, -6f, 0f);
    public float minPosY;
    /// <summary>
    /// Each cannon move clamps x into this range, which defaults to plus or minus 4.5 world units.
    /// </summary>
    public float maxPosX = 4.5f;
    public float minPosX = -4.5f;
    public float maxPosY = 12f;

    public ObjectPool.PoolInfo ballInfo01;
    public ObjectPool.PoolInfo ballInfo02;
    public ObjectPool.PoolInfo ballInfo03;
    public ObjectPool.PoolInfo ballInfo04;
    public ObjectPool.FXPoolInfo ballFxInfo01;
    public ObjectPool.FXPoolInfo ballFxInfo02;
    public ObjectPool.FXPoolInfo ballFxInfo03;
    public ObjectPool.FXPoolInfo ballFxInfo04;
    public ObjectPool.FXPoolInfo groundFxInfo;
    public GameObject bossPrefab;

    #region Unity Functions
    protected IEnumerator Start() {
        // Polls each frame until the pool singleton exists, because registering earlier would have
        // no pool to add to.
        yield return new WaitUntil(() => ObjectPool.EasyObjectPool.instance != null);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(ballInfo01);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(ballInfo02);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(ballInfo03);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(ballInfo04);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(ballFxInfo01);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(ballFxInfo02);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(ballFxInfo03);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(ballFxInfo04);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(groundFxInfo);
    }
    #endregion // Unity Functions
}
