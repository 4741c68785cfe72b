/*
 * Fades a sprite overlay in or out on real time, so it still animates when time is paused.
 * SetActive picks the direction and restarts the fade; Update then steps alpha until it reaches 1
 * or 0, hiding the renderer after fading out. Start must run before SetActive, since it caches the
 * renderer.
 */
using UnityEngine;

public class VignettingScript : MonoBehaviour
{
    bool _direction;
    SpriteRenderer _myRenderer;

    readonly float STANDART_W = 1920;
    readonly float STANDART_H = 1080;
    bool _stopAnimation;
    // Use this for initialization
    void Start()
    {
        var currentH = Screen.height / STANDART_H;
        var currentW = Screen.width / STANDART_W;
        // Stretches width by the screen's aspect relative to 1920x1080; at 2560x1080, x becomes
        // 1.333.
        gameObject.GetComponent<Transform>().localScale =new Vector3(currentW / currentH,1,1);

        _myRenderer = gameObject.GetComponent<SpriteRenderer>();
    }

   public void SetActive(bool state)
   {
      
       _direction = state;
       _myRenderer.enabled = true;
       _stopAnimation = false;
       if (_myRenderer.color.a < 0)
       {
           _myRenderer.color =  new Color(1,1,1,0);
       }
   }
    // Update is called once per frame
    public void Update()
    {
        if (_stopAnimation) return;

        if (_direction)
        {
            // Alpha changes by one per real second, so a full fade takes about one second.
            _myRenderer.color += new Color(0, 0, 0, Time.unscaledDeltaTime);
            if (_myRenderer.color.a >=1)
            {
                _stopAnimation = true;
            }
        }
        else
        {
            _myRenderer.color -= new Color(0, 0, 0,  Time.unscaledDeltaTime);
            if (_myRenderer.color.a <= 0)
            {
                _myRenderer.enabled = false;
                _stopAnimation = true;
            }
        }
        
        
    }
}
