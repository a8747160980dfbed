// Stand-in for UnityEngine.KeyCode (engine): key identifiers with Unity's values.
namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        JoystickButton0 = 330,
        JoystickButton1 = 331,
    }
}
