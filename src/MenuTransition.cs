/*
 * Screen transition overlay, spawned from a prefab held in Constants by the static Start methods,
 * which place it and pick a mode. TransitionOut plays the out animation, then fires
 * OnTransitionOutComplete and the given callback, and leaves the object alive. TransitionIn first
 * shows the blackout with the in animation played and paused, then plays that animation and fires
 * OnTransitionInComplete and the callback, destroying itself if asked. SkipToBlackScreen alone
 * holds the black screen. Without a SpriteAnim, the coroutines end without calling any callback.
 */
using System;
using System.Collections;
using UnityEngine;
using PowerTools;

public class MenuTransition : MonoBehaviour
{
    [SerializeField]
    private AnimationClip m_animOut;
    [SerializeField]
    private AnimationClip m_animIn;
    [SerializeField]
    private GameObject m_spriteBlackout;

    public Action OnTransitionInComplete;
    public Action OnTransitionOutComplete;

    private SpriteAnim m_anim;

    public static MenuTransition StartTransitionOut(Action OnComplete = null, Vector2 pos = default(Vector2))
    {
        var transition = Spawn(pos);
        transition.TransitionOut(OnComplete);
        return transition;
    }

    public static MenuTransition StartMiddle(Vector2 pos = default(Vector2))
    {
        var transition = Spawn(pos);
        transition.SkipToBlackScreen();
        return transition;
    }

    public static MenuTransition StartTransitionIn(Action OnComplete = null, bool destroyOnComplete = true, Vector2 pos = default(Vector2))
    {
        var transition = Spawn(pos);
        transition.TransitionIn(OnComplete, destroyOnComplete);
        return transition;
    }

    private static MenuTransition Spawn(Vector2 pos)
    {
        var instance = Instantiate(Constants.Get.m_prefabMenuTransition, pos, Quaternion.identity);
        return instance.GetComponent<MenuTransition>();
    }

    public void TransitionOut(Action OnComplete = null)
    {
        SystemAudio.Play("AudioMenuTransitionOut");
        StartCoroutine(CoroutineTransitionOut(OnComplete));
    }

    public void SkipToBlackScreen()
    {
        if (!CheckComponents())
        {
            return;
        }
        m_spriteBlackout.SetActive(true);
        // Playing and then pausing at once leaves the in animation held, so the screen stays
        // black.
        m_anim.Play(m_animIn);
        m_anim.Pause();
    }

    public void TransitionIn(Action OnComplete = null, bool destroyOnComplete = true)
    {
        SkipToBlackScreen();
        SystemAudio.Play("AudioMenuTransitionIn");
        StartCoroutine(CoroutineTransitionIn(OnComplete, destroyOnComplete));
    }

    /// <summary>
    /// The SpriteAnim is looked up on first use and cached.
    /// </summary>
    private bool CheckComponents()
    {
        if (m_anim == null)
        {
            m_anim = GetComponent<SpriteAnim>();
        }
        return m_anim != null;
    }

    private IEnumerator CoroutineTransitionOut(Action OnComplete)
    {
        if (!CheckComponents())
        {
            yield break;
        }

        m_anim.Play(m_animOut);

        // Wait till anim stops
        yield return new WaitUntil(()=>{ return !m_anim.IsPlaying(m_animOut); });

        // The instance event fires before the callback passed to this call.
        if (OnTransitionOutComplete != null)
        {
            OnTransitionOutComplete();
        }
        if (OnComplete != null)
        {
            OnComplete();
        }
    }

    private IEnumerator CoroutineTransitionIn(Action OnComplete, bool destroyOnComplete)
    {
        if (!CheckComponents())
        {
            yield break;
        }

        m_anim.Play(m_animIn);

        // Wait till anim stops
        yield return new WaitUntil(() => { return !m_anim.IsPlaying(m_animIn); });

        if (OnTransitionInComplete != null)
        {
            OnTransitionInComplete();
        }
        if (OnComplete != null)
        {
            OnComplete();
        }
        // Only the in path can destroy the object; an out transition stays alive after it
        // finishes.
        if (destroyOnComplete)
        {
            Destroy(gameObject);
        }
    }
}
