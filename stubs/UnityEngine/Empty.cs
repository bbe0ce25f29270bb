// Stand-in for the Unity engine: namespaces the scripts import but take nothing from.
// A namespace is only seen through a type in it, hence the empty internal classes.
namespace UnityEngine.UI { internal static class None { } }

namespace UnityEngine.Assertions { internal static class None { } }
