// Stand-in for XNA 3.1's music (Microsoft.Xna.Framework.Media): MediaPlayer.Play prints "song <asset>", and
// the song then plays until Stop.
using System;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing }

    public class Song
    {
        internal Song(string name) { Name = name; }
        internal string Name { get; private set; }
    }

    public static class MediaPlayer
    {
        public static bool IsShuffled { get; set; }
        public static bool IsRepeating { get; set; }
        public static float Volume { get; set; }
        public static MediaState State { get; private set; }

        public static void Play(Song song)
        {
            Console.Out.WriteLine("song " + song.Name);
            State = MediaState.Playing;
        }

        public static void Stop() { State = MediaState.Stopped; }
    }
}
