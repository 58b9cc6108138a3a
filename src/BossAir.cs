/*
 * Makes the boss bounce harder as its hp falls. Whenever its height drops to an hp-based floor,
 * FixedUpdate sets an upward speed of 10. Gravity is 0.55 at 60% hp or more and 0.85 below that.
 */
using UnityEngine;

public class BossAir : Boss
{
    public override void Hit(float power)
    {
        base.Hit(power);
    }
    
    protected void FixedUpdate()
    {
        if (!bounceStarted)
        {
            return;
        }
        
        // Floors: 0.5 at 60% hp or more, -1.8 at 30% or more, otherwise the theme's minPosY.
        if (rigidbody2d.transform.position.y <= GetYLimitByHp())
        {
            rigidbody2d.velocity = new Vector3(rigidbody2d.velocity.x, 10f);
        }

        // curHp is a float, so this is a fraction; 50 of 100 gives 0.5, which means gravity 0.85
        // and floor -1.8.
        var distValue = data.curHp / data.maxHp;

        if (distValue >= 0.6f)
        {
            rigidbody2d.gravityScale = 0.55f; 
        }
        else
        {
            rigidbody2d.gravityScale = 0.85f;
        }
    }

    protected override void OnTriggerEnter2D(Collider2D other)
    {
        base.OnTriggerEnter2D(other);
    }
    
    protected override void Move()
    {
        rigidbody2d.velocity = new Vector2(UnityEngine.Random.Range(-5f, 5f), 3);
        rigidbody2d.gravityScale = 0.55f;
        bounceStarted = true;
    }
    
    private float GetYLimitByHp()
    {
        var distValue = data.curHp / data.maxHp;

        if (distValue >= 0.6)
        {
            return 0.5f;
        }
        else if (distValue >= 0.3)
        {
            return -1.8f;
        }

        return ThemeManager.Instance.minPosY;
    }
}
