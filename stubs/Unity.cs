// Stand-in for UnityEngine, Unity's engine: objects, components, clock, asset bundle.
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        bool destroyed;
        public static implicit operator bool(Object o) => o != null && !o.destroyed;
        public static void Destroy(Object o)
        {
            // Immediate here; Unity defers destruction until the current frame ends.
            o.destroyed = true;
            if (o is GameObject g) foreach (var c in g.components) { c.destroyed = true; c.Send("OnDestroy"); }
        }
    }
    /// <summary>
    /// Finds only non-public methods; Unity also calls public Awake, Update and OnDestroy.
    /// </summary>
    public class Component : Object { internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, null); }
    public class MonoBehaviour : Component { }
    public class ScriptableObject : Object { }
    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public GameObject(string name) { this.name = name; }
        public T AddComponent<T>() where T : Component, new() { var c = new T(); components.Add(c); c.Send("Awake"); return c; }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public void SendMessage(string message) { foreach (var c in components) c.Send(message); }
    }
    public static class Time { static readonly Stopwatch clock = Stopwatch.StartNew(); public static float unscaledTime => (float)clock.Elapsed.TotalSeconds; }
    public class AssetBundle
    {
        readonly Object[] assets;
        public AssetBundle(params Object[] assets) { this.assets = assets; }
        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == name);
    }
}
