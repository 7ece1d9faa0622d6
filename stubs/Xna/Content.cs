// Stand-in for XNA 3.1's content pipeline (Microsoft.Xna.Framework.Content): the art is missing, so Load
// reads no file and gives a blank placeholder of the asked type that carries the asset's name, the same
// object for the same asset.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) { }

        public T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
            {
                asset = Create(typeof(T), assetName);
                loaded[assetName] = asset;
            }
            return (T)asset;
        }

        static object Create(Type type, string assetName)
        {
            if (type == typeof(Texture2D)) return new Texture2D(assetName);
            if (type == typeof(SpriteFont)) return new SpriteFont();
            if (type == typeof(Model)) return new Model();
            if (type == typeof(Effect)) return new Effect();
            if (type == typeof(SoundEffect)) return new SoundEffect(assetName);
            if (type == typeof(Song)) return new Song(assetName);
            throw new NotSupportedException("No placeholder for " + type.Name + ": " + assetName);
        }
    }
}
