// Stand-in for Scurvy.Media, the video library: a video plays 120 frames, one for each Update, and shows a
// placeholder texture named after the video.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Scurvy.Media
{
    public class Video
    {
        const int FrameCount = 120;
        int frame;

        internal Video(string assetName) { CurrentTexture = new Texture2D(assetName); }

        public bool Loop { get; set; }
        public bool IsPlaying { get; private set; }
        public Texture2D CurrentTexture { get; private set; }

        public void Play()
        {
            frame = 0;
            IsPlaying = true;
        }

        public void Update()
        {
            if (IsPlaying && ++frame >= FrameCount)
            {
                frame = 0;
                IsPlaying = Loop;
            }
        }
    }

    public class VideoContentManager
    {
        public VideoContentManager(IServiceProvider serviceProvider) { }

        public T Load<T>(string assetName) where T : Video
        {
            return (T)new Video(assetName);
        }
    }
}
