/*
 * Turns one controller's buttons into menu instructions for the ControlPad base, which owns the
 * player index and the instruction stack.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ChiseDrive.Input;

namespace GunsLoaded.UserInterface
{
    class MenuInput : ControlPad
    {
        public MenuInput(PlayerIndex index)
            : base()
        {
            player = index;
        }

        /// <summary>
        /// Clears the stack first so each poll returns only this poll's input, then adds A and B
        /// presses.
        /// </summary>
        protected override InstructionStack ParseInput()
        {
            stack.Clear();

            DirectionPressed(DirectionControl.Left);
            DirectionPressed(DirectionControl.Up);

            if (IsPressed(Buttons.A))
                stack.Add(new Instruction("A"));

            if (IsPressed(Buttons.B))
                stack.Add(new Instruction("B"));

            return stack;
        }
    }
}
