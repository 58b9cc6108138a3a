/*
 * Controls one cannon. The main cannon follows horizontal touch drags and starts the game on its
 * first touch. A sub cannon, set up by SetSubData, trails the main one at a side offset and copies
 * its shooting switch. Fire rate and bullets per volley both come from the item's in-game DPS,
 * capped by ConfigData.max_shoot_per_sec: shootDelay spaces the volleys, shootCount sets the base
 * spread, and shootExtraCount adds one bullet per volley until the DPS remainder is spent. SetData
 * registers the bullet, hit-effect and cartridge pools and SetSubData does not; Update also counts
 * down invincibility and shows the shield.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Shooter : MonoBehaviour {
    [SerializeField] private ObjectPool.PoolInfo bulletPoolInfo;
    [SerializeField] private ObjectPool.FXPoolInfo hitFxPoolInfo;
    [SerializeField] private ObjectPool.FXPoolInfo cartridgePoolInfo;
    [SerializeField] private ShooterBody shooterBody;
    [SerializeField] private GameObject shieldObj;
    [SerializeField] private GameObject dieFx;
    [SerializeField] private Vector3 shootPos;
    [SerializeField] private Vector3 cartridgePos;

    private ItemData data;
    private bool isSub = false;

    public bool IsSub => isSub;

    private float shootAcc = 0f;
    private float shootDelay = 0f;
    private float lastTouchPosX = 0f;
    private bool isDie = false;

    /// <summary>
    /// shootCount is the base bullets per volley, shootExtraCount is how many upcoming volleys get
    /// one extra bullet, and shootCountAcc counts volleys in the current cycle.
    /// </summary>
    private int shootCount = 1;
    private int shootExtraCount = 0;
    private int shootCountAcc = 0;

    private bool isShootActivated = true;

    private Direction direction;

    /// <summary>
    /// The SmoothDamp velocity state; its size also decides flipping and which shoot animation
    /// plays.
    /// </summary>
    private float moveXVelocity;

    /// <summary>
    /// Seconds of invincibility left; SetInvincible adds to it, so overlapping grants stack.
    /// </summary>
    private float invincibleTime = 0f;

    public ItemData Data => data;
    public bool IsInvincible {
        get {
            return invincibleTime > 0f;
        }
    }

    public bool IsShootActivated {
        get {
            return isShootActivated;
        }
    }

    #region Public Functions

    public void SetData(ItemData data, bool isSub = false) {
        this.data = data;
        this.UpdateShootDelay();

        direction = Direction.NONE;
        int dps = InGameManager.Instance.GetInGameDPS(this.data);
        // With max_shoot_per_sec 10 and DPS 25, the floor of 25/10 gives 2 bullets and 25 % 10
        // gives 5 extra. With DPS 7 the floor is 0, which Max lifts to 1.
        shootCount = Mathf.Max(
            1,
            Mathf.FloorToInt(
                dps / DataManager.Instance.ConfigData.max_shoot_per_sec
            )
        );

        //추가 발사.. 
        if (dps > DataManager.Instance.ConfigData.max_shoot_per_sec) {
            shootExtraCount = dps % DataManager.Instance.ConfigData.max_shoot_per_sec;
        }

        ObjectPool.EasyObjectPool.instance.AddCustomPool(bulletPoolInfo);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(hitFxPoolInfo);
        ObjectPool.EasyObjectPool.instance.AddCustomPool(cartridgePoolInfo);
    }

    public void SetSubData(ItemData subData) {
        this.data = new ItemData(subData);
        // SetSub is applied before UpdateShootDelay and the DPS read, so both use the sub version
        // of the data.
        this.data.SetSub();
        this.UpdateShootDelay();

        isSub = true;
        transform.localScale = Vector3.one * 0.7f;

        direction = Direction.NONE;
        int dps = InGameManager.Instance.GetInGameDPS(data);
        shootCount = Mathf.Max(
            1,
            Mathf.FloorToInt(
                dps / DataManager.Instance.ConfigData.max_shoot_per_sec
            )
        );

        //추가 발사.. 
        if (dps > DataManager.Instance.ConfigData.max_shoot_per_sec) {
            shootExtraCount = dps % DataManager.Instance.ConfigData.max_shoot_per_sec;
        }

        // Needs InGameManager.CurShooter already set. Places the sub 2 units to one side and 0.3
        // below the main cannon.
        transform.position = InGameManager.Instance.CurShooter.transform.position + new Vector3(this.GetSubOffsetX(), -0.3f, 0f);
    }

    public void Die() {
        shooterBody.gameObject.SetActive(false);
        dieFx.SetActive(true);
        isDie = true;
    }

    public void Show() {
        shooterBody.gameObject.SetActive(true);
        isDie = false;
    }

    public void SetInvincible(float t) {
        invincibleTime += t;
    }
    #endregion //Public Functions

    #region Unity Functions

    private IEnumerator Start() {
        yield return new WaitUntil(() => TouchEventManager.Instance != null);
        TouchEventManager.Instance.AddOnTouch(OnTouch);
    }

    protected void Update() {
        if (data == null) return;
        if (InGameManager.Instance.IsGameOver) return;
        if (!InGameManager.Instance.IsPlaying) return;

        if (isSub) {
            // The sub copies the main cannon's shooting switch each frame instead of keeping its
            // own.
            this.isShootActivated = InGameManager.Instance.CurShooter.IsShootActivated;

            Vector3 p = this.transform.position;
            float targetX = InGameManager.Instance.CurShooter.transform.position.x + this.GetSubOffsetX();
            // A 0.5 second smoothing time, against the main cannon's 0.1, makes the sub visibly
            // lag behind.
            p.x = Mathf.SmoothDamp(p.x, targetX, ref moveXVelocity, .5f);
            p.x = Mathf.Clamp(p.x, ThemeManager.Instance.minPosX, ThemeManager.Instance.maxPosX);
            transform.position = p;

            // Turns around only when moving faster than the threshold against the current facing.
            // A flipped body (negative ScaleX) flips back when moving right.
            if (shooterBody.IsFlipX && moveXVelocity > DataManager.Instance.ConfigData.shooter_flip_threshold) {
                shooterBody.Flip();
            }
            else if (!shooterBody.IsFlipX && moveXVelocity < -DataManager.Instance.ConfigData.shooter_flip_threshold) {
                shooterBody.Flip();
            }
        }

        // Time keeps building while firing is blocked, so the first allowed frame fires at once if
        // the delay has passed.
        shootAcc += Time.smoothDeltaTime;

        if (!isDie && InGameManager.Instance.CanShoot && this.isShootActivated && shootAcc >= shootDelay) {
            // ShooterBody ignores the animation request while a shot is still playing, but the
            // bullets below are fired anyway.
            StartCoroutine((Mathf.Abs(moveXVelocity) > DataManager.Instance.ConfigData.shooter_flip_threshold) ? shooterBody.MovingShoot() : shooterBody.Shoot());
            Shoot();
            // Reset to zero rather than reduced by shootDelay, so overshoot within a frame is
            // dropped.
            shootAcc = 0f;
        }

        //invincible 처리
        if (invincibleTime > 0) {
            if (!shieldObj.activeSelf) {
                shieldObj.SetActive(true);
            }

            // Invincibility counts down in deltaTime, while firing uses smoothDeltaTime. When it
            // expires, the body is re-shown and the shield hidden.
            invincibleTime -= Time.deltaTime;
            if (invincibleTime <= 0f) {
                shooterBody.gameObject.SetActive(true);
                shieldObj.SetActive(false);
            }
        }
    }
    protected void UpdateShootDelay() {
        // With max_shoot_per_sec 10 and DPS 25 the delay is 1/10 = 0.1 s; with DPS 4 it is 0.25 s.
        shootDelay = 1f / Mathf.Min(
            DataManager.Instance.ConfigData.max_shoot_per_sec,       // 초당 최대 발사 수
            InGameManager.Instance.GetInGameDPS(data)           // 아이템 dps
        );
    }

    protected void Shoot() {
        // This local shadows the field and adds one bullet while extra volleys remain.
        int shootCount = this.shootCount + ((shootExtraCount > 0) ? 1 : 0);

        // Bullet targets spread 0.25 apart around the centre. With 3 bullets startX is -0.25,
        // giving offsets -0.25, 0 and 0.25. All bullets spawn at the same point and differ only in
        // target.
        float startX = -((shootCount - 1) * .25f) / 2f;

        for (int i = 0; i < shootCount; i++) {
            Vector3 pos = transform.position + shootPos;
            Vector3 targetPos = pos;
            targetPos.x += startX + (i * .25f);
            GameObject bullet = ObjectPool.EasyObjectPool.instance.GetObjectFromPool(bulletPoolInfo.poolType, pos, transform.rotation);
            bullet.GetComponent<Bullet>().Init(InGameManager.Instance.GetInGamePower(data), targetPos, hitFxPoolInfo.poolType);
        }

        GameObject cartridge = ObjectPool.EasyObjectPool.instance.GetObjectFromPool(
            cartridgePoolInfo.poolType,
            GetCartridgePos(),
            transform.rotation
        );
        cartridge.transform.localScale = (shooterBody.IsFlipX) ? new Vector3(-1, 1, 1) : Vector3.one;
        SoundManager.Instance.PlaySFX(SoundFX.cannon_shoot);


        if (shootExtraCount > 0) shootExtraCount--;

        int dps = InGameManager.Instance.GetInGameDPS(data);
        shootCountAcc++;

        // The cycle lasts min(max, DPS) volleys. With DPS 25 and max 10, the first 5 of 10 volleys
        // carry 3 bullets and the next 5 carry 2. That makes 25 bullets per cycle, and at 0.1 s
        // spacing 25 per second.
        if (shootCountAcc >= Mathf.Min(DataManager.Instance.ConfigData.max_shoot_per_sec, dps)) {
            shootCountAcc = 0;

            if (dps > DataManager.Instance.ConfigData.max_shoot_per_sec) {
                shootExtraCount = dps % DataManager.Instance.ConfigData.max_shoot_per_sec;
            }
        }
    }

    protected void OnDestroy() {
        // Unsubscribes only while the touch manager still exists.
        if (TouchEventManager.Instance != null) {
            TouchEventManager.Instance.RemoveOnTouch(OnTouch);
        }
    }

    #endregion // Unity Functions

    #region Methods

    private void OnTouch(Vector3 touchPosition, TouchPhase touchPhase, bool isPointerOverUI) {
        // Touches over UI, touches after game over and all touches for a sub cannon are ignored.
        if (isPointerOverUI) return;
        if (InGameManager.Instance.IsGameOver) return;

        if (isSub) return;

        // 드래그 / 클릭만 일단 허용한다
        if (InGameManager.Instance.GameMode == GameMode.Normal) {
            switch (touchPhase) {
                case TouchPhase.Canceled:
                case TouchPhase.Ended: {
                        shooterBody.Idle();
                        break;
                    }
                case TouchPhase.Began: {
                        // The first touch to begin starts the game.
                        if (!InGameManager.Instance.IsPlaying) {
                            InGameManager.Instance.GameStart();
                        }

                        lastTouchPosX = touchPosition.x;

                        break;
                    }
                case TouchPhase.Moved: {
                        Vector3 p = transform.position;

                        // Smooths toward the finger's x once per Moved event, so the follow speed
                        // depends on how often touch events arrive.
                        p.x = Mathf.SmoothDamp(p.x, touchPosition.x, ref moveXVelocity, .1f);

                        p.x = Mathf.Clamp(p.x, ThemeManager.Instance.minPosX, ThemeManager.Instance.maxPosX);
                        this.transform.position = p;

                        // ShooterBody ignores Move while a shot animation runs.
                        if (!shooterBody.IsMoving) shooterBody.Move();

                        if (shooterBody.IsFlipX && moveXVelocity > DataManager.Instance.ConfigData.shooter_flip_threshold) {
                            shooterBody.Flip();
                        }
                        else if (!shooterBody.IsFlipX && moveXVelocity < -DataManager.Instance.ConfigData.shooter_flip_threshold) {
                            shooterBody.Flip();
                        }

                        lastTouchPosX = touchPosition.x;
                        break;
                    }
            }
        }
    }

    private Vector3 GetCartridgePos() {
        if (shooterBody.IsFlipX) {
            // Mirrors the cartridge offset's x when the body faces the other way.
            return transform.position + new Vector3(-cartridgePos.x, cartridgePos.y, cartridgePos.z);
        }

        return transform.position + cartridgePos;
    }

    private float GetSubOffsetX() {
        // The sub sits 2 units left of the main cannon when the main is flipped, and 2 units right
        // otherwise.
        return InGameManager.Instance.CurShooter.shooterBody.IsFlipX ? -2f : 2f;
    }

    #endregion // Methods
}
