// The mod's files import these namespaces (of InControl, BepInEx, UnboundLib and Unity) but call
// nothing in them; one empty type each lets those using lines compile.
namespace InControl { public class PlayerActionSet { } }
namespace BepInEx.Configuration { public class ConfigFile { } }
namespace UnboundLib.GameModes { public static class GameModeManager { } }
namespace UnityEngine.Events { public class UnityEvent { } }
