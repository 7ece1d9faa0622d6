/*
 * Draws a scaled dome model centred on the camera as the sky, and advances a slow time value that
 * the custom shader uses for drifting clouds. LoadContent must run before Draw because it loads
 * the effect, model and cloud map and caches the bone transforms. Update accumulates the time, and
 * Draw chooses the built-in lighting path or the SkyDome technique according to
 * GlobalValues.PSOptimal.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Tetris_Trial {
	/// <summary>
	/// This is a game component that implements IUpdateable.
	/// </summary>
	internal class SkyBox : DrawableGameComponent {		
		private Effect effect;

		// The skybox model
		private Model skyDome;

		// All the bone transforms
		private Matrix[] boneTransforms;

		// The skybox texture
		private Texture2D[] skyDomeTextures;
		
		// for cloud map
		private Texture2D cloudMap;

		/// <summary>
		/// Shader time in slow units: each second of game time adds 1/50, so it reaches 1.0 after
		/// 50 seconds, and it is never reset.
		/// </summary>
		private float mytime;
				public int CloudIndex;

		// User controlled level of scaling
		public Vector3 scale = new Vector3(31.0f);
		public SkyBox(Game game) : base(game) {
			CloudIndex = 0;
		}
		
		/// <summary>
		/// Allows the game component to perform any initialization it needs to before starting
		/// to run.  This is where it can query for any required services and load content.
		/// </summary>
		public override void Initialize() {
			
			base.Initialize();
		}
		protected override void LoadContent() {
			effect = Game.Content.Load<Effect>("effects/MyEffect");
			skyDome = Game.Content.Load<Model>("models/skydome");
			cloudMap = Game.Content.Load<Texture2D>("textures/clouds/sky3");
						// Only the first part of the first mesh is given the custom effect.
						if (GlobalValues.PSOptimal) {
				skyDome.Meshes[0].MeshParts[0].Effect = effect;
			}
			// Absolute bone transforms are computed once here and reused by every draw.
			boneTransforms = new Matrix[skyDome.Bones.Count];
			skyDome.CopyAbsoluteBoneTransformsTo(boneTransforms);

			base.LoadContent();
		}
		/// <summary>
		/// Allows the game component to update itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override void Update(GameTime gameTime) {
						mytime += (float) gameTime.ElapsedGameTime.TotalSeconds / 50.0f;
			base.Update(gameTime);
		}
		public override void Draw(GameTime gameTime) {
			// Outside of play nothing is drawn, not even base.Draw.
			if (!GlobalValues.GamePlaying) {
				return;
			}
			// Culling is off so the dome's faces show from the camera inside it whichever way they
			// wind; counter-clockwise culling is restored after the dome is drawn.
			Game.GraphicsDevice.RenderState.CullMode = CullMode.None;
			drawDome();

			Game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
			base.Draw(gameTime);
		}

		private void drawDome() {
			// Scaled by 31 on each axis, then moved to the camera position lowered by 1500, so the
			// dome travels with the camera but never turns with it; a camera at (0, 200, 0) puts
			// the dome origin at (0, -1300, 0).
			Matrix world = Matrix.CreateScale(scale)* Matrix.CreateTranslation(Camera.CameraPosition - new Vector3(0, 1500, 0));

			if (!GlobalValues.PSOptimal) {
				foreach (ModelMesh mesh in skyDome.Meshes) {
					foreach (BasicEffect effect in mesh.Effects) {
						effect.World = boneTransforms[mesh.ParentBone.Index]* world;
						effect.View = Camera.View;
						effect.Projection = Camera.Projection;
						effect.EnableDefaultLighting();
					}
					mesh.Draw();
				}
			}
			else {
				foreach (ModelMesh mesh in skyDome.Meshes) {
					// Render the skybox with the sky texture
					foreach (Effect currentEffect in mesh.Effects) {
						Matrix worldMatrix = boneTransforms[mesh.ParentBone.Index] * world;
						currentEffect.CurrentTechnique = currentEffect.Techniques["SkyDome"];
						currentEffect.Parameters["xWorld"].SetValue(worldMatrix);
						currentEffect.Parameters["xView"].SetValue(Camera.View);
						currentEffect.Parameters["xProjection"].SetValue(Camera.Projection);
						currentEffect.Parameters["xTexture0"].SetValue(cloudMap);
						currentEffect.Parameters["xTime"].SetValue(mytime);
					}
					mesh.Draw();
				}
			}
		}
	}
}
