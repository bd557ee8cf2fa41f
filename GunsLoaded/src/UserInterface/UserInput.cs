/*
 * Turns one controller's state into a stack of named game instructions each time input is parsed.
 * Both thumbsticks are always reported, and triggers and Start add fire and pause commands.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ChiseDrive;
using ChiseDrive.Input;

namespace GunsLoaded.UserInterface
{
    class UserInput : ControlPad
    {
        // Constructor
        public UserInput(PlayerIndex index)
        {
            player = index;  // Define Player Input Source
        }

        /// <summary>
        /// Builds a new stack per call. Thrust and TimeZoom are added every time, even when the
        /// stick is centred.
        /// </summary>
        protected override InstructionStack ParseInput()
        {
            InstructionStack returnStack = new InstructionStack();

            // Thrust Motion
            Vector2 thrust = currentState.ThumbSticks.Left;
            Vector2 timezoom = currentState.ThumbSticks.Right;

            returnStack.Add(new Instruction("Thrust", thrust));
            returnStack.Add(new Instruction("TimeZoom", timezoom));

            // The left trigger has two thresholds: 0.5 gives FireOneMissile, and anything over 0.7
            // gives FireTwoMissiles only.
            if (currentState.Triggers.Left > 0.7f)
            {
                returnStack.Add(new Instruction("FireTwoMissiles"));
            }
            else if (currentState.Triggers.Left > 0.1f)
            {
                returnStack.Add(new Instruction("FireOneMissile"));
            }

            // The right trigger's analog value is passed along for gun fire once it passes 0.1.
            if (currentState.Triggers.Right > 0.1f)
            {
                returnStack.Add(new Instruction("FireGuns",currentState.Triggers.Right));
            }
            if (this.IsPressed(Buttons.Start))
            {
                returnStack.Add(new Instruction("PauseGame"));
            }

            return returnStack;
        }
    }

}
