/*
 * Runs a pooled boss in four stages. ShowSpawn stores the boss and stage data, glides the boss
 * from spawnStartPos to spawnEndPos, then starts the enemy-spawning pattern and the gravity
 * bounce. Hit lowers data.curHp, flags the body to play its damage animation, and sets short shake
 * and flash timers that Update plays out each frame; at zero hp the stage is cleared and the
 * object destroyed. Trigger contacts end the game or kill sub shooters, bounce the boss off the
 * bottom and mirror it off walls. ShowSpawn must run first, because it assigns data and stageData
 * and leads to Move setting bounceStarted.
 */
using System;
using System.Collections;
using ObjectPool;
using UnityEngine;
using UnityEngine.Events;

public class Boss : PoolObject
{
    [SerializeField] protected BossBody body;
    [SerializeField] protected SpriteRenderer fx;

    [SerializeField] protected Vector3 spawnStartPos;
    [SerializeField] protected Vector3 spawnEndPos;

    [SerializeField] protected Vector3 enemySpawnPos;

    protected Rigidbody2D rigidbody2d;
    
    protected BossData data;
    
    protected StageMeta stageData;
    
    protected bool finished;
    
    protected bool bounceStarted;
    
    private PoolFXObjectType destroyFxType;
    
    private float shakeDuration;

    private float fxDuration;
    
    private Vector3 bossSpawnVelocity;

    public int Index { get; set; }

    public float CurHp => data.curHp;
    
    public int MaxHp => data.maxHp;
    
    protected virtual void Awake()
    {
        rigidbody2d = GetComponent<Rigidbody2D>();
        // With zero gravity the boss stays where ShowSpawn places it until Move turns gravity on.
        rigidbody2d.gravityScale = 0f;
    }

    public IEnumerator ShowSpawn(BossData data, StageMeta stageData)
    {
        this.data = data;
        this.stageData = stageData;
        
        fx.enabled = false;

        finished = false;
        
        transform.position = spawnStartPos;
        rigidbody2d.gravityScale = 0f;
        rigidbody2d.velocity = Vector2.zero;
        rigidbody2d.angularVelocity = 0f;
        
        InGameUI.Instance.ShowBossIntro();
        
        float acc = 0f;

        // The loop ends only once the boss has reached spawnEndPos, using Unity's approximate
        // Vector3 equality, and at least 2 seconds have passed, so the intro shows for 2 seconds
        // or more.
        while (transform.position != spawnEndPos || acc < 2f)
        {
            transform.position = Vector3.SmoothDamp(transform.position, spawnEndPos, ref bossSpawnVelocity, 0.1f);
            acc += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        InGameUI.Instance.HideBossIntro();
        InGameUI.Instance.UpdateProgress();
        // The pattern and the bounce start only after the intro, so bounceStarted stays false
        // during the slide-in and OnTriggerEnter2D ignores every contact.
        StartCoroutine(StartPattern());
        Move();
    }

    public virtual void Hit(float power)
    {
        // After Finish, further hits change nothing.
        if (finished) {
            return;
        }
        
        StartCoroutine(this.body.Damaged());

        data.curHp -= power;
        
        if (this.data.curHp <= 0)
        {
            // Clamping at 0 keeps the progress UI from showing negative hp.
            this.data.curHp = 0;
            Finish();
        }

        Shake();
        ShowFX();
        
        InGameUI.Instance.UpdateProgress();
    }

    protected void Update()
    {
        if (finished) {
            return;
        }

        if (shakeDuration > 0)
        {
            // While the timer runs, the body is offset each frame by a random point within radius
            // 0.02; with decreaseFactor 1, the 0.2 s set by Shake lasts 0.2 s.
            body.transform.localPosition = Vector3.zero + UnityEngine.Random.insideUnitSphere * GetShakeAmout();
            shakeDuration -= Time.deltaTime * decreaseFactor;
        }
        else
        {
            shakeDuration = 0f;
            body.transform.localPosition = Vector3.zero;
        }

        if (fxDuration > 0)
        {
            fxDuration -= Time.deltaTime;
            // Toggling each frame makes the fx sprite blink while fxDuration is positive; with
            // 0.01 that is usually a single frame.
            fx.enabled = !fx.enabled;
        }
        else
        {
            fx.enabled = false;
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (isPooled)
            return;

        if (!bounceStarted)
            return;

        if (finished) {
            return;
        }

        if (other.tag.Equals("cannon", StringComparison.Ordinal))
        {
            // A sub shooter is killed; the main shooter ends the game unless it is invincible.
            if (other.GetComponent<Shooter>().IsSub)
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
        
        if (other.tag.Equals("bottom", StringComparison.Ordinal))
        {
            // Only the vertical speed is replaced with 12 upward, so the horizontal drift carries
            // through each bounce.
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, 12f);
            InGameCamera.Instance.Shake(InGameCamera.ShakePower.HARD);
            
            EasyObjectPool.instance.GetObjectFromPool(ThemeManager.Instance.groundFxInfo.poolType, new Vector2(transform.position.x, other.bounds.max.y), Quaternion.Euler(Vector3.zero));
            
            Vibrator.Vibrate(40);
            
            SoundManager.Instance.PlaySFX(SoundFX.impact_bottom);
        }

        if (other.tag.Equals("wall", StringComparison.Ordinal))
        {
            rigidbody2d.velocity = new Vector2(-rigidbody2d.velocity.x, rigidbody2d.velocity.y);
        }
    }

    protected virtual void Move()
    {
        // A random horizontal speed in [-5, 5) plus an upward 3 starts the first arc under gravity
        // 0.5.
        rigidbody2d.velocity = new Vector2(UnityEngine.Random.Range(-5f, 5f), 3);
        rigidbody2d.gravityScale = 0.5f;
        bounceStarted = true;
    }
    
    protected virtual void Finish()
    {
        finished = true;
        InGameManager.Instance.StageClear();
        Destroy(gameObject);
    }

    protected void Shake()
    {
        shakeDuration = 0.2f;
    }

    protected void ShowFX()
    {
        // A flash already running is not restarted by further hits.
        if (fxDuration > 0)
        {
            return;
        }
        
        fxDuration = 0.01f;
    }
    
    protected IEnumerator StartPattern()
    {
        while (true)
        {
            // Waits a random time between spawn_time_min and spawn_time_max, then holds while the
            // game is not playing.
            yield return new WaitForSeconds(UnityEngine.Random.Range(this.stageData.spawn_time_min, this.stageData.spawn_time_max));
            yield return new WaitUntil(() => InGameManager.Instance.IsPlaying);
            
            // Spawning is skipped while the enemy count has reached ball_spawn_cnt; the loop
            // simply waits again.
            if (InGameManager.Instance.CurEnemyCount < data.Meta.ball_spawn_cnt)
            {
                // The callback runs when the body's attack event fires during the generate
                // animation, not when Spawn starts.
                StartCoroutine(body.Spawn(() =>
                {
                    // Integer division: reward 1000 and spawn_max 10 give 100, so maxBallHp is a
                    // truncated random value in [80, 120] and is never below ball_min.
                    int rewardPerBall = this.stageData.reward / this.stageData.spawn_max;
                    int maxLevel = this.stageData.ball_max_lv;
                    int maxBallHp = Mathf.Max(this.stageData.ball_min, (int)UnityEngine.Random.Range(rewardPerBall * 0.8f, rewardPerBall * 1.2f));
                    
                    EnemyData enemyData = new EnemyData();
                    // The int Range upper bound is exclusive. With ball_max_lv 5 and hp 100, the
                    // level is 1 to 5; with hp 3, it is 1 to 2.
                    enemyData.level = UnityEngine.Random.Range(1, maxBallHp >= maxLevel + 1 ? maxLevel + 1 : maxBallHp);
                    enemyData.maxHp = maxBallHp;
                    enemyData.curHp = maxBallHp;

                    // Balls appear at the boss position plus enemySpawnPos and head RIGHT when the
                    // boss is right of x = 0.
                    InGameManager.Instance.SpawnEnemy(enemyData, this.transform.position + enemySpawnPos, this.transform.position.x > 0 ? Direction.RIGHT : Direction.LEFT);
                }));
            }
        }
    }

    private float decreaseFactor = 1;

    private float GetShakeAmout()
    {
        return 0.02f;
    }
}
