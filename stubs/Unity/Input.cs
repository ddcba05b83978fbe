// Stand-in for the Unity engine's input manager, cursor, camera and renderers (not the real engine).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        internal static Dictionary<string, float> now = new Dictionary<string, float>();
        internal static Dictionary<string, float> last = new Dictionary<string, float>();

        // Device side: the host sets an axis or button by name; a button is held while it is not 0.
        public static void Set(string name, float value) => now[name] = value;

        public static float GetAxisRaw(string name) => now.GetValueOrDefault(name);
        public static float GetAxis(string name) => GetAxisRaw(name);
        public static bool GetButton(string name) => GetAxisRaw(name) != 0;
        public static bool GetButtonDown(string name) => GetButton(name) && last.GetValueOrDefault(name) == 0;
        public static bool GetButtonUp(string name) => !GetButton(name) && last.GetValueOrDefault(name) != 0;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public class Camera : Component
    {
        public static Camera main => all.OfType<Camera>().FirstOrDefault(c => c.gameObject.activeSelf);
    }

    public class Renderer : Component
    {
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { On, ShadowsOnly }
}
