/*
 * Draws the axis-aligned box in bb as a see-through solid of a single color. LoadContent loads the
 * effect, builds 36 vertices from the box corners and copies the camera matrices. Update copies
 * the camera matrices again each frame and rebuilds the vertices only when ChangeColor is set.
 * Draw renders the vertices with alpha blending and then puts the render state back. The vertices
 * are built from bb, MyColor and intensity at load time, so changing any of these later has no
 * visible effect until ChangeColor is set to true.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Tetris_Trial
{
     public class MyBB : Microsoft.Xna.Framework.DrawableGameComponent
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        GraphicsDevice device;
        Effect effect;
        /// <summary>
        /// One-shot request to rebuild the vertices; Update clears it after the rebuild, so setting
        /// it again is needed for each later change.
        /// </summary>
        public bool ChangeColor;
        VertexPositionColor[] vertices;
        VertexDeclaration myVertexDeclaration;
        /// <summary>
        /// Min and Max are the only corners read; every cube vertex combines X, Y and Z taken from
        /// one or the other.
        /// </summary>
        public BoundingBox bb = new BoundingBox();
        Matrix viewMatrix;
        Matrix projectionMatrix;
        public Color MyColor = Color.Yellow;
        /// <summary>
        /// Alpha in the range 0 to 1 given to every vertex color; with the blending in Draw, 0.1
        /// gives about 10 percent cube color over 90 percent background.
        /// </summary>
        public float intensity = 0.1f;

        public MyBB(Game game)
            : base(game)
        {
            
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            effect = Game.Content.Load<Effect>("effects/effects");
            SetUpVertices();
            // The device is fetched after SetUpVertices because building vertices needs no device,
            // but it must come before the vertex declaration below, which is created on it.
            device = Game.GraphicsDevice;
            SetUpCamera();
            myVertexDeclaration = new VertexDeclaration(device, VertexPositionColor.VertexElements);
        }

         private void SetUpVertices()
        {
            Vector3 corner1 = bb.Min;
            Vector3 corner2 = bb.Max;

            // 36 is 6 faces times 2 triangles times 3 vertices, one triangle list with no index
            // buffer.
            vertices = new VertexPositionColor[36];

            // Front
            vertices[0].Position = corner1;
            // The per-face colors set from here on are all replaced by the loop at the end of this
            // method, so every face ends up drawn in MyColor.
            vertices[0].Color = Color.Red;
            vertices[1].Position = new Vector3(corner2.X, corner1.Y, corner1.Z);
            vertices[1].Color = Color.Red;
            vertices[2].Position = new Vector3(corner2.X, corner2.Y, corner1.Z);
            vertices[2].Color = Color.Red;

            vertices[3].Position = new Vector3(corner2.X, corner2.Y, corner1.Z);
            vertices[3].Color = Color.Red;
            vertices[4].Position = new Vector3(corner1.X, corner2.Y, corner1.Z);
            vertices[4].Color = Color.Red;
            vertices[5].Position = corner1;
            vertices[5].Color = Color.Red;

            // Top
            vertices[6].Position = new Vector3(corner1.X, corner2.Y, corner1.Z);
            vertices[6].Color = Color.Green;
            vertices[7].Position = new Vector3(corner2.X, corner2.Y, corner1.Z);
            vertices[7].Color = Color.Green;
            vertices[8].Position = corner2;
            vertices[8].Color = Color.Green;

            vertices[9].Position = corner2;
            vertices[9].Color = Color.Green;
            vertices[10].Position = new Vector3(corner1.X, corner2.Y, corner2.Z);
            vertices[10].Color = Color.Green;
            vertices[11].Position = new Vector3(corner1.X, corner2.Y, corner1.Z);
            vertices[11].Color = Color.Green;

            // Bottom
            vertices[12].Position = corner1;
            vertices[12].Color = Color.Blue;
            vertices[13].Position = new Vector3(corner2.X, corner1.Y, corner1.Z);
            vertices[13].Color = Color.Blue;
            vertices[14].Position = new Vector3(corner2.X, corner1.Y, corner2.Z);
            vertices[14].Color = Color.Blue;

            vertices[15].Position = new Vector3(corner2.X, corner1.Y, corner2.Z);
            vertices[15].Color = Color.Blue;
            vertices[16].Position = new Vector3(corner1.X, corner1.Y, corner2.Z);
            vertices[16].Color = Color.Blue;
            vertices[17].Position = corner1;
            vertices[17].Color = Color.Blue;

            // Back
            vertices[18].Position = new Vector3(corner1.X, corner1.Y, corner2.Z);
            vertices[18].Color = Color.Yellow;
            vertices[19].Position = new Vector3(corner2.X, corner1.Y, corner2.Z);
            vertices[19].Color = Color.Yellow;
            vertices[20].Position = corner2;
            vertices[20].Color = Color.Yellow;

            vertices[21].Position = corner2;
            vertices[21].Color = Color.Yellow;
            vertices[22].Position = new Vector3(corner1.X, corner2.Y, corner2.Z);
            vertices[22].Color = Color.Yellow;
            vertices[23].Position = new Vector3(corner1.X, corner1.Y, corner2.Z);
            vertices[23].Color = Color.Yellow;

            // Right
            vertices[24].Position = new Vector3(corner2.X, corner1.Y, corner1.Z);
            vertices[24].Color = Color.Pink;
            vertices[25].Position = new Vector3(corner2.X, corner2.Y, corner1.Z);
            vertices[25].Color = Color.Pink;
            vertices[26].Position = corner2;
            vertices[26].Color = Color.Pink;

            vertices[27].Position = corner2;
            vertices[27].Color = Color.Pink;
            vertices[28].Position = new Vector3(corner2.X, corner1.Y, corner2.Z);
            vertices[28].Color = Color.Pink;
            vertices[29].Position = new Vector3(corner2.X, corner1.Y, corner1.Z);
            vertices[29].Color = Color.Pink;

            // Left
            vertices[30].Position = corner1;
            vertices[30].Color = Color.Black;
            vertices[31].Position = new Vector3(corner1.X, corner2.Y, corner1.Z);
            vertices[31].Color = Color.Black;
            vertices[32].Position = new Vector3(corner1.X, corner2.Y, corner2.Z);
            vertices[32].Color = Color.Black;

            vertices[33].Position = new Vector3(corner1.X, corner2.Y, corner2.Z);
            vertices[33].Color = Color.Black;
            vertices[34].Position = new Vector3(corner1.X, corner1.Y, corner2.Z);
            vertices[34].Color = Color.Black;
            vertices[35].Position = corner1;
            vertices[35].Color = Color.Black;

            // Overwrites each vertex color with MyColor at alpha intensity, which makes the whole
            // box a single translucent color.
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Color = new Color(MyColor, intensity);
            }
        }

         private void SetUpCamera()
         {
             // Copies the shared Camera matrices into fields; Update calls this every frame so the
             // box follows camera movement.
             viewMatrix = Camera.View;
             projectionMatrix = Camera.Projection;
         }

        protected override void UnloadContent()
        {
        }

        public override void Update(GameTime gameTime)
        {
            
            SetUpCamera();
            // Rebuilding only on request avoids reallocating the 36-vertex array every frame.
            if (ChangeColor)
            {
                SetUpVertices();
                ChangeColor = false;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Blending gives result = source times alpha plus destination times (1 minus alpha);
            // for example, alpha 0.1 keeps 90 percent of what is already drawn behind the box.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            // With culling off, both sides of every triangle are drawn regardless of winding, so
            // the far faces also show through the near ones.
            device.RenderState.CullMode = CullMode.None;
            // Both branches set the same three parameters and differ only in the technique name;
            // xWorld is identity because the vertex positions are already world coordinates taken
            // from bb.
            if (GlobalValues.PSOptimal == true)
            {
                effect.CurrentTechnique = effect.Techniques["Colored_2_0"];
                effect.Parameters["xView"].SetValue(viewMatrix);
                effect.Parameters["xProjection"].SetValue(projectionMatrix);
                effect.Parameters["xWorld"].SetValue(Matrix.Identity);
            }
            else if (GlobalValues.PSOptimal ==false)
            {
                
                effect.CurrentTechnique = effect.Techniques["Colored"];
                effect.Parameters["xView"].SetValue(viewMatrix);
                effect.Parameters["xProjection"].SetValue(projectionMatrix);
                effect.Parameters["xWorld"].SetValue(Matrix.Identity);
            }
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // The vertex declaration is set before each draw so the device reads the array as
                // position and color.
                device.VertexDeclaration = myVertexDeclaration;
                // The primitive count is vertices.Length / 3, so 36 vertices give 12 triangles.
                device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length / 3);
                pass.End();
            }
            effect.End();
            // Resets to opaque drawing (source One, destination Zero) with counterclockwise faces
            // culled, so components drawn afterwards are not blended or drawn double-sided by
            // mistake.
            device.RenderState.AlphaBlendEnable = false;
            device.RenderState.SourceBlend = Blend.One;
            device.RenderState.DestinationBlend = Blend.Zero;
            device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }
    }
}
