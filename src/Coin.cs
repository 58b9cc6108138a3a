/*
 * A pooled coin that pops out with a random upward velocity, bounces on the bottom, and is
 * collected when it touches the cannon. SetData must be called on each reuse, since it resets the
 * bounce, floor and timer state. Without magnetism the coin settles after its bounces and returns
 * to the pool six seconds later. With magnetism it waits one second and then slides toward the
 * current shooter.
 */
using UnityEngine;

public class Coin : ObjectPool.PoolObject
{
    /// <summary>
    /// Time spent sliding toward the shooter; it stays at 0 during the magnetic delay.
    /// </summary>
    private float acc;

    /// <summary>
    ///     마그네틱 딜레이
    /// </summary>
    private const float MAGINETIC_DELAY = 1f;

    private float duration = 1.5f;

    /// <summary>
    ///     코인 사라지는 시간
    /// </summary>
    private float disappearTime = 6f;

    /// <summary>
    ///     마그네틱 디레이
    /// </summary>
    private float magneticDelay = MAGINETIC_DELAY;

    private Rigidbody2D rigidbody2d;

    /// <summary>
    ///     코인 데이터
    /// </summary>
    private CoinData data;

    /// <summary>
    ///     코인이 바닥에 도달했을 때
    /// </summary>
    private bool onFloor;

    /// <summary>
    ///     바닥에 도달 후 바운스 횟수
    /// </summary>
    private int bottomBounceCount;

    private Vector3 velocity;

    public void SetData(CoinData data)
    {
        this.data = data;

        rigidbody2d.gravityScale = 2f;
        rigidbody2d.velocity = new Vector3(Random.Range(-6f, 6f), Random.Range(8f, 12f));
        onFloor = false;
        bottomBounceCount = 0;
        disappearTime = 6f;

        magneticDelay = MAGINETIC_DELAY;
    }

    protected void Awake()
    {
        rigidbody2d = GetComponent<Rigidbody2D>();
    }

    protected void Update()
    {
        if (onFloor)
        {
            disappearTime -= Time.deltaTime;

            // The countdown only runs after SetOnFloor, so a coin still in the air never expires.
            if (disappearTime <= 0)
            {
                ObjectPool.EasyObjectPool.instance.ReturnObjectToPool(gameObject);
            }
        }
    }

    protected void FixedUpdate()
    {
        // 마그네틱 기능
        if (InGameManager.Instance.IsMagnetic)
        {
            if (magneticDelay > 0)
            {
                acc = 0f;

                magneticDelay -= Time.fixedDeltaTime;
                return;
            }

            rigidbody2d.gravityScale = 0;
            // The Lerp factor grows from 0 to 1 over duration, for example 0.5 after 0.75 seconds;
            // at 1 the coin lands exactly on the shooter.
            var ease = Mathf.Min(1f, acc / duration);

            transform.position = Vector3.Lerp(transform.position, InGameManager.Instance.CurShooter.transform.position, ease);
            acc += Time.fixedDeltaTime;
        }
    }

    protected void OnTriggerEnter2D(Collider2D other)
    {
        if (isPooled)
        {
            return;
        }

        if (other.tag.Equals("bottom"))
        {
            // Under magnetism, bottom contacts are ignored so nothing interrupts the gravity-free
            // movement toward the shooter.
            if (InGameManager.Instance.IsMagnetic)
            {
                return;
            }

            // Each of the first two contacts flips and halves the y velocity, so -10 becomes 5;
            // the third contact stops the coin on the floor.
            if (bottomBounceCount >= 2)
            {
                SetOnFloor();
            }
            else
            {
                rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, -rigidbody2d.velocity.y / 2);
                bottomBounceCount++;
            }
        }

        if (other.tag.Equals("wall"))
        {
            rigidbody2d.velocity = new Vector2(-rigidbody2d.velocity.x, rigidbody2d.velocity.y);
        }

        if (other.tag.Equals("cannon"))
        {
            // The amount is computed from data before the coin goes back to the pool, and the same
            // amount feeds both AcquireCoin and the floating text.
            var addCoin = InGameManager.Instance.GetInGameCoinUp(data);

            ObjectPool.EasyObjectPool.instance.ReturnObjectToPool(gameObject);
            SoundManager.Instance.PlaySFX(SoundFX.get_coin);
            InGameManager.Instance.AcquireCoin(addCoin);
            ObjectPool.EasyObjectPool.instance.GetObjectFromPool(PoolFXObjectType.coin_001, transform.position, Quaternion.Euler(Vector3.zero));
            ObjectPool.EasyObjectPool.instance.GetObjectFromPool(PoolObjectType.coin_text, transform.position, Quaternion.Euler(Vector3.zero))
                      .GetComponent<CoinText>()
                      .SetData(addCoin);
        }
    }

    /// <summary>
    ///     코인이 지면에 도달했을 때 호출
    /// </summary>
    private void SetOnFloor()
    {
        rigidbody2d.gravityScale = 0f;
        rigidbody2d.velocity = Vector3.zero;
        onFloor = true;
    }
}
