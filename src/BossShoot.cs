/*
 * Makes the boss fire a three-bullet spread at the top of each bounce. FixedUpdate marks the
 * upward phase and starts Shoot once, when vertical speed turns negative. Shoot freezes the boss,
 * fires three bullets 0.1 s apart, then restores its motion. Awake registers the bullet and impact
 * pools before any shot uses them.
 */
using System.Collections;
using UnityEngine;

public class BossShoot : Boss
{
    [SerializeField] private ObjectPool.PoolInfo bulletPoolInfo;
    [SerializeField] private ObjectPool.PoolInfo bulletDestroyPoolInfo;

    private Direction direction;
    
    protected void FixedUpdate()
    {
        if (rigidbody2d.velocity.y > 0)
        {
            // Rising arms the shot for the next time the boss starts falling.
            direction = Direction.TOP;
        }

        // Setting BOTTOM right away stops the downward pull during the pause from starting a
        // second Shoot.
        if (rigidbody2d.velocity.y < 0 && direction == Direction.TOP)
        {
            StartCoroutine(Shoot());
            direction = Direction.BOTTOM;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        ObjectPool.EasyObjectPool.instance.AddCustomPool(bulletPoolInfo);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(bulletDestroyPoolInfo);
    }

    protected override void Move()
    {
        // An upward 6 rather than 3 gives this variant higher arcs.
        rigidbody2d.velocity = new Vector2(Random.Range(-5f, 5f), 6f);
        rigidbody2d.gravityScale = 0.5f;
        bounceStarted = true;
    }

    private IEnumerator Shoot()
    {
        // The current motion is saved so the bounce resumes unchanged once the spread is fired.
        Vector3 curVelocity = rigidbody2d.velocity;
        float curAngularVelocity = rigidbody2d.angularVelocity;

        rigidbody2d.velocity = Vector3.zero;
        rigidbody2d.angularVelocity = 0;
            
        yield return new WaitForSeconds(0.2f);
            
        var bulletObj = ObjectPool.EasyObjectPool.instance.GetObjectFromPool(bulletPoolInfo.poolType, this.transform.position, this.transform.rotation);
        var bullet = bulletObj.GetComponent<BossBullet>();
        // Bullets go left, straight down and right, each at a downward speed of 12 with a
        // horizontal speed of 3.5 or 0.
        bullet.Init(new Vector3(-3.5f, -12f, 0f), bulletDestroyPoolInfo.poolType);
            
        yield return new WaitForSeconds(0.1f);
        
        bulletObj = ObjectPool.EasyObjectPool.instance.GetObjectFromPool(bulletPoolInfo.poolType, this.transform.position, this.transform.rotation);
        bullet = bulletObj.GetComponent<BossBullet>();
        bullet.Init(new Vector3(0f, -12f, 0f), bulletDestroyPoolInfo.poolType);
            
        yield return new WaitForSeconds(0.1f);
            
        bulletObj = ObjectPool.EasyObjectPool.instance.GetObjectFromPool(bulletPoolInfo.poolType, this.transform.position, this.transform.rotation);
        bullet = bulletObj.GetComponent<BossBullet>();
        bullet.Init(new Vector3(3.5f, -12f, 0f), bulletDestroyPoolInfo.poolType);
            
        yield return new WaitForSeconds(0.1f);
            
        rigidbody2d.velocity = curVelocity;
        rigidbody2d.angularVelocity = curAngularVelocity;
    }
}
