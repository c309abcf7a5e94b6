// Stand-in for BepInEx, the plug-in loader: attributes, base class, log.
namespace BepInEx
{
    public class BepInPlugin : Attribute { public BepInPlugin(string guid, string name, string version) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency }
        public BepInDependency(string guid, DependencyFlags flags) { }
        public BepInDependency(string guid, string minimumVersion) { }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour { protected Logging.ManualLogSource Logger { get; } = new Logging.ManualLogSource(); }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Prints straight to the console; BepInEx itself routes entries through log listeners.
    /// </summary>
    public class ManualLogSource { public void LogError(object data) => Console.WriteLine("[Error] " + data); }
}
