// Stand-in for the Unity engine: camera, renderers, animation and audio, written from the game's
// calls. Nothing is drawn or heard: renderers keep their state, the animator records what is
// played (a state's normalizedTime runs from 0 to 1 over one second of game time), and audio
// sources keep their clip and play position.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>An orthographic camera; screen points map to the world around its position.</summary>
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        /// <summary>The enabled camera on the active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                return PlayerLoop.SceneObjects(false).Where(go => go.tag == "MainCamera")
                    .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        private float unitsPerPixel
        {
            get { return 2f * orthographicSize / Screen.height; }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3(p.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                p.y + (position.y - Screen.height / 2f) * unitsPerPixel, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3((position.x - p.x) / unitsPerPixel + Screen.width / 2f,
                (position.y - p.y) / unitsPerPixel + Screen.height / 2f, position.z - p.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0)), Vector3.forward);
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class TrailRenderer : Renderer
    {
        public void Clear()
        {
        }
    }

    public sealed class ParticleSystem : Component
    {
        public void Stop()
        {
        }
    }

    public class RenderTexture : Texture
    {
    }

    public static class Graphics
    {
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat)
        {
        }
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        public float normalizedTime { get; internal set; }

        public bool IsName(string stateName)
        {
            return name == stateName;
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private string _state;
        private float _stateStart;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>Without a time, a state that is already playing goes on.</summary>
        public void Play(string stateName)
        {
            if (_state != stateName)
            {
                Play(stateName, -1, 0f);
            }
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            _state = stateName;
            _stateStart = Time.time - normalizedTime;
        }

        public void SetTrigger(string name)
        {
            _parameters[name] = true;
        }

        public void SetInteger(string name, int value)
        {
            _parameters[name] = value;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { name = _state, normalizedTime = (Time.time - _stateStart) * speed };
        }
    }

    /// <summary>Plays on the unscaled clock; a clip that does not loop stops at its length.</summary>
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _startedAt;
        private float _offset;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public float time
        {
            get { return _offset + (_playing ? Time.unscaledTime - _startedAt : 0f); }
            set
            {
                _offset = value;
                _startedAt = Time.unscaledTime;
            }
        }

        public bool isPlaying
        {
            get { return _playing && clip != null && (loop || time < clip.length); }
        }

        public void Play()
        {
            _playing = true;
            _startedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            _playing = false;
            _offset = 0f;
        }
    }
}
