// Stand-in for Rewired (input library): enums, event data, source data, maps and the
// ActionIdProperty attribute the game uses.
using System;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    /// <summary>Only Update registrations are dispatched (the game registers no others).</summary>
    public enum UpdateLoopType
    {
        Update = 0
    }

    public enum InputActionEventType
    {
        Update = 0,
        ButtonPressed = 1,
        ButtonJustPressed = 2,
        ButtonUnpressed = 3,
        ButtonJustReleased = 4,
        ButtonPressedForTime = 5,
        ButtonPressedForTimeJustReleased = 6,
        AxisActive = 7,
        NegativeButtonJustPressed = 8,
        NegativeButtonPressed = 9
    }

    /// <summary>What a delegate receives: the player and action it was registered for.</summary>
    public struct InputActionEventData
    {
        public readonly int playerId;
        public readonly Player player;
        public readonly int actionId;
        public readonly InputActionEventType eventType;
        public readonly UpdateLoopType updateLoop;

        internal InputActionEventData(Player player, int actionId, InputActionEventType eventType, UpdateLoopType updateLoop)
        {
            this.player = player;
            this.playerId = player.id;
            this.actionId = actionId;
            this.eventType = eventType;
            this.updateLoop = updateLoop;
        }

        public float GetAxis()
        {
            return player != null ? player.GetAxis(actionId) : 0f;
        }
    }

    /// <summary>An element binding; the stand-in binds one per (controller, action).</summary>
    public sealed class ActionElementMap
    {
        public int actionId { get; private set; }

        internal ActionElementMap(int actionId)
        {
            this.actionId = actionId;
        }
    }

    /// <summary>A controller currently driving an action (Player.GetCurrentInputSources).</summary>
    public struct InputActionSourceData
    {
        public readonly Controller controller;
        public readonly ActionElementMap actionElementMap;

        internal InputActionSourceData(Controller controller, ActionElementMap actionElementMap)
        {
            this.controller = controller;
            this.actionElementMap = actionElementMap;
        }
    }

    /// <summary>One map of a player: the actions of a category on one controller type.</summary>
    public sealed class ControllerMap
    {
        public bool enabled { get; set; }
        public int categoryId { get; private set; }
        public ControllerType controllerType { get; private set; }

        internal ControllerMap(ControllerType controllerType, int categoryId)
        {
            this.controllerType = controllerType;
            this.categoryId = categoryId;
            enabled = true;
        }
    }

    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerType controllerType { get; private set; }
        public int controllerId { get; private set; }

        internal ControllerStatusChangedEventArgs(ControllerType controllerType, int controllerId)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
        }
    }

    /// <summary>Inspector hint: the field holds an action id from the given constants class.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdPropertyAttribute : Attribute
    {
        public Type Type { get; private set; }

        public ActionIdPropertyAttribute(Type type)
        {
            Type = type;
        }
    }
}
