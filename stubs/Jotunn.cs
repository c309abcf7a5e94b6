// Stand-in for Jotunn, the Valheim modding library.
namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { Patch }
    public class NetworkCompatibilityAttribute : System.Attribute { public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness) { } }
}
