/*
 * Draws a textured model as a drawable game component, either with the model's own basic effects
 * and default lighting or with one loaded shader that gets world, camera, light and texture
 * inputs. The constructors store asset names, and LoadContent turns them into a model, an effect,
 * optional textures and the absolute bone transforms that Draw uses. GlobalValues.PSOptimal picks
 * the draw path each frame. Position, Scale and Rotation build the world matrix, and Rotate
 * changes the rotation in place.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tetris_Trial
{
    public class MyModelClass : DrawableGameComponent
    {
        string modelAsset;
        string effectAsset;
        public string ColorMap = string.Empty;
        public string BumpMap = string.Empty;
        public string GlowMap = string.Empty;
        public string ReflectionMap = string.Empty;

        Model model;
        Effect effect;
        public Vector3 Position;
        public Vector3 Scale;
        public Matrix Rotation;
        Texture2D colorMap;
        Texture2D bumpMap;
        Texture2D glowMap;
        Texture2D reflectionMap;
        /// <summary>
        /// Used as a point: Draw passes the vector from Position to this point as LightDirection.
        /// </summary>
        public Vector3 LightPosition = new Vector3(0f, 1f, 1f);
        public Matrix vp;
        public Vector3 camPos;
        public Vector3 CamPos = Vector3.Zero;

        /// <summary>
        /// Filled once in LoadContent and indexed by each mesh's parent bone in the basic-lighting
        /// path.
        /// </summary>
        Matrix[] boneTransforms;

        public Matrix view, proj;

        public MyModelClass(Game game, string modelAsset, string effectAsset, string colorMap, string glowMap, string bumpMap, string reflectionMap) : base(game)
        {
            this.modelAsset = modelAsset;
            this.effectAsset = effectAsset;
            Position = Vector3.Zero;
            Scale = new Vector3(0.25f);
            Rotation = Matrix.Identity;

            ColorMap = colorMap;
            BumpMap = bumpMap;
            GlowMap = glowMap;
            ReflectionMap = reflectionMap;
            // Computed once from the camera here, so later camera changes don't reach the shader
            // path unless vp is reassigned.
            vp = Camera.View * Camera.Projection;
        }

        public MyModelClass(Game game, string modelAsset, string effectAsset, string colorMap) : base(game)
        {
            this.modelAsset = modelAsset;
            this.effectAsset = effectAsset;
            Position = Vector3.Zero;
            Scale = new Vector3(0.25f);
            Rotation = Matrix.Identity;

            ColorMap = colorMap;
        }

        public MyModelClass(Game game, string modelAsset, string effectAsset, string colorMap, string glowMap) : base(game)
        {
            this.modelAsset = modelAsset;
            this.effectAsset = effectAsset;
            Position = Vector3.Zero;
            Scale = new Vector3(0.25f);
            Rotation = Matrix.Identity;

            ColorMap = colorMap;
            GlowMap = glowMap;
        }

        public MyModelClass(Game game, string modelAsset, string effectAsset, string colorMap, string glowMap, string bumpMap) : base(game)
        {
            this.modelAsset = modelAsset;
            this.effectAsset = effectAsset;
            Position = Vector3.Zero;
            Scale = new Vector3(0.25f);
            Rotation = Matrix.Identity;

            ColorMap = colorMap;
            BumpMap = bumpMap;
            GlowMap = glowMap;
        }

        protected override void LoadContent()
        {
            model = Game.Content.Load<Model>(modelAsset);
            effect = Game.Content.Load<Effect>(effectAsset);

            // An empty name means no texture, so that field stays null and the shader gets a null
            // texture.
            if (ColorMap != string.Empty)
                colorMap = Game.Content.Load<Texture2D>(ColorMap);

            if (BumpMap != string.Empty)
                bumpMap = Game.Content.Load<Texture2D>(BumpMap);

            if (!string.IsNullOrEmpty(GlowMap))
                glowMap = Game.Content.Load<Texture2D>(GlowMap);

            if (ReflectionMap != string.Empty)
                reflectionMap = Game.Content.Load<Texture2D>(ReflectionMap);

            base.LoadContent();

            // The bone transforms are copied after the model loads and are not refreshed later.
            boneTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);
        }

        protected override void UnloadContent()
        {
            model = null;
            effect.Dispose();

            // The maps are disposed only if they were loaded.
            if (colorMap != null)
                colorMap.Dispose();

            if (bumpMap != null)
                bumpMap.Dispose();

            if (glowMap != null)
                glowMap.Dispose();

            if (reflectionMap != null)
                reflectionMap.Dispose();

            ColorMap = null;
            BumpMap = null;
            GlowMap = null;
            ReflectionMap = null;

            base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Scale, then rotation, then translation: with Scale 0.25 and Position (1,0,0), a
            // vertex at (4,0,0) ends at (2,0,0).
            Matrix world = Matrix.CreateScale(Scale) * Rotation * Matrix.CreateTranslation(Position);
            Matrix wvp = world * vp;

            if (!GlobalValues.PSOptimal)
            {
                foreach (ModelMesh mesh in model.Meshes)
                {
                    // Each part's effect must be a BasicEffect for this cast to succeed.
                    foreach (BasicEffect currentEffect in mesh.Effects)
                    {
                        currentEffect.View = Camera.View;
                        currentEffect.Projection = Camera.Projection;
                        // The bone transform comes first so each mesh keeps its place inside the
                        // model before the model is moved.
                        currentEffect.World = boneTransforms[mesh.ParentBone.Index] * world;
                        currentEffect.EnableDefaultLighting();
                    }

                    mesh.Draw();
                }
            }
            else
            {
                // A parameter is set only if the shader declares it, so a shader without some maps
                // still works.
                if (effect.Parameters["world"] != null)
                    effect.Parameters["world"].SetValue(world);

                if (effect.Parameters["wvp"] != null)
                    effect.Parameters["wvp"].SetValue(wvp);

                if (effect.Parameters["CameraPosition"] != null)
                    effect.Parameters["CameraPosition"].SetValue(CamPos);

                // With LightPosition (0,1,1) and Position (0,0,1), the shader gets (0,1,0).
                if (effect.Parameters["LightDirection"] != null)
                    effect.Parameters["LightDirection"].SetValue(LightPosition - Position);

                if (effect.Parameters["ColorMap"] != null)
                    effect.Parameters["ColorMap"].SetValue(colorMap);

                if (effect.Parameters["GlowMap"] != null)
                    effect.Parameters["GlowMap"].SetValue(glowMap);

                if (effect.Parameters["BumpMap"] != null)
                    effect.Parameters["BumpMap"].SetValue(bumpMap);

                if (effect.Parameters["ReflectionMap"] != null)
                    effect.Parameters["ReflectionMap"].SetValue(reflectionMap);

                // The whole model is drawn once for each pass of the current technique.
                for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
                    for (int meshCounter = 0; meshCounter < model.Meshes.Count; meshCounter++)
                    {
                        ModelMesh mesh = model.Meshes[meshCounter];

                        // This replaces each part's effect for good, so the parts keep the shader
                        // after this frame.
                        for (int part = 0; part < mesh.MeshParts.Count; part++)
                            mesh.MeshParts[part].Effect = effect;

                        mesh.Draw();
                    }
            }
        }

        void DrawOptimal()
        {
        }

        public void Rotate(Vector3 axis, float angle)
        {
            // Turning the axis by the current rotation makes it relative to the model's present
            // orientation. With Rotation at identity, axis Y and angle π/2, Rotation becomes a
            // quarter turn about Y.
            axis = Vector3.Transform(axis, Rotation);
            Rotation = Rotation * Matrix.CreateFromAxisAngle(axis, angle);
        }
    }
}
