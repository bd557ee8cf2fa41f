/*
 * Stand-in for the ChiseDrive engine's input (not available), written from its callers: a
 * controller polled each frame that turns its state into instructions, and rumble events. With
 * no pad connected, the keyboard drives pad One: arrows = left thumbstick, Enter = A, Escape = B,
 * P = Start, Space = right trigger, Left Ctrl = left trigger, Q / E = right thumbstick left / right.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ChiseDrive.Input
{
    public class Instruction
    {
        public Instruction(string type) : this(type, null) { }

        public Instruction(string type, object data)
        {
            Type = type;
            Data = data;
        }

        public string Type { get; private set; }
        public object Data { get; private set; }
    }

    public class InstructionStack
    {
        readonly List<Instruction> instructions = new List<Instruction>();

        public bool IsEmpty { get { return instructions.Count == 0; } }

        public void Add(Instruction instruction) { instructions.Add(instruction); }
        public void Clear() { instructions.Clear(); }

        public Instruction Pop()
        {
            Instruction last = instructions[instructions.Count - 1];
            instructions.RemoveAt(instructions.Count - 1);
            return last;
        }
    }

    /// <summary>
    /// Left: the left/right axis of the left thumbstick and d-pad; Up: their up/down axis.
    /// </summary>
    public enum DirectionControl
    {
        Left,
        Up,
    }

    public abstract class ControlPad
    {
        const float Push = 0.5f;

        protected PlayerIndex player;
        protected GamePadState currentState;
        protected GamePadState previousState;
        protected InstructionStack stack = new InstructionStack();

        /// <summary>
        /// Reads a controller's state; the device the pads are read from.
        /// </summary>
        public static Func<PlayerIndex, GamePadState> Device = Read;

        public PlayerIndex PlayerIndex { get { return player; } }

        public bool IsConnected { get { return Device(player).IsConnected; } }

        /// <summary>
        /// Polls the controller and answers this poll's instructions.
        /// </summary>
        public InstructionStack GetInput()
        {
            previousState = currentState;
            currentState = Device(player);
            return ParseInput();
        }

        protected abstract InstructionStack ParseInput();

        /// <summary>
        /// True only on the poll the button went down.
        /// </summary>
        protected bool IsPressed(Buttons button)
        {
            return currentState.IsButtonDown(button) && !previousState.IsButtonDown(button);
        }

        /// <summary>
        /// Pushes "Up"/"Down" or "Left"/"Right" once as the stick or d-pad is pushed that way.
        /// </summary>
        protected void DirectionPressed(DirectionControl control)
        {
            float now = Axis(currentState, control), before = Axis(previousState, control);
            bool vertical = control == DirectionControl.Up;
            if (now > Push && before <= Push)
                stack.Add(new Instruction(vertical ? "Up" : "Right"));
            if (now < -Push && before >= -Push)
                stack.Add(new Instruction(vertical ? "Down" : "Left"));
        }

        static float Axis(GamePadState state, DirectionControl control)
        {
            if (control == DirectionControl.Up)
                return state.ThumbSticks.Left.Y + (state.DPad.Up == ButtonState.Pressed ? 1f : 0f) - (state.DPad.Down == ButtonState.Pressed ? 1f : 0f);
            return state.ThumbSticks.Left.X + (state.DPad.Right == ButtonState.Pressed ? 1f : 0f) - (state.DPad.Left == ButtonState.Pressed ? 1f : 0f);
        }

        static GamePadState Read(PlayerIndex index)
        {
            GamePadState pad = GamePad.GetState(index);
            if (pad.IsConnected || index != PlayerIndex.One)
                return pad;

            KeyboardState keys = Keyboard.GetState();
            Vector2 left = new Vector2(Key(keys, Keys.Right) - Key(keys, Keys.Left), Key(keys, Keys.Up) - Key(keys, Keys.Down));
            Vector2 right = new Vector2(Key(keys, Keys.E) - Key(keys, Keys.Q), 0f);
            Buttons buttons = 0;
            if (keys.IsKeyDown(Keys.Enter)) buttons |= Buttons.A;
            if (keys.IsKeyDown(Keys.Escape)) buttons |= Buttons.B;
            if (keys.IsKeyDown(Keys.P)) buttons |= Buttons.Start;
            return new GamePadState(new GamePadThumbSticks(left, right), new GamePadTriggers(Key(keys, Keys.LeftControl), Key(keys, Keys.Space)),
                new GamePadButtons(buttons), new GamePadDPad());
        }

        static float Key(KeyboardState keys, Keys key) { return keys.IsKeyDown(key) ? 1f : 0f; }
    }

    /// <summary>
    /// Rumble: each event shakes the pad for its time; the strongest running event wins.
    /// </summary>
    public class ControllerVibration
    {
        class Rumble
        {
            public float Left, Right;
            public float Remaining;
        }

        readonly List<Rumble> rumbles = new List<Rumble>();
        PlayerIndex player;

        public bool Pause { get; set; }

        public void SetController(PlayerIndex index) { player = index; }

        public void AddVibrationEvent(float left, float right, Time time)
        {
            rumbles.Add(new Rumble { Left = left, Right = right, Remaining = time });
        }

        public void Reset()
        {
            rumbles.Clear();
            GamePad.SetVibration(player, 0f, 0f);
        }

        public void Update(Time elapsed)
        {
            float left = 0f, right = 0f;
            foreach (Rumble rumble in rumbles)
            {
                rumble.Remaining -= elapsed;
                left = Math.Max(left, rumble.Left);
                right = Math.Max(right, rumble.Right);
            }
            rumbles.RemoveAll(r => r.Remaining <= 0f);
            if (Pause)
                left = right = 0f;
            GamePad.SetVibration(player, left, right);
        }
    }
}
