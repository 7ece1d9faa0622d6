/*
 * The base of the particle effects: a subclass fills the settings, and the texture that they name is
 * loaded with the content.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Tetris_Trial
{
    public class ParticleSettings
    {
        public string TextureName;
        public int MaxParticles;
        public TimeSpan Duration;
        public float MinHorizontalVelocity, MaxHorizontalVelocity;
        public float MinVerticalVelocity, MaxVerticalVelocity;
        public Vector3 Gravity;
        public float EndVelocity;
        public float MinRotateSpeed, MaxRotateSpeed;
        public float MinStartSize, MaxStartSize;
        public float MinEndSize, MaxEndSize;
    }

    public abstract class ParticleSystem : DrawableGameComponent
    {
        /// <summary>
        /// One settings object lasts the system's lifetime: InitializeSettings fills it in place,
        /// and LoadContent then reads it.
        /// </summary>
        ParticleSettings settings = new ParticleSettings();
        ContentManager content;
        protected Texture2D texture;

        /// <summary>
        /// LoadContent loads the texture through the content manager given here, which need not be
        /// the game's own.
        /// </summary>
        protected ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            this.content = content;
        }

        public override void Initialize()
        {
            // Settings are filled before base.Initialize because DrawableGameComponent's
            // Initialize calls LoadContent, which reads TextureName. In the other order, the
            // texture would be loaded before any name is set.
            InitializeSettings(settings);
            base.Initialize();
        }

        protected abstract void InitializeSettings(ParticleSettings settings);

        protected override void LoadContent()
        {
            texture = content.Load<Texture2D>(settings.TextureName);
            base.LoadContent();
        }
    }
}
