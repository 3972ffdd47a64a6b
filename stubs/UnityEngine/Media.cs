// Stand-in for the Unity engine: cameras, renderers, sprites, lights, sound, particles and the
// Animator. Nothing is drawn or heard: sound and particles print a line each (`sound: `,
// `particles: `), and the Animator fires the animation events the scene gives it. Own code,
// written from the game's callers.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }

    /// <summary>An orthographic camera; the screen is Screen.width × Screen.height pixels.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;

        static bool Usable(Camera c) { return c.enabled && c.gameObject.activeInHierarchy; }

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.Live<Camera>()) if (Usable(c) && c.tag == "MainCamera") return c;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera c in Engine.Live<Camera>()) if (Usable(c)) list.Add(c);
                return list.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width * 2 - 1) * HalfWidth, c.y + (p.y / Screen.height * 2 - 1) * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(((p.x - c.x) / HalfWidth + 1) / 2 * Screen.width, ((p.y - c.y) / orthographicSize + 1) / 2 * Screen.height, p.z - c.z);
        }
    }

    public class Renderer : Component
    {
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>A named blank placeholder picture.</summary>
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    /// <summary>A sound with a name and a length in seconds; nothing is heard.</summary>
    public class AudioClip : Object
    {
        public readonly float length;
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    /// <summary>Prints `sound: ` with the source, what it does, the clip, loop and volume.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        float volumeValue = 1;
        [NonSerialized] bool playing;
        [NonSerialized] float played;
        [NonSerialized] float startedAt;

        public float volume
        {
            get { return volumeValue; }
            set
            {
                if (value == volumeValue) return;
                volumeValue = value;
                if (isPlaying) Engine.Log("sound: " + name + " volume " + Number(value));
            }
        }

        internal static string Number(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
        internal static string Describe(AudioClip clip, bool loop, float volume)
        {
            return (clip ? clip.name : "nothing") + " (loop " + loop + ", volume " + Number(volume) + ")";
        }

        float Elapsed { get { return played + (playing ? Time.unscaledTime - startedAt : 0); } }

        /// <summary>Until a non-looping clip's length has played.</summary>
        public bool isPlaying { get { return playing && clip && (loop || Elapsed < clip.length); } }

        public void Play()
        {
            playing = true;
            played = 0;
            startedAt = Time.unscaledTime;
            Engine.Log("sound: " + name + " plays " + Describe(clip, loop, volume));
        }

        public void Pause()
        {
            if (!isPlaying) return;
            played = Elapsed;
            playing = false;
            Engine.Log("sound: " + name + " pauses " + Describe(clip, loop, volume));
        }

        public void Stop()
        {
            if (playing) Engine.Log("sound: " + name + " stops " + Describe(clip, loop, volume));
            playing = false;
            played = 0;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
        {
            Engine.Log("sound: one-shot plays " + Describe(clip, false, volume));
        }
    }

    /// <summary>
    /// Prints `particles: NAME plays` when it starts; plays on activation when playOnAwake is set.
    /// A looping system plays until Stop, another for its duration.
    /// </summary>
    public class ParticleSystem : Component
    {
        public bool playOnAwake;
        public bool loop = true;
        public float duration = 1;
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;

        public bool isPlaying { get { return playing && (loop || Time.time - startedAt < duration); } }

        public void Play()
        {
            if (isPlaying || !gameObject.activeInHierarchy) return;
            playing = true;
            startedAt = Time.time;
            Engine.Log("particles: " + name + " plays");
        }

        public void Stop() { playing = false; }

        internal override void OnActivated(bool active)
        {
            if (!active) playing = false;
            else if (playOnAwake) Play();
        }
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public int intParameter;
    }

    /// <summary>A clip is only its length and its events.</summary>
    public class AnimationClip : Object
    {
        public float length = 1;
        public readonly List<AnimationEvent> events = new List<AnimationEvent>();

        public AnimationClip(string name, float length) { this.name = name; this.length = length; }

        public AnimationClip AddEvent(float time, string functionName, int intParameter = 0)
        {
            events.Add(new AnimationEvent { time = time, functionName = functionName, intParameter = intParameter });
            return this;
        }
    }

    /// <summary>
    /// A looping clip runs while the Animator is enabled and its speed isn't 0; a trigger, or a
    /// bool set true, plays the clip given for it once. Their events call the method of that name
    /// on the scripts of the Animator's object, in scaled time times speed.
    /// </summary>
    public class Animator : Behaviour
    {
        public float speed = 1;
        public AnimationClip loop;
        public Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        [NonSerialized] Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] float loopTime;
        [NonSerialized] AnimationClip playing;
        [NonSerialized] float playTime;

        /// <summary>The last trigger or bool set true.</summary>
        public string state { get; private set; }

        public void SetTrigger(string trigger) { Begin(trigger); }

        public void SetBool(string parameter, bool value)
        {
            bools.TryGetValue(parameter, out bool before);
            bools[parameter] = value;
            if (value && !before) Begin(parameter);
        }

        void Begin(string parameter)
        {
            state = parameter;
            if (clips.TryGetValue(parameter, out AnimationClip clip))
            {
                playing = clip;
                playTime = 0;
            }
        }

        internal void Advance(float dt)
        {
            if (!enabled || !gameObject.activeInHierarchy || speed == 0 || dt <= 0) return;
            float step = dt * speed;
            if (loop != null && loop.length > 0)
            {
                float from = loopTime, to = loopTime + step;
                for (float cycle = (float)Math.Floor(from / loop.length) * loop.length; cycle < to; cycle += loop.length)
                    foreach (AnimationEvent e in loop.events)
                        if (cycle + e.time > from && cycle + e.time <= to) Fire(e);
                loopTime = to % loop.length;
            }
            if (playing != null)
            {
                AnimationClip clip = playing;
                float from = playTime;
                playTime += step;
                foreach (AnimationEvent e in clip.events)
                    if (e.time > from && e.time <= playTime && playing == clip) Fire(e);
                if (playing == clip && playTime >= clip.length) playing = null;
            }
        }

        void Fire(AnimationEvent e) { Engine.SendToObject(gameObject, e.functionName, e.intParameter); }

        /// <summary>Disabled or made inactive, an Animator goes back to its default state.</summary>
        internal override void OnActivated(bool active)
        {
            if (active) return;
            playing = null;
            bools.Clear();
            state = null;
            loopTime = 0;
        }
    }
}
