/*
 * Moves a pooled boss projectile. Init sets its velocity and the pool type to spawn on impact.
 * FixedUpdate returns it to the pool once it rises to maxPosY. Hitting the bottom returns it and
 * spawns the impact object, and hitting the main cannon ends the game unless the shooter is
 * invincible.
 */
using UnityEngine;

public class BossBullet : ObjectPool.PoolObject
{
    private Rigidbody2D rigidbody2d;
    private PoolObjectType destroyObjType;

    public void Init(Vector3 velocity, PoolObjectType destroyObjType)
    {
        rigidbody2d.velocity = velocity;
        this.destroyObjType = destroyObjType;
    }
    
    protected void Awake()
    {
        this.rigidbody2d = GetComponent<Rigidbody2D>();
    }
    
    protected void FixedUpdate()
    {
        // A pooled bullet is inactive, so both checks return early.
        if (isPooled)
        {
            return;
        }

        if (this.transform.position.y >= ThemeManager.Instance.maxPosY)
        {
            ObjectPool.EasyObjectPool.instance.ReturnObjectToPool(gameObject);
        }
    }

    protected void OnTriggerEnter2D(Collider2D other)
    {
        if (isPooled)
            return;

        if (other.tag.Equals("cannon", System.StringComparison.Ordinal))
        {
            // When the shooter is invincible, the bullet passes through and stays active.
            if (InGameManager.Instance.CurShooter.IsInvincible)
            {
                return;
            }
            
            InGameManager.Instance.GameOver();

            ObjectPool.EasyObjectPool.instance.ReturnObjectToPool(this.gameObject);
        }

        if (other.tag.Equals("bottom", System.StringComparison.Ordinal))
        {
            ObjectPool.EasyObjectPool.instance.ReturnObjectToPool(this.gameObject);
            // The impact object takes the bullet's position and rotation at the moment of contact.
            ObjectPool.EasyObjectPool.instance.GetObjectFromPool(this.destroyObjType, transform.position, transform.rotation);
        }
    }
}
