// Stand-in for the Unity engine and the Unity packages the game uses (UI, TextMeshPro, Input System,
// Nature Renderer): only the members that the game and its host call. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        /// <summary>
        /// Here any non-null reference is true; in Unity a destroyed object also converts to false.
        /// </summary>
        public static implicit operator bool(Object o) => (object)o != null;

        /// <summary>
        /// Here Destroy at once drops a GameObject and its children from Find, leaves them in their
        /// parent's transform, and does nothing for a component; Unity destroys either kind, at the
        /// end of the frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject g)
            {
                GameObject.all.Remove(g);
                foreach (Transform t in g.transform) Destroy(t.gameObject);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class MonoBehaviour : Component { }

    public class StateMachineBehaviour { }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        readonly List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf { get; private set; } = true;
        bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        /// <summary>Like Unity: finds active objects only.</summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Itself first, then its children depth-first.</summary>
        public T GetComponentInChildren<T>()
        {
            // Inactive objects are searched too; Unity's GetComponentInChildren without arguments
            // skips components on inactive objects.
            T c = GetComponent<T>();
            foreach (Transform t in transform)
            {
                if (c != null) break;
                c = t.gameObject.GetComponentInChildren<T>();
            }
            return c;
        }
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void Translate(float x, float y, float z)
        {
            localPosition.x += x;
            localPosition.y += y;
            localPosition.z += z;
        }

        /// <summary>
        /// The rotation is ignored here; Unity sets it too.
        /// </summary>
        public void SetLocalPositionAndRotation(Vector3 position, Quaternion rotation) => localPosition = position;
    }

    public class Camera : Component
    {
        public float nearClipPlane = 0.3f;
        /// <summary>
        /// Returns the point unchanged; Unity projects it through the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
    }

    /// <summary>The host advances time every frame.</summary>
    public static class Time
    {
        /// <summary>
        /// A writable field the host advances; in Unity Time.time is read-only and set by the
        /// engine.
        /// </summary>
        public static float time;
    }

    /// <summary>Kept in a file in the working folder, so they survive a restart of the program.</summary>
    public static class PlayerPrefs
    {
        const string file = "playerprefs.txt";

        static Dictionary<string, string> Load() => File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) => Load().GetValueOrDefault(key, defaultValue);
        public static int GetInt(string key, int defaultValue) => int.Parse(GetString(key, defaultValue.ToString()));
        public static float GetFloat(string key, float defaultValue) =>
            float.Parse(GetString(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

        public static void SetString(string key, string value)
        {
            var prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
        }

        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        public static void SetFloat(string key, float value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));
        public static void DeleteAll() => File.Delete(file);
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Fixed names and a start at level 5; Unity reads them from the project's quality
        /// settings.
        /// </summary>
        static int level = 5;
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
        public static int GetQualityLevel() => level;
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static DeviceType deviceType = DeviceType.Desktop;
        public static string deviceModel = Environment.MachineName;
    }

    public static class Application
    {
        public static event Action quitting;
        /// <summary>
        /// Only raises quitting; Unity's Quit ends the player and does nothing in the editor.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Image : Component { public Color color; }
    public class Slider : Component { public float value; }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public struct Touch { }

    public static class TouchSimulation
    {
        public static bool enabled { get; private set; }
        public static void Enable() => enabled = true;
        public static void Disable() => enabled = false;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component { public string text = ""; }

    public class TMP_InputField : UnityEngine.Component
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public string text = "";
        public LineType lineType;
    }

    public class TMP_Dropdown : UnityEngine.Component
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        public List<OptionData> options = new List<OptionData>();
        public int value;
    }
}

namespace VisualDesignCafe.Rendering.Nature
{
    public class NatureRendererCameraSettings : UnityEngine.Component
    {
        public bool Render, RenderShadows;
        public float RenderDistance;
    }
}
