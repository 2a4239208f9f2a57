// Stand-in for the Unity engine: the legacy Input class and KeyCode, read from the stand-in's input
// state (StandIn.Key, StandIn.MouseButton, StandIn.MousePosition). Axes are raw: -1, 0 or 1.
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27, Space = 32,
        A = 97, D = 100, E, Q = 113, R, S, W = 119,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1,
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => InputState.Held(key.ToString());
        public static bool GetKeyDown(KeyCode key) => InputState.Down(key.ToString());
        public static bool GetKeyUp(KeyCode key) => InputState.Up(key.ToString());
        public static Vector3 mousePosition => InputState.mousePosition;

        /// <summary>"Horizontal" (A/D, arrows) or "Vertical" (S/W, arrows).</summary>
        public static float GetAxisRaw(string axisName) => axisName switch
        {
            "Horizontal" => Axis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow),
            "Vertical" => Axis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow),
            _ => throw new System.ArgumentException($"Input Axis {axisName} is not setup."),
        };
        static float Axis(KeyCode neg1, KeyCode neg2, KeyCode pos1, KeyCode pos2) =>
            (GetKey(pos1) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg1) || GetKey(neg2) ? 1f : 0f);
    }
}
