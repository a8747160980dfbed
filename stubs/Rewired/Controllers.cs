// Stand-in for Rewired controllers (Controller, Keyboard, Mouse, Joystick): a device with an
// id, a name and the action values the host or tests set on it (see InputDevices).
using System.Collections.Generic;

namespace Rewired
{
    public abstract class Controller
    {
        public ControllerType type { get; private set; }
        public int id { get; private set; }
        public string name { get; private set; }

        /// <summary>Applied action values (buttons 1/0, axes -1..1); zero values are not kept.</summary>
        internal readonly Dictionary<int, float> m_values = new Dictionary<int, float>();
        internal bool m_connected = true;

        internal Controller(ControllerType type, int id, string name)
        {
            this.type = type;
            this.id = id;
            this.name = name;
        }

        internal float Value(int actionId)
        {
            float value;
            return m_connected && m_values.TryGetValue(actionId, out value) ? value : 0f;
        }
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard") { }
    }

    public sealed class Mouse : Controller
    {
        internal Mouse() : base(ControllerType.Mouse, 0, "Mouse") { }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(int id, string name) : base(ControllerType.Joystick, id, name) { }
    }
}
