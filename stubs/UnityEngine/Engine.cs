// Plain stand-in for the Unity engine, not Unity's code: time, input, camera, physics queries,
// particles, animator and renderer, as far as the game's scripts call them. Nothing is drawn and
// no body moves by itself: the host reports what the player presses and what touches what.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>Every frame is one fixed step of 0.02 seconds.</summary>
    public static class Time {
        public static float deltaTime { get { return 0.02f; } }
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float time { get { return EngineHost.s_frame * 0.02f; } }
    }

    public enum KeyCode { A, D, H, K, S, W, Space, Tab, Return, Escape, F1, LeftArrow, RightArrow, UpArrow, DownArrow, Mouse0, Mouse1 }

    public static class Input {
        internal static HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> s_heldLastFrame = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool anyKey { get { return s_held.Count > 0; } }
        public static bool anyKeyDown { get { return s_held.Any(GetKeyDown); } }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        /// <summary>True on the frame the key goes down.</summary>
        public static bool GetKeyDown(KeyCode key) { return s_held.Contains(key) && !s_heldLastFrame.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
    }

    public class Camera : Behaviour {
        /// <summary>The first active camera.</summary>
        public static Camera main {
            get { return EngineHost.s_components.OfType<Camera>().FirstOrDefault(camera => camera.gameObject.activeInHierarchy); }
        }
    }

    public static class Debug {
        public static void LogError(object message) { Console.Error.WriteLine("error " + message); }
        /// <summary>Does nothing: there is no renderer.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
    }

    public static class Application {
        /// <summary>Records the request; the host loop stops.</summary>
        public static void Quit() { EngineHost.QuitRequested = true; }
    }

    [Flags]
    public enum RigidbodyConstraints {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }

    /// <summary>Holds what is set on it; no gravity or collisions are simulated.</summary>
    public class Rigidbody : Component {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public void MovePosition(Vector3 position) { transform.position = position; }
    }

    public class Collider : Component { }

    public class SphereCollider : Collider {
        public float radius { get; set; } = 0.5f;
    }

    public struct RaycastHit {
        public Vector3 point;
    }

    public static class LayerMask {
        private static readonly string[] s_layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ground" };

        public static int GetMask(params string[] layerNames) {
            return layerNames.Sum(layer => 1 << Array.IndexOf(s_layers, layer));
        }
    }

    public static class Physics {
        /// <summary>The nearest active SphereCollider on the masked layers that the ray meets from outside within the distance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            hitInfo = default(RaycastHit);
            float nearest = maxDistance;
            bool hit = false;
            direction = direction.normalized;
            foreach (var sphere in EngineHost.s_components.OfType<SphereCollider>()) {
                if ((layerMask & (1 << sphere.gameObject.layer)) == 0 || !sphere.gameObject.activeInHierarchy) {
                    continue;
                }
                Vector3 offset = origin - sphere.transform.position;
                float along = Vector3.Dot(offset, direction);
                float outside = offset.sqrMagnitude - sphere.radius * sphere.radius;
                float discriminant = along * along - outside;
                if (outside < 0 || discriminant < 0) {
                    continue;
                }
                float distance = -along - MathF.Sqrt(discriminant);
                if (distance >= 0 && distance <= nearest) {
                    nearest = distance;
                    hitInfo.point = origin + direction * distance;
                    hit = true;
                }
            }
            return hit;
        }
    }

    public enum ParticleSystemStopAction { None, Destroy }

    /// <summary>maxParticles particles are live; with stopAction Destroy, the object goes once it has played for duration seconds.</summary>
    public class ParticleSystem : Component {
        private Particle[] m_particles = new Particle[0];
        private float m_played;

        public int maxParticles { get; set; } = 1000;
        public float duration { get; set; } = 5;
        public ParticleSystemStopAction stopAction { get; set; }

        public struct Particle {
            public Vector3 velocity;
        }

        public int GetParticles(Particle[] particles) {
            Array.Resize(ref m_particles, maxParticles);
            int count = Math.Min(particles.Length, maxParticles);
            Array.Copy(m_particles, particles, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size) {
            Array.Copy(particles, m_particles, Math.Min(size, m_particles.Length));
        }

        private void Update() {
            m_played += Time.deltaTime;
            if (stopAction == ParticleSystemStopAction.Destroy && m_played >= duration) {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>There are no clips: a played state runs one frame, then the animator is back in "Idle".</summary>
    public class Animator : Behaviour {
        private string m_state = "Idle";
        private int m_playedFrame = -2;

        public void Play(string stateName) {
            m_state = stateName;
            m_playedFrame = EngineHost.s_frame;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            return new AnimatorStateInfo { m_name = EngineHost.s_frame > m_playedFrame + 1 ? "Idle" : m_state };
        }
    }

    public struct AnimatorStateInfo {
        internal string m_name;
        public bool IsName(string name) { return m_name == name; }
    }

    public class Material : Object {
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component {
        public Material material { get; set; } = new Material();
    }
}
