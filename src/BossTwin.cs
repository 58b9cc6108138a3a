/*
 * A bouncing boss that, once per Move, splits off a second copy of itself when its health ratio
 * drops below 0.3. Move arms the split and resets Index to 0. Hit then spawns the twin through
 * SetData with the next Index and adds it to InGameManager's Bosses list. Trigger contacts end the
 * game on the cannon, give a high bounce with shake, ground FX, vibration and sound on the bottom,
 * and reflect horizontally on walls. Finish removes every boss sharing this Index and clears the
 * stage once the list is empty.
 */
using UnityEngine;

public class BossTwin : Boss
{
    /// <summary>
    /// Move sets this true and the first split clears it, so each Move allows at most one twin.
    /// </summary>
    private bool canSpawnTwin;

    /// <summary>
    ///     Boss 객체 초기화
    /// </summary>
    public void SetData(BossData data, StageMeta stageData)
    {
        this.data = data;
        this.stageData = stageData;

        fx.enabled = false;
        finished = false;
        rigidbody2d.velocity = new Vector3(2, 2, 0);
        // Random.Range with ints excludes the upper bound, so the argument is 1 to 4 and gravity
        // is one of 1, 0.85, 0.7 or 0.55.
        rigidbody2d.gravityScale = GetGravityScale(Random.Range(1, 5));

        StartCoroutine(StartPattern());
        bounceStarted = true;
    }

    public override void Hit(float power)
    {
        base.Hit(power);

        if (canSpawnTwin && CurHp / MaxHp < 0.3f)
        {
            var twinBossObj = Instantiate(ThemeManager.Instance.bossPrefab);
            var twinBossComponent = twinBossObj.GetComponent<BossTwin>();
            twinBossComponent.SetData(data, stageData);
            twinBossComponent.Index = Index + 1;

            InGameManager.Instance.Bosses.Add(twinBossComponent);

            // The twin starts at (2, 2), so flipping this boss to (-2, 2) sends the pair off in
            // opposite horizontal directions.
            rigidbody2d.velocity = new Vector3(-2, 2, 0);
            canSpawnTwin = false;
        }
    }

    protected override void Move()
    {
        rigidbody2d.velocity = new Vector2(Random.Range(-5f, 5f), 3f);
        rigidbody2d.gravityScale = GetGravityScale(Random.Range(1, 5));

        bounceStarted = true;
        canSpawnTwin = true;

        // 보스 레이어 초기화
        Index = 0;
    }

    protected override void OnTriggerEnter2D(Collider2D other)
    {
        if (isPooled)
        {
            return;
        }

        if (!bounceStarted)
        {
            return;
        }

        if (finished)
        {
            return;
        }

        if (other.tag.Equals("cannon"))
        {
            if (InGameManager.Instance.CurShooter.IsInvincible)
            {
                return;
            }

            InGameManager.Instance.GameOver();
        }

        if (other.tag.Equals("bottom"))
        {
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, 12);
            rigidbody2d.gravityScale = GetGravityScale(Random.Range(1, 5));

            InGameCamera.Instance.Shake(InGameCamera.ShakePower.HARD);
            ObjectPool.EasyObjectPool.instance.GetObjectFromPool(
                                                                 ThemeManager.Instance.groundFxInfo.poolType,
                                                                 new Vector2(transform.position.x, other.bounds.max.y),
                                                                 Quaternion.Euler(Vector3.zero)
                                                                );

            Vibrator.Vibrate(50);
            SoundManager.Instance.PlaySFX(SoundFX.impact_bottom);
        }

        if (other.tag.Equals("wall"))
        {
            rigidbody2d.velocity = new Vector2(-rigidbody2d.velocity.x, rigidbody2d.velocity.y);
        }
    }

    protected override void Finish()
    {
        finished = true;
        // Bosses are matched by Index, not by reference, so this boss and any others with the same
        // Index leave the list together.
        InGameManager.Instance.Bosses.RemoveAll(boss => boss.Index == Index);

        if (InGameManager.Instance.Bosses.Count == 0)
        {
            InGameManager.Instance.StageClear();
        }

        Destroy(gameObject);
    }

    private float GetGravityScale(int i)
    {
        switch (i)
        {
            case 1:
                return 1f;
            case 2:
                return 0.85f;
            case 3:
                return 0.7f;
            case 4:
                return 0.55f;
            default:
                return 1f;
        }
    }
}
