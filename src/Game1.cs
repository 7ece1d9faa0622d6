/*
 * The game: the sky and the 3D menu at the start, and the changeover between the menu and a level that
 * the components ask for through GlobalValues' flags. While a level plays it draws the HUD: the level's
 * text, the score and the bonus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Tetris_Trial
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont hudFont;
        SkyBox skyBox;
        NavigationMenu menu;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
        }

        protected override void Initialize()
        {
            GlobalValues.aspect = GraphicsDevice.Viewport.Width / (float)GraphicsDevice.Viewport.Height;
            skyBox = new SkyBox(this);
            Components.Add(skyBox);
            menu = new NavigationMenu(this);
            Components.Add(menu);
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            hudFont = Content.Load<SpriteFont>("fonts/font1");
        }

        protected override void Update(GameTime gameTime)
        {
            // The menu asks for a level.
            if (GlobalValues.AddComponents)
            {
                GlobalValues.AddComponents = false;
                Components.Remove(menu);
                Components.Add(new BrickBase(this, GlobalValues.currentLevel));
            }
            // The level asks to go back to the menu: the level and all that it added go.
            if (GlobalValues.RemoveComponents)
            {
                GlobalValues.RemoveComponents = false;
                foreach (GameComponent component in Components.Where(c => c != skyBox).ToList())
                {
                    Components.Remove(component);
                }
                GlobalValues.GamePlaying = false;
                GlobalValues.ChangeLevel = false;
                MediaPlayer.Stop();
                Components.Add(menu);
            }
            // The end screen or the menu's Scores item asks for the online scores.
            if (GlobalValues.ShowUploading)
            {
                GlobalValues.ShowUploading = false;
                using (UploadForm upload = new UploadForm())
                {
                    upload.ShowDialog();
                }
                GlobalValues.getScores = false;
                GlobalValues.updateScores = false;
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
            if (GlobalValues.GamePlaying && Components.OfType<BrickBase>().Any())
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.DrawString(hudFont, GlobalValues.debugString, new Vector2(20, 20), Color.White);
                spriteBatch.DrawString(hudFont, "Score : " + GlobalValues.CurrentScore, new Vector2(20, GraphicsDevice.Viewport.Height - 60), Color.White);
                spriteBatch.DrawString(hudFont, "Bonus : " + GlobalValues.Bonus, new Vector2(20, GraphicsDevice.Viewport.Height - 30), Color.White);
                spriteBatch.End();
            }
        }
    }
}
