// Stand-in for XNA 3.1's input (Microsoft.Xna.Framework.Input): the keys held are those named on this frame's
// line of standard input (read by Game.Run); the game pad has no button down.
using System;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        Back = 8, Enter = 13, Escape = 27, Left = 37, Up = 38, Right = 39, Down = 40,
        A = 65, B = 66, N = 78, Y = 89, LeftShift = 160, RightShift = 161, LeftControl = 162, LeftAlt = 164
    }

    public enum Buttons { DPadLeft, DPadRight, DPadDown, B, Y }

    public struct KeyboardState
    {
        readonly Keys[] keys;
        internal KeyboardState(Keys[] keys) { this.keys = keys; }
        public bool IsKeyDown(Keys key) { return keys != null && keys.Contains(key); }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
    }

    public static class Keyboard
    {
        static KeyboardState state;

        internal static void SetKeys(string line)
        {
            state = new KeyboardState(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => (Keys)Enum.Parse(typeof(Keys), name, true)).ToArray());
        }

        public static KeyboardState GetState() { return state; }
    }

    public struct GamePadState
    {
        public bool IsButtonDown(Buttons button) { return false; }
        public bool IsButtonUp(Buttons button) { return true; }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
    }
}
