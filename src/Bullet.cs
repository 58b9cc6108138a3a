/*
 * A pooled projectile that rises at a fixed speed while easing its x toward a target column, then
 * damages balls or bosses it passes through. Init must come after OnEnable, because OnEnable
 * zeroes power and FixedUpdate does nothing until power is nonzero. Each hit spawns a hit FX. The
 * bullet returns to the pool after hitting one more target than InGameManager's PierceCount, or on
 * reaching ThemeManager's maxPosY.
 */
using UnityEngine;

public class Bullet : ObjectPool.PoolObject
{
    private float speed = 25f;

    /// <summary>
    ///     총알이 맞으면 생기는 FX
    /// </summary>
    private PoolFXObjectType hitFxType;

    private Rigidbody2D rigidbody2d;

    /// <summary>
    ///     타겟 슈팅 포지션
    /// </summary>
    private Vector3 targetShootPos;

    /// <summary>
    ///     타겟 이동 속도
    /// </summary>
    private float velocity;

    /// <summary>
    ///     Ball의 데미지 상수
    /// </summary>
    private float power;

    private int pierceCount;

    public void Init(int power, Vector3 targetShootPos, PoolFXObjectType hitFxType)
    {
        // The int argument is stored as a fraction, so 250 becomes 2.5; an argument of 0 leaves
        // the bullet idle.
        this.power = power / 100f;
        this.hitFxType = hitFxType;
        this.targetShootPos = targetShootPos;
    }

    protected void Awake()
    {
        rigidbody2d = GetComponent<Rigidbody2D>();
    }

    protected void OnEnable()
    {
        power = 0;
        pierceCount = 0;
    }

    protected void FixedUpdate()
    {
        if (isPooled)
        {
            return;
        }

        if (power == 0)
        {
            return;
        }

        if (transform.position.x != targetShootPos.x)
        {
            // SmoothDamp closes the x gap over about 0.1 seconds and carries velocity between
            // frames.
            var x = Mathf.SmoothDamp(transform.position.x, targetShootPos.x, ref velocity, 0.1f);
            transform.position = new Vector3(x, transform.position.y, transform.position.z);
        }

        // This moves the transform directly at 25 units per second rather than through physics
        // velocity.
        rigidbody2d.transform.position += Vector3.up * speed * Time.fixedDeltaTime;

        // Return to object pool if bullet reach the sky
        if (transform.position.y >= ThemeManager.Instance.maxPosY)
        {
            ObjectPool.EasyObjectPool.instance.ReturnObjectToPool(gameObject);
        }
    }

    protected void OnTriggerEnter2D(Collider2D other)
    {
        if (isPooled)
        {
            return;
        }

        if (other.tag.Equals("enemy"))
        {
            other.gameObject.GetComponent<Ball>()
                 .Hit(power, InGameManager.Instance.IsCritical());

            // With a PierceCount of 2 the count goes 0 to 1 to 2, and the third target hit returns
            // the bullet.
            if (pierceCount < InGameManager.Instance.PierceCount)
            {
                pierceCount++;
            }
            else
            {
                ObjectPool.EasyObjectPool.instance.ReturnObjectToPool(gameObject);
            }

            // Spawn hit effect fx
            ObjectPool.EasyObjectPool.instance.GetObjectFromPool(hitFxType, transform.position, Quaternion.Euler(Vector3.zero));
        }
        else if (other.tag.Equals("boss"))
        {
            other.gameObject.GetComponent<Boss>().Hit(power);

            if (pierceCount < InGameManager.Instance.PierceCount)
            {
                pierceCount++;
            }
            else
            {
                ObjectPool.EasyObjectPool.instance.ReturnObjectToPool(gameObject);
            }

            // Spawn hit effect fx
            ObjectPool.EasyObjectPool.instance.GetObjectFromPool(hitFxType, transform.position, Quaternion.Euler(Vector3.zero));
        }
    }
}
