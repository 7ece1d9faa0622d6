/*
 * Sets up a smoke effect on the base particle system. It fixes the smoke texture, the particle
 * count, a ten-second lifetime and ranges for speed, spin and size.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Tetris_Trial
{
    class SmokePlumeParticleSystem : ParticleSystem
    {
        public SmokePlumeParticleSystem(Game game, ContentManager content): base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "textures/smoke";

            settings.MaxParticles = 1200;

            settings.Duration = TimeSpan.FromSeconds(10);

            settings.MinHorizontalVelocity = 15f;
            settings.MaxHorizontalVelocity = 22;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10f;

            // Set constant acceleration for the smoke.
            settings.Gravity = new Vector3(-20, -5f, 0);

            settings.EndVelocity = .75f;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 5;
            settings.MaxStartSize = 10;

            // Particles grow from 5–10 to 50–200, so the smoke spreads as it ages.
            settings.MinEndSize = 50;
            settings.MaxEndSize = 200;
        }
    }
}
