// Stand-in for Microsoft XNA Framework 3.1 graphics types that the game names; nothing is drawn.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A packed RGBA colour, one byte a channel.
    /// </summary>
    public struct Color
    {
        private byte _r;
        private byte _g;
        private byte _b;
        private byte _a;

        public Color(int r, int g, int b, int a)
        {
            _r = (byte)Math.Clamp(r, 0, 255);
            _g = (byte)Math.Clamp(g, 0, 255);
            _b = (byte)Math.Clamp(b, 0, 255);
            _a = (byte)Math.Clamp(a, 0, 255);
        }

        public Color(float r, float g, float b)
            : this((int)Math.Round(Math.Clamp(r, 0f, 1f) * 255), (int)Math.Round(Math.Clamp(g, 0f, 1f) * 255), (int)Math.Round(Math.Clamp(b, 0f, 1f) * 255), 255)
        {
        }

        public static Color White { get { return new Color(255, 255, 255, 255); } }
    }

    public class EffectParameter
    {
        private string _name;

        public EffectParameter(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
