/*
 * A boss that cycles through three moves tracked by direction: a horizontal glide without gravity
 * until it touches a wall, a drop to the bottom, and a rebound upward. Move starts the cycle in
 * NONE. OnTriggerEnter2D advances NONE to BOTTOM on a wall and BOTTOM to TOP on the bottom, and
 * FixedUpdate closes the loop from TOP back to NONE.
 */
using UnityEngine;

public class BossUpDown : Boss
{
    private Direction direction;

    protected void FixedUpdate()
    {
        // A falling y velocity while in TOP means the rebound has passed its apex, so the boss
        // dashes at speed 15 toward the centre; for example, from x = -3 it goes right.
        if (rigidbody2d.velocity.y < 0)
        {
            if (direction == Direction.TOP)
            {
                rigidbody2d.velocity = new Vector2(rigidbody2d.transform.position.x < 0 ? 15 : -15, 0f);
                rigidbody2d.gravityScale = 0f;
                direction = Direction.NONE;
            }
        }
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
            // The shake runs on every bottom contact, while the upward rebound happens only in the
            // BOTTOM state.
            InGameCamera.Instance.Shake(InGameCamera.ShakePower.HARD);
            if (direction == Direction.BOTTOM)
            {
                rigidbody2d.velocity = new Vector2(0, 15f);
                direction = Direction.TOP;
            }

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
            if (direction == Direction.NONE)
            {
                rigidbody2d.velocity = new Vector2(0, -15f);
                direction = Direction.BOTTOM;
                rigidbody2d.gravityScale = 1f;
            }
        }
    }

    protected override void Move()
    {
        rigidbody2d.velocity = new Vector2(Random.Range(-15f, 15f), 0);
        rigidbody2d.gravityScale = 0;

        direction = Direction.NONE;
        bounceStarted = true;
    }
}
