// Stand-in for Unity's rendering, UI, camera and audio components as plain data holders: Renderer,
// SpriteRenderer, Sprite, ParticleSystem, Camera, CanvasGroup, Canvas, AudioSource, AudioClip;
// UnityEngine.EventSystems (EventSystem), UnityEngine.UI (Graphic, Text, Image, InputField, ScrollRect)
// and TextMesh Pro (TMPro).
using System;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip()
        {
        }

        public float length { get { return 0f; } }
    }

    public class Renderer : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public sealed class ParticleSystem : Component
    {
        private bool playing;

        public bool isPlaying { get { return playing; } }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    /// <summary>
    /// Screen and world coordinates are the same here: the host gives touches in world units.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// The first active, enabled Camera of the scene.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.sceneObjects)
                {
                    if (go.destroyed || !go.activeInHierarchy)
                    {
                        continue;
                    }
                    var camera = go.GetComponent<Camera>();
                    if (Object.Alive(camera) && camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [field: SerializeField] public float alpha { get; set; } = 1f;
        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
        [field: SerializeField] public bool interactable { get; set; } = true;
    }

    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }

    /// <summary>
    /// Playing logs "[music] clip" for a looping clip and "[sound] clip" for a one-shot or non-looping
    /// play. A source on an inactive object or disabled plays nothing.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public bool loop { get; set; }

        private bool playing;
        private float startedAt;

        public bool isPlaying
        {
            get { return playing && Object.Alive(clip) && (loop || Time.time < startedAt + clip.length); }
        }

        public void Play()
        {
            if (!isActiveAndEnabled || !Object.Alive(clip))
            {
                return;
            }
            playing = true;
            startedAt = Time.time;
            Console.Out.WriteLine((loop ? "[music] " : "[sound] ") + clip.name);
        }

        public void Stop()
        {
            playing = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (!isActiveAndEnabled || !Object.Alive(clip))
            {
                return;
            }
            Console.Out.WriteLine("[sound] " + clip.name);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            PlayOneShot(clip);
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Tells whether a touch lands on the UI. There is no layout here: every popup is a full-screen
    /// CanvasGroup, so a touch is over the UI while an active one blocks raycasts and shows.
    /// </summary>
    public sealed class EventSystem : Behaviour
    {
        /// <summary>
        /// The first active, enabled EventSystem of the loaded scenes.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                foreach (EventSystem system in Object.FindObjectsOfType(typeof(EventSystem)))
                {
                    if (system.enabled)
                    {
                        return system;
                    }
                }
                return null;
            }
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            foreach (CanvasGroup group in Object.FindObjectsOfType(typeof(CanvasGroup)))
            {
                if (group.enabled && group.blocksRaycasts && group.alpha > 0f)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        [field: SerializeField] public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public float fillAmount { get; set; } = 1f;

        public void SetNativeSize()
        {
        }
    }

    public class InputField : MonoBehaviour
    {
        [field: SerializeField] public string text { get; set; } = "";
    }

    public class ScrollRect : MonoBehaviour
    {
        [field: SerializeField] public RectTransform content { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : MonoBehaviour
    {
        [field: SerializeField] public string text { get; set; } = "";
        [field: SerializeField] public Color color { get; set; } = Color.white;

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }
    }

    public class TextMeshPro : TMP_Text
    {
        [field: SerializeField] public int sortingOrder { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
