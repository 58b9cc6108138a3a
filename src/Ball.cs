/*
 * Drives a pooled enemy ball that bounces under 2D physics, loses hit points when shot, and on
 * reaching zero splits into two lower-level balls or drops a coin. SetData must be called after
 * the object leaves the pool: it stores the EnemyData, sizes the ball by level, writes its hit
 * points into the label and launches it through Move. Hit lowers hit points and starts the shake
 * and flash that Update animates each frame. When hit points reach zero, Finish spawns children or
 * a coin, returns the object to the pool and sets finished, which stops Hit, Update and trigger
 * handling. For 0.1 seconds after each enable, Hit ignores shots.
 */
using System.Collections;
using Dorteria;
using ObjectPool;
using TMPro;
using UnityEngine;

public class Ball : PoolObject
{
    /// <summary>
    /// A counter shared by every ball. The first ball handled gets orders 30, 31 and 32 for body,
    /// fx and text, which leaves the counter at 33, so later balls draw above earlier ones.
    /// </summary>
    public static int sortingOrder = 30;

    protected EnemyData data;

    [SerializeField]
    private SpriteRenderer body;

    [SerializeField]
    private SpriteRenderer fx;

    [SerializeField]
    private TextMeshPro textMeshPro;

    /// <summary>
    /// Pool type spawned at the ball's position by Finish.
    /// </summary>
    private PoolFXObjectType destroyFxType;

    private Rigidbody2D rigidbody2d;

    /// <summary>
    /// Used by Move only when the ball starts inside the horizontal bounds.
    /// </summary>
    private Direction nextDirection;

    /// <summary>
    /// While false, OnTriggerEnter2D ignores every contact. Move clears it for balls entering from
    /// beside the play area, and leaving any trigger sets it.
    /// </summary>
    private bool bounceStarted;

    /// <summary>
    /// Seconds of shake left, counted down in Update and scaled by decreaseFactor.
    /// </summary>
    private float shakeDuration;
    private float fxDuration;

    private bool finished;

    private float decreaseFactor = 1.0f;
    /// <summary>
    /// Starts true, is cleared by StopProtected 0.1 s after OnEnable, and is set again in
    /// OnDisable.
    /// </summary>
    private bool isProtected = true;

    public void SetData(
        EnemyData data,
        PoolFXObjectType destroyFxType,
        Direction nextDirection = Direction.NONE
    )
    {
        this.data = data;
        this.destroyFxType = destroyFxType;
        this.nextDirection = nextDirection;

        transform.localScale = Vector3.one * GetScale();

        textMeshPro.text = this.data.curHp.ToString();
        Move();

        // New orders are assigned only while the body still has the starting order of 30.
        if (body.sortingOrder == 30)
        {
            body.sortingOrder = sortingOrder++;
            fx.sortingOrder = sortingOrder++;
            textMeshPro.sortingOrder = sortingOrder++;
        }

        // Clears flash and finished state left over from the object's previous use.
        fx.enabled = false;

        finished = false;
    }

    public void Hit(float power, bool isCritical)
    {
        if (finished)
        {
            return;
        }

        if (isProtected == true)
        {
            return;
        }

        if (!InGameManager.Instance.IsPlaying)
        {
            return;
        }

        if (isCritical == true)
        {
            // A critical hit zeroes hit points whatever the power is.
            data.curHp = 0;
            EasyObjectPool.instance.GetObjectFromPool(
                PoolObjectType.critical_text,
                transform.position,
                Quaternion.Euler(Vector3.zero)
            );
            Finish();
        }
        else
        {
            // For example, curHp 10 and power 3.5 give 6.5, and the label shows Ceil(6.5) = 7.
            data.curHp -= power;
            if (data.curHp <= 0)
            {
                data.curHp = 0;
                Finish();
            }
        }
        // Still runs after Finish in the same call, so the label shows 0.
        textMeshPro.text = Dorteria.Utils.FormatNumber(Mathf.Ceil(data.curHp));
        Shake();
        ShowFX();
    }

    protected void Awake()
    {
        rigidbody2d = GetComponent<Rigidbody2D>();
        // No gravity until Move or a trigger exit sets it.
        rigidbody2d.gravityScale = 0;
    }

    protected void Update()
    {
        if (finished)
        {
            return;
        }

        if (shakeDuration > 0)
        {
            // Lower levels jitter more: 0.08 units at level 1 against 0.02 at level 4.
            body.transform.localPosition =
                Vector3.zero + Random.insideUnitSphere * GetShakeAmout();
            shakeDuration -= Time.deltaTime * decreaseFactor;
        }
        else
        {
            shakeDuration = 0;
            body.transform.localPosition = Vector3.zero;
        }

        if (fxDuration > 0)
        {
            fxDuration -= Time.deltaTime;
            // Flips the fx sprite every frame while time remains, so the flash blinks.
            fx.enabled = !fx.enabled;
        }
        else
        {
            fx.enabled = false;
        }
    }

    protected void OnTriggerExit2D(Collider2D other)
    {
        // Leaving any trigger switches to the level's gravity, which gets lighter as the level
        // rises.
        rigidbody2d.gravityScale = GetGravityScale();
        bounceStarted = true;
    }

    protected void OnTriggerEnter2D(Collider2D other)
    {
        if (isPooled == true)
        {
            return;
        }

        if (bounceStarted == false)
        {
            return;
        }

        if (finished)
        {
            return;
        }

        //플레이어와 충돌
        if (other.tag.Equals("cannon", System.StringComparison.Ordinal))
        {
            // A sub shooter dies on contact. For the main shooter, invincibility is checked on the
            // manager's current shooter, not on the collider that was hit.
            if (other.GetComponent<Shooter>().IsSub == true)
            {
                other.GetComponent<Shooter>().Die();
            }
            else
            {
                if (InGameManager.Instance.CurShooter.IsInvincible)
                {
                    return;
                }
                InGameManager.Instance.GameOver();
            }
        }

        //바닥과 충돌
        if (other.tag.Equals("bottom", System.StringComparison.Ordinal))
        {
            // Keeps the horizontal speed and resets the vertical speed to 12, so lower gravity at
            // higher levels gives higher bounces.
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, 12); //튀어 오르는 속도

            // Level 1 shakes small and level 2 normal; every other level shakes hard.
            if (data.level == 1)
            {
                InGameCamera.Instance.Shake(InGameCamera.ShakePower.SMALL);
            }
            else if (data.level == 2)
            {
                InGameCamera.Instance.Shake(InGameCamera.ShakePower.NORMAL);
            }
            else
            {
                InGameCamera.Instance.Shake(InGameCamera.ShakePower.HARD);
            }

            // The ground effect appears at the top edge of the floor collider, below the ball's x.
            EasyObjectPool.instance.GetObjectFromPool(
                ThemeManager.Instance.groundFxInfo.poolType,
                new Vector2(transform.position.x, other.bounds.max.y),
                Quaternion.Euler(Vector3.zero)
            );

            // Vibrates only during play, for 40 ms at level 4 and 20 ms at level 3.
            if (InGameManager.Instance.IsPlaying && data.level == 4)
            {
                Vibrator.Vibrate(40);
            }
            if (InGameManager.Instance.IsPlaying && data.level == 3)
            {
                Vibrator.Vibrate(20);
            }

            SoundManager.Instance.PlaySFX(SoundFX.impact_bottom);
        }

        //좌우 벽면과 충돌 시
        if (other.tag.Equals("wall", System.StringComparison.Ordinal))
        {
            rigidbody2d.velocity = new Vector2(-rigidbody2d.velocity.x, rigidbody2d.velocity.y);
        }
    }

    protected void Move()
    {
        // For example, level 3 gives 2 + 1.5 = 3.5.
        var speed = 2f + data.level * 0.5f;
        rigidbody2d.gravityScale = 0.2f;
        // A ball beyond either side moves horizontally toward the play area. Inside the bounds,
        // BOTTOM sends it straight down, LEFT sends it up and to the left, and any other direction
        // sends it up and to the right.
        if (transform.position.x > ThemeManager.Instance.maxPosX)
        {
            rigidbody2d.velocity = new Vector2(-speed, 0);
            bounceStarted = false;
        }
        else if (transform.position.x < ThemeManager.Instance.minPosX)
        {
            rigidbody2d.velocity = new Vector2(speed, 0);
            bounceStarted = false;
        }
        else
        {
            if (nextDirection == Direction.BOTTOM)
            {
                rigidbody2d.velocity = new Vector2(0, -speed);
            }
            else
            {
                float x = nextDirection == Direction.LEFT ? -speed : speed;
                rigidbody2d.velocity = new Vector2(x, speed);
            }
            bounceStarted = true;
        }
        // The integer overload gives 50 to 119, with the upper bound excluded.
        rigidbody2d.angularVelocity = Random.Range(50, 120);
    }

    protected void Finish()
    {
        // Children take their hit points from the parent's maxHp, not from its remaining curHp.
        // Because child2 gets maxHp minus child1's share, the two shares always add up to the
        // parent's maxHp.
        if (data.level > 1)
        {
            var child1 = new EnemyData();
            child1.maxHp = data.maxHp / 2;
            child1.curHp = data.maxHp / 2;
            child1.level = data.level - 1;
            InGameManager.Instance.SpawnEnemy(child1, transform.position, Direction.LEFT);

            var child2 = new EnemyData();
            child2.maxHp = data.maxHp - child1.maxHp;
            child2.curHp = data.maxHp - child1.maxHp;
            child2.level = data.level - 1;
            InGameManager.Instance.SpawnEnemy(child2, transform.position, Direction.RIGHT);
        }
        else
        {
            InGameManager.Instance.SpawnCoin(data, transform.position);
        }

        InGameManager.Instance.EnemyDestroyed(data);

        // transform.position is still read after the object goes back to the pool, to place the
        // destroy effect.
        EasyObjectPool
            .instance
            .ReturnObjectToPool(gameObject);

        EasyObjectPool
            .instance
            .GetObjectFromPool(destroyFxType, transform.position, Quaternion.Euler(Vector3.zero));

        SoundManager.Instance.PlaySFX(SoundFX.ball_destroy);

        finished = true;
    }

    protected void FixedUpdate()
    {
        // Reset position if it has fallen to the bottom
        if (rigidbody2d.transform.position.y < ThemeManager.Instance.minPosY)
        {
            // Moves the ball to the top center with a horizontal speed of -2, -1, 0 or 1.
            rigidbody2d.transform.position = new Vector3(
                0,
                ThemeManager.Instance.maxPosY,
                0
            );
            rigidbody2d.velocity = new Vector2(Random.Range(-2, 2), 0);
        }
    }

    protected void Shake()
    {
        // Every hit restarts a 0.2 s shake.
        shakeDuration = 0.2f;
    }

    protected void ShowFX()
    {
        // A flash that is already running is not restarted.
        if (fxDuration > 0)
        {
            return;
        }

        fxDuration = 0.01f;
    }

    protected void OnEnable()
    {
        StartCoroutine(StopProtected());
    }

    private void OnDisable()
    {
        // Turns protection back on for the object's next use from the pool.
        isProtected = true;
    }

    /// <summary>
    /// Sets the transform scale per level, from 0.7 at level 1 to 2.0 at level 4.
    /// </summary>
    private float GetScale()
    {
        switch (data.level)
        {
            case 1:
                return 0.7f;
            case 2:
                return 1.0f;
            case 3:
                return 1.5f;
            case 4:
                return 2.0f;
            default:
                return 1.0f;
        }
    }

    private float GetShakeAmout()
    {
        switch (data.level)
        {
            case 1:
                return 0.08f;
            case 2:
                return 0.06f;
            case 3:
                return 0.04f;
            case 4:
                return 0.02f;
            default:
                return 1.0f;
        }
    }

    private float GetGravityScale()
    {
        switch (data.level)
        {
            case 1:
                return 1.0f;
            case 2:
                return 0.85f;
            case 3:
                return 0.70f;
            case 4:
                return 0.55f;
            default:
                return 1.0f;
        }
    }

    private IEnumerator StopProtected()
    {
        yield return new WaitForSeconds(0.1f);
        isProtected = false;
    }
}
