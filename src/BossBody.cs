/*
 * Plays the boss's Spine animations. Damaged and Spawn each play a clip to its end through
 * ProcessPlayAnim, then loop idle. Spawn stores a callback that HandleSpineEvent invokes when the
 * attack event fires; that also clears isSpawning, and damage animations are skipped while it is
 * set.
 */
using System;
using System.Collections;
using Spine;
using Spine.Unity;
using Event = Spine.Event;
using Animation = Spine.Animation;
using UnityEngine;
using UnityEngine.Events;

public class BossBody : MonoBehaviour
{
    private SkeletonAnimation skeletonAnimation;

    private ExposedList<Animation> animationList;
        
    private Renderer charRenderer;
    
    private bool isSpawning;
    
    private UnityAction onAttack;
    
    [SpineAnimation] public string idle = "";
    [SpineAnimation] public string damaged = "";
    [SpineAnimation] public string generate = "";

    [SpineEvent] public string attackEvent = "";

    public bool IsFlipX
    {
        get
        {
            if (skeletonAnimation == null)
                skeletonAnimation = GetComponent<SkeletonAnimation>();
            // A negative skeleton ScaleX means the skeleton is mirrored.
            return skeletonAnimation != null && skeletonAnimation.skeleton.ScaleX < 0;
        }
    }

    public void Flip()
    {
        if (skeletonAnimation == null)
            return;
        skeletonAnimation.skeleton.ScaleX *= -1;
    }

    public void Flip(bool _isFlip)
    {
        if (skeletonAnimation == null)
            return;
        skeletonAnimation.skeleton.ScaleX = _isFlip ? -1f : 1f;
    }

    public IEnumerator Damaged()
    {
        // Skipping the damage clip during a spawn keeps the generate clip, and with it the attack
        // event, from being replaced.
        if(!isSpawning)
        {
            yield return StartCoroutine(ProcessPlayAnim(damaged));
            PlayAnim(idle, true);
        }
    }

    public IEnumerator Spawn(UnityAction onAttack)
    {
        Debug.Log("Spawn");
        // The callback is stored, not run; HandleSpineEvent invokes it.
        this.onAttack = onAttack;
        
        isSpawning = true;
        yield return StartCoroutine(ProcessPlayAnim(generate));
        PlayAnim(idle, true);
    }
    
    public void SetSpeed(float speed)
    {
        skeletonAnimation.AnimationState.TimeScale = speed;
    }
    
    protected void Awake()
    {
        Init();
    }
    
    private void Init()
    {
        skeletonAnimation = GetComponent<SkeletonAnimation>();

        if (skeletonAnimation != null)
        {
            // Subscribing in Awake means every attack event from any clip reaches
            // HandleSpineEvent.
            skeletonAnimation.AnimationState.Event += HandleSpineEvent;
            animationList = skeletonAnimation.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations;
        }
    }

    private void PlayAnim(string animationName, bool _loop = false, bool isInit = false)
    {
        if (skeletonAnimation == null)
            return;
        
        // Lookup is by exact name; an unknown name clears the current animation and returns.
        Animation aniData = animationList.Find(a => a.Name.Equals(animationName));
        
        if(aniData == null)
        {
            skeletonAnimation.AnimationName = "";
            return;
        }

        skeletonAnimation.loop = _loop;
        skeletonAnimation.AnimationName = aniData.Name;

        if (isInit)
        {
            skeletonAnimation.Initialize(true);
        }
    }
    

    private IEnumerator ProcessPlayAnim(string animationName, bool _loop = false, bool isInit = false)
    {
        Animation animation = animationList.Find(a => a.Name.Equals(animationName));

        skeletonAnimation.loop = _loop;
        skeletonAnimation.AnimationName = animation.Name;
        
        if (isInit)
        {
            skeletonAnimation.Initialize(true);
        }
        
        float checkTime = 0;
        
        // Elapsed time is scaled by the component's timeScale, so a 1.5 s clip at timeScale 2 ends
        // after 0.75 s of real time.
        while (checkTime < animation.Duration)
        {
            checkTime += Time.deltaTime * skeletonAnimation.timeScale;
            yield return new WaitForEndOfFrame();
        }
    }
    
    // 이벤트에 따른 처리
    private void HandleSpineEvent(TrackEntry trackEntry, Event e)
    {
        if(e.Data.Name == attackEvent)
        {
            if (onAttack != null)
            {
                onAttack.Invoke();
            }
            // Damage animations are allowed again once the attack event has fired.
            isSpawning = false;
        }
    }
}
