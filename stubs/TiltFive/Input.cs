// Stand-in for the Tilt Five wand (a device): the host presses a button, and the next read of that button
// reports it down, once.
using System.Collections.Generic;

namespace TiltFive
{
    public enum WandButton { T5, A, Y, One, Two }

    public enum PlayerIndex { One }

    public static class Input
    {
        static readonly HashSet<WandButton> pressed = new HashSet<WandButton>();

        /// <summary>The host's part: the user presses a button.</summary>
        public static void Press(WandButton button) => pressed.Add(button);

        public static bool TryGetButtonDown(WandButton button, out bool buttonDown, int controllerIndex, PlayerIndex playerIndex)
        {
            buttonDown = pressed.Remove(button);
            return true;
        }
    }
}
