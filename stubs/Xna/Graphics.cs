// Stand-in for XNA 3.1's graphics (Microsoft.Xna.Framework.Graphics). Nothing is rendered: what SpriteBatch
// draws between two presents is the frame, printed at the present when it differs from the last one printed.
// 3D draws (models, effects, vertices) print nothing. Content is blank placeholders named after their asset.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        public byte R, G, B, A;
        internal Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public Color(Color rgb, float alpha) : this(rgb.R, rgb.G, rgb.B, (byte)Math.Round(Math.Max(0f, Math.Min(1f, alpha)) * 255)) { }
        internal bool IsWhite { get { return R == 255 && G == 255 && B == 255 && A == 255; } }

        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47, 255); } }
        public static Color Pink { get { return new Color(255, 192, 203, 255); } }

        public override string ToString() { return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}"; }
    }

    public enum CullMode { None, CullCounterClockwiseFace }
    public enum Blend { Zero, One, SourceAlpha, InverseSourceAlpha }
    public enum PrimitiveType { TriangleList }
    public enum SpriteBlendMode { None, AlphaBlend }
    public enum SpriteSortMode { Deferred, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None }

    public class PresentationParameters
    {
        /// <summary>
        /// Sizes are fixed at 800 by 600 here, as are DisplayMode and Viewport below, where XNA
        /// reports the real ones; so Game1's aspect is always 800 / 600, or 4:3.
        /// </summary>
        public int BackBufferWidth { get { return 800; } }
        public int BackBufferHeight { get { return 600; } }
    }

    public class DisplayMode
    {
        public int Width { get { return 800; } }
        public int Height { get { return 600; } }
    }

    public struct Viewport
    {
        public int Width { get { return 800; } }
        public int Height { get { return 600; } }
    }

    public class RenderState
    {
        public CullMode CullMode { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
    }

    public class GraphicsDevice
    {
        readonly List<string> sprites = new List<string>();
        List<string> printed;

        internal GraphicsDevice()
        {
            PresentationParameters = new PresentationParameters();
            DisplayMode = new DisplayMode();
            RenderState = new RenderState();
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public DisplayMode DisplayMode { get; private set; }
        public Viewport Viewport { get { return new Viewport(); } }
        public RenderState RenderState { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        /// <summary>
        /// Clear only drops the sprites recorded so far and uses no color, unlike XNA, which fills
        /// the target with it.
        /// </summary>
        public void Clear(Color color) { sprites.Clear(); }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) { }

        internal void AddSprite(string line) { sprites.Add(line); }

        internal void Present(int frame)
        {
            if (printed == null || !printed.SequenceEqual(sprites))
            {
                Console.Out.WriteLine("frame " + frame);
                foreach (string line in sprites)
                    Console.Out.WriteLine(line);
                printed = new List<string>(sprites);
            }
            sprites.Clear();
            Console.Out.Flush();
        }
    }

    public struct VertexElement { }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;
        public static readonly VertexElement[] VertexElements = new VertexElement[2];
    }

    public class Texture2D : IDisposable
    {
        internal Texture2D(string name) { Name = name; }
        internal string Name { get; private set; }
        /// <summary>
        /// Every texture reports 100 by 100 here, not its image's size.
        /// </summary>
        public int Width { get { return 100; } }
        public int Height { get { return 100; } }
        public void Dispose() { }
    }

    public class SpriteFont
    {
        internal SpriteFont() { }

        /// <summary>
        /// A fixed 10 by 20 pixels per character is used here, not the font's glyphs: "ab\ncde"
        /// measures 30 by 40.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            return new Vector2(lines.Max(l => l.Length) * 10, lines.Length * 20);
        }
    }

    public class SpriteBatch
    {
        readonly GraphicsDevice device;
        public SpriteBatch(GraphicsDevice graphicsDevice) { device = graphicsDevice; }

        /// <summary>
        /// Begin and End do nothing here: blend, sort and state modes are ignored, and each draw is
        /// recorded at once.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        /// <summary>
        /// Only the texture's asset name is recorded; position, color and, in the overloads below,
        /// every other argument are ignored.
        /// </summary>
        public void Draw(Texture2D texture, Vector2 position, Color color) { device.AddSprite("[" + texture.Name + "]"); }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, position, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, position, color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            // Position is ignored; a color other than opaque white is appended, so Color.Red gives
            // "text {R:255 G:0 B:0 A:255}".
            device.AddSprite(color.IsWhite ? text : text + " " + color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            DrawString(spriteFont, text, position, color);
        }
    }

    public class EffectParameter
    {
        public void SetValue(Matrix value) { }
        public void SetValue(Vector3 value) { }
        public void SetValue(Texture2D value) { }
        public void SetValue(float value) { }
    }

    public class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            // XNA gives null for a name the effect lacks; here every name succeeds, and SetValue
            // stores nothing.
            get { return Effect.Named(parameters, name, () => new EffectParameter()); }
        }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectPassCollection : ReadOnlyCollection<EffectPass>
    {
        internal EffectPassCollection() : base(new[] { new EffectPass() }) { }
    }

    public class EffectTechnique
    {
        internal EffectTechnique() { Passes = new EffectPassCollection(); }
        public EffectPassCollection Passes { get; private set; }
    }

    public class EffectTechniqueCollection
    {
        readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        public EffectTechnique this[string name]
        {
            get { return Effect.Named(techniques, name, () => new EffectTechnique()); }
        }
    }

    public class Effect : IDisposable
    {
        internal Effect()
        {
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
            CurrentTechnique = new EffectTechnique();
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }
        public void Begin() { }
        public void End() { }
        public void Dispose() { }

        /// <summary>An effect has a parameter or technique of any name: made when first asked for.</summary>
        internal static T Named<T>(Dictionary<string, T> items, string name, Func<T> make)
        {
            T item;
            if (!items.TryGetValue(name, out item))
                items[name] = item = make();
            return item;
        }
    }

    public class BasicEffect : Effect
    {
        internal BasicEffect() { }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public void EnableDefaultLighting() { }
    }

    public class ModelBone
    {
        public int Index { get { return 0; } }
    }

    public class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection() : base(new[] { new ModelBone() }) { }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }

    public class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection() : base(new[] { new ModelMeshPart { Effect = new BasicEffect() } }) { }
    }

    public class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> effects) : base(effects) { }
    }

    public class ModelMesh
    {
        internal ModelMesh()
        {
            ParentBone = new ModelBone();
            MeshParts = new ModelMeshPartCollection();
        }

        public ModelBone ParentBone { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }
        public ModelEffectCollection Effects { get { return new ModelEffectCollection(MeshParts.Select(p => p.Effect).ToList()); } }
        public void Draw() { }
    }

    public class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection() : base(new[] { new ModelMesh() }) { }
    }

    public class Model
    {
        internal Model()
        {
            Bones = new ModelBoneCollection();
            Meshes = new ModelMeshCollection();
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }

        /// <summary>
        /// Every model has one bone, one mesh and one part with a BasicEffect here, and its bone
        /// transforms all come out as identity.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < destinationBoneTransforms.Length; i++)
                destinationBoneTransforms[i] = Matrix.Identity;
        }
    }
}
