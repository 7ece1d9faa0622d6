// Stand-in for XNA 3.1's sound effects (Microsoft.Xna.Framework.Audio): each play prints "sound <asset>".
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public class AudioEmitter
    {
        public Vector3 Position { get; set; }
        public Vector3 Up { get; set; }
    }

    public class AudioListener
    {
        public Vector3 Position { get; set; }
        public Vector3 Up { get; set; }
    }

    public class SoundEffect
    {
        readonly string name;
        internal SoundEffect(string name) { this.name = name; }

        public bool Play()
        {
            Console.Out.WriteLine("sound " + name);
            return true;
        }

        /// <summary>
        /// Unlike XNA's, this Play3D ignores every argument and plays as Play does.
        /// </summary>
        public bool Play3D(AudioListener listener, AudioEmitter emitter, float volume, float pitch, bool loop)
        {
            return Play();
        }
    }
}
