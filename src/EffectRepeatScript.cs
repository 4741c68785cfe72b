/*
 * Loops a sprite animation at 12 frames per second while fading the sprite in at the start and out
 * during its last second, then returns the object to its pool or destroys it when the duration
 * runs out. Init must be called first, because it sets the renderer, the frame time and the
 * fade-in. Hide, HideAndDestroy and UpdateEffect later change the fade state or the remaining
 * duration.
 */
using UnityEngine;
using Assets.Scripts.Factories;

public class EffectRepeatScript : MonoBehaviour
{
    public EffectRepeatScript.EOpacityState _currentState;

    public Sprite[] Sprites;

    private SpriteRenderer _myRenderer;

    private float _duration;

    private float _currentTimer;

    private float _frameTime;
    
    private readonly float FPS = 12;

    private bool _dontDestroy;

    private int _currentIndex;

    public void Init(float duration)
    {
        _duration = duration;
        _myRenderer = GetComponent<SpriteRenderer>();
        // Each frame lasts 1/12 of a second, about 0.083 seconds.
        _frameTime = 1f / FPS;
        _currentState = EffectRepeatScript.EOpacityState.Show;
    }

    public void Update()
    {
        var deltaTime = Time.deltaTime;
        _duration -= deltaTime;
        _currentTimer += deltaTime;
        if (_currentTimer >= _frameTime)
        {
            // The index is advanced before drawing, so after Init the first sprite drawn is index
            // 1, then the animation wraps to 0.
            _currentIndex++;
            if (_currentIndex == Sprites.Length)
            {
                _currentIndex = 0;
            }
            _myRenderer.sprite = Sprites[_currentIndex];
            _currentTimer = 0f;
        }
        if (_currentState == EffectRepeatScript.EOpacityState.Show)
        {
            // Alpha changes by deltaTime each frame, so a full fade in or out takes about one
            // second.
            _myRenderer.color += new Color(0f, 0f, 0f, deltaTime);
            if (_myRenderer.color.a >= 1f)
            {
                _currentState = EffectRepeatScript.EOpacityState.None;
            }
        }
        else if (_currentState == EffectRepeatScript.EOpacityState.Hide)
        {
            _myRenderer.color -= new Color(0f, 0f, 0f, deltaTime);
            if (_myRenderer.color.a <= 0f)
            {
                _currentState = EffectRepeatScript.EOpacityState.None;
            }
        }
        // Fade-out starts when one second is left, which matches the one-second fade. For example,
        // a duration of 5 fades in during the first second and fades out from 4 to 5. The state
        // check keeps the fade from restarting every frame, and the alpha check stops it once
        // alpha has reached zero.
        if (_duration <= 1f)
        {
            if (_myRenderer.color.a > 0f && _currentState != EffectRepeatScript.EOpacityState.Hide)
            {
                _currentState = EffectRepeatScript.EOpacityState.Hide;
            }
        }
        if (_duration <= 0f && !this._dontDestroy)
        {
            var poolObject = gameObject.GetComponent<PoolObject>();
            if (poolObject != null)
            {
                poolObject.Hide();
            }
            else
            {
                Destroy(gameObject);  
            }
        }
    }

    /// <summary>
    /// Starts the fade-out without changing the remaining duration, and clears the flag that blocks
    /// removal.
    /// </summary>
    public void Hide()
    {
        _currentState = EffectRepeatScript.EOpacityState.Hide;
        _dontDestroy = false;
    }

    /// <summary>
    /// Fades out and, with the duration set to one second, removes the object about one second
    /// later.
    /// </summary>
    public void HideAndDestroy()
    {
        _currentState = EffectRepeatScript.EOpacityState.Hide;
        _duration = 1f;
    }

    /// <summary>
    /// Replaces the remaining duration and fades the sprite back in.
    /// </summary>
    public void UpdateEffect(float duration)
    {
        _duration = duration;
        _currentState = EffectRepeatScript.EOpacityState.Show;
    }

    public enum EOpacityState
    {
        None,
        Show,
        Hide
    }
}
