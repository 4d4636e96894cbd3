// Stand-in for Microsoft XNA Framework 3.1 input. There is no window: keys typed in the terminal
// stand for the keyboard, and a key counts as held for a quarter second after it was last typed,
// since a terminal reports no releases. With input redirected no key is ever down.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Values are virtual-key codes, the same as System.ConsoleKey's.
    /// </summary>
    public enum Keys
    {
        Space = 32,
        Up = 38,
        Down = 40,
        K = 75,
        L = 76,
        M = 77,
        O = 79,
        S = 83,
        Z = 90
    }

    public struct KeyboardState
    {
        private HashSet<Keys> _down;

        internal KeyboardState(HashSet<Keys> down)
        {
            _down = down;
        }

        public bool IsKeyDown(Keys key)
        {
            return _down != null && _down.Contains(key);
        }
    }

    public static class Keyboard
    {
        private const double HoldSeconds = 0.25;
        private static readonly Dictionary<int, DateTime> _lastTyped = new Dictionary<int, DateTime>();
        private static Thread _reader;

        public static KeyboardState GetState()
        {
            HashSet<Keys> down = new HashSet<Keys>();
            lock (_lastTyped)
            {
                if (_reader == null && !Console.IsInputRedirected)
                {
                    _reader = new Thread(ReadKeys);
                    _reader.IsBackground = true;
                    _reader.Start();
                }
                foreach (KeyValuePair<int, DateTime> typed in _lastTyped)
                {
                    if ((DateTime.UtcNow - typed.Value).TotalSeconds < HoldSeconds)
                        down.Add((Keys)typed.Key);
                }
            }
            return new KeyboardState(down);
        }

        private static void ReadKeys()
        {
            while (true)
            {
                ConsoleKeyInfo info = Console.ReadKey(true);
                lock (_lastTyped)
                    _lastTyped[(int)info.Key] = DateTime.UtcNow;
            }
        }
    }
}
