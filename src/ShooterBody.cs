/*
 * Wraps a Spine SkeletonAnimation on the same object to play named idle, move, shoot, moving-shoot
 * and die clips. It also reads and sets horizontal facing through the sign of the skeleton's
 * ScaleX. isShooting serializes the two shoot coroutines: while one runs, further shoot requests
 * end at once and Move is ignored, so a shot finishes before the movement clip resumes. Awake
 * caches the component and the skeleton's animation list, which PlayAnim and ProcessPlayAnim
 * search by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;
using Animation = Spine.Animation;

public class ShooterBody : MonoBehaviour {
    [SpineAnimation]
    public string idle = "";

    [SpineAnimation]
    public string move = "";

    [SpineAnimation]
    public string movingShoot = "";

    [SpineAnimation]
    public string shoot = "";

    [SpineAnimation]
    public string die = "";

    private SkeletonAnimation skeletonAnimation;
    private ExposedList<Animation> animationList;

    private Renderer charRenderer;

    private bool isMoving = false;
    private bool isShooting = false;

    public bool IsMoving {
        get {
            return isMoving;
        }
    }

    /// <summary>
    /// Fetches the component itself if it is not cached yet, and reports false when there is none.
    /// </summary>
    public bool IsFlipX {
        get {
            if (skeletonAnimation == null) {
                skeletonAnimation = this.GetComponent<SkeletonAnimation>();
            }
            return ((skeletonAnimation != null) && (skeletonAnimation.skeleton.ScaleX < 0));
        }
    }

    public void Flip() {
        if (skeletonAnimation == null) return;
        // Negating ScaleX toggles facing, and IsFlipX reads its sign.
        skeletonAnimation.skeleton.ScaleX *= -1;
    }
    public void Flip(bool _isFlip) {
        if (skeletonAnimation == null) return;
        skeletonAnimation.skeleton.ScaleX = _isFlip ? -1 : 1;
    }

    #region Unity Functions
    protected void Awake() {
        Init();
    }
    #endregion // Unity Functions

    public void Idle() {
        PlayAnim(idle, true, false);
        isMoving = false;
    }

    public void Die() {
        PlayAnim(die, false, false);
        isMoving = false;
    }

    public void Move() {
        if (isShooting) {
            return;
        }

        PlayAnim(move, true, false);
        isMoving = true;
    }

    public IEnumerator Shoot() {
        if (isShooting) {
            yield break;
        }

        isShooting = true;
        // Waits out the clip's duration, then returns to a looping idle before clearing the flag.
        yield return StartCoroutine(ProcessPlayAnim(shoot, false, false));

        PlayAnim(idle, true, false);
        isShooting = false;
    }

    public IEnumerator MovingShoot() {
        if (isShooting) {
            yield break;
        }

        isShooting = true;
        // The moving shot plays looped, so after one duration it keeps looping until another clip
        // is set. The flag clears one frame later without returning to idle.
        yield return StartCoroutine(ProcessPlayAnim(movingShoot, true, false));

        yield return new WaitForEndOfFrame();
        isShooting = false;
    }

    public void SetSpeed(float speed) {
        skeletonAnimation.AnimationState.TimeScale = speed;
    }

    private void Init() {
        skeletonAnimation = this.GetComponent<SkeletonAnimation>();
        if (skeletonAnimation != null) {
            skeletonAnimation.AnimationState.Event += HandleSpineEvent;
            animationList = skeletonAnimation.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations;
        }
    }

    #region Animation
    private void PlayAnim(string animationName, bool _loop = false, bool isInit = false) {
        if (skeletonAnimation == null) return;

        Animation aniData = animationList.Find((Animation a) => a.Name.Equals(animationName));

        // For an unknown name, AnimationName is cleared and the loop flag is left as it was.
        if (aniData == null) {
            skeletonAnimation.AnimationName = "";
            return;
        }

        skeletonAnimation.loop = _loop;
        skeletonAnimation.AnimationName = aniData.Name;

        if (isInit) {
            skeletonAnimation.Initialize(true);
        }
    }

    private IEnumerator ProcessPlayAnim(string animationName, bool _loop = false, bool isInit = false) {
        Animation animation = animationList.Find((Animation a) => a.Name.Equals(animationName));

        skeletonAnimation.loop = _loop;
        skeletonAnimation.AnimationName = animation.Name;

        if (isInit) {
            skeletonAnimation.Initialize(true);
        }

        float checkTime = 0f;
        // Duration is in seconds and scaled by the component's timeScale, so a 0.5 s clip at
        // timeScale 2 ends after about 0.25 s of frames.
        while (checkTime < animation.Duration) {
            checkTime += Time.deltaTime * skeletonAnimation.timeScale;
            yield return new WaitForEndOfFrame();
        }
    }
    #endregion

    private void HandleSpineEvent(TrackEntry trackEntry, Spine.Event e) {
    }



}
