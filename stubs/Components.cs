// Stand-in for Unity (not Unity): input fed by the host, cameras, meshes, the animator, curves,
// particle systems and UI text, with only the members that the project's scripts and the start call.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { Space, R, LeftShift, Mouse0, Mouse1 }

    // The host says which keys (mouse buttons as Mouse0, Mouse1) and axes are held.
    public static class Input
    {
        static Dictionary<string, float> axes = new Dictionary<string, float>();
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), heldBefore = new HashSet<KeyCode>();

        public static void Hold(IEnumerable<KeyCode> keys, Dictionary<string, float> axisValues)
        {
            held = new HashSet<KeyCode>(keys);
            axes = axisValues;
        }

        internal static void EndFrame() => heldBefore = new HashSet<KeyCode>(held);

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public class Mesh : Object
    {
        Vector3[] points = new Vector3[0];

        public Vector3[] vertices => (Vector3[])points.Clone();

        public void SetVertices(List<Vector3> inVertices) => points = inVertices.ToArray();
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Behaviour { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out bool value) && value;
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    // Straight lines between the keys, held flat past the ends.
    public class AnimationCurve
    {
        readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys.OrderBy(k => k.time).ToArray();

        public float Evaluate(float time)
        {
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
    }

    // Plays when it goes live and emits `rate` particles a second, the first after 1/rate seconds;
    // one that does not loop stops after `duration`, and each particle lives `lifetime` seconds.
    // IsAlive is true while it plays or still holds particles.
    public class ParticleSystem : Behaviour
    {
        public bool loop = true;
        public float duration = 1f, lifetime = 1f, rate = 10f;
        float age = -1f, stoppedAt = float.PositiveInfinity;

        void Awake() => Play();

        void Update()
        {
            if (age < 0f) return;
            age += Time.deltaTime;
            if (!loop && isPlaying && age >= duration) stoppedAt = duration;
        }

        public bool isPlaying => age >= 0f && age < stoppedAt;

        public void Play()
        {
            if (isPlaying) return;
            age = 0f;
            stoppedAt = float.PositiveInfinity;
        }

        public void Stop()
        {
            if (isPlaying) stoppedAt = age;
        }

        int particleCount
        {
            get
            {
                float from = System.Math.Max(0f, age - lifetime), to = System.Math.Min(age, stoppedAt);
                return age < 0f || to < from ? 0 : (int)(to * rate) - (int)(from * rate);
            }
        }

        public bool IsAlive() => isPlaying || particleCount > 0;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}
