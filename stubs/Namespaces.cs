// Stand-in for Unity namespaces that the game names only in using lines; compiled into the game,
// since an empty namespace does not travel in an assembly.
namespace UnityEngine.InputSystem.Controls { }
namespace UnityEngine.PlayerLoop { }
namespace UnityEngine.SceneManagement { }
namespace UnityEngine.Events { }
namespace UnityEngine.EventSystems { }
