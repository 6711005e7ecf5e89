// Stand-in for the input system's Mouse (UnityEngine.InputSystem): keeps the one pointer position that Input.mousePosition reports.
namespace UnityEngine.InputSystem
{
    public sealed class Vector2Control { public Vector2 value => Input.mousePosition; }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
        public void WarpCursorPosition(Vector2 position) => Input.SetMousePosition(position);
    }
}
