/*
 * Runs the title screen. An intro video plays first; then three 3D menu models sit at fixed
 * positions, and the camera glides between them as the player presses left and right, with a text
 * sub-menu drawn over the top. Update polls the keyboard, and GetKeys turns key presses into
 * Index, SubIndex, the state flags and a target camera. Update then eases the camera toward that
 * target and passes view, projection and transforms to each model. Draw picks one screen from the
 * flags: the video, a one-frame loading screen, the instruction pages or the menu. Choosing a mode
 * leads through two instruction pages before GlobalValues loads the level.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Scurvy.Media;
using Microsoft.Xna.Framework.Audio;

#endregion

namespace Tetris_Trial
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    internal class NavigationMenu : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// One model per top-level entry, in the same order as Index: 0 play, 1 exit, 2 scores.
        /// Their positions and rotations come from the position and Rotation arrays at the same
        /// index.
        /// </summary>
        MyModelClass[] models;

        Model model;
        Effect effect;
        Matrix[] boneTransforms;

        Texture2D NormalMap;
        Texture2D[] DiffuseMap;
        Matrix view;
        Matrix projection;
        float mytimer;
        KeyboardState currentState;
        KeyboardState previousState;
        GamePadState GamePadPrevious, GamePadCurrent;
        /// <summary>
        /// The Desired values are targets set in GetKeys; Update moves cameraPosition and lookAt
        /// part of the way toward them on every frame.
        /// </summary>
        Vector3 cameraPosition, DesiredCameraPosition;
        Vector3 lookAt, DesiredlookAt;
        Vector3[] position = new Vector3[3];
        Matrix[] Rotation = new Matrix[3];

        /// <summary>
        /// Index selects the model and its text list and wraps within 0 to 2 in GetKeys. SubIndex
        /// selects the row in that list and is wrapped only in DrawMenuText, so between a key press
        /// and the next Draw it can be one step out of range.
        /// </summary>
        int Index, SubIndex;
        Song NavigationSong;

        SpriteBatch spriteBatch;
        SpriteFont spriteFont;
        Texture2D Scroll, redCharpment;

        string[] PlayText, ExitText, ScoresText;
        float xscale, yscale;
        bool MenuSelected, ShowStartMenu;
        /// <summary>
        /// MenuTex is swapped by reference to MenuTexMarathon or MenuTexTimed when a mode is
        /// chosen; DrawStartMenuScreens only reads from it.
        /// </summary>
        Texture2D[] MenuTex = new Texture2D[2];
        Texture2D[] MenuTexMarathon = new Texture2D[2];
        Texture2D[] MenuTexTimed = new Texture2D[2];
        /// <summary>
        /// 0 while no start page is showing, 1 or 2 while an instruction page is on screen. Going
        /// above 2 starts the level and going down to 0 returns to the menu.
        /// </summary>
        int StartMenuPages;
        bool LoadingLevel;
        /// <summary>
        /// Set by the first Draw after the video stops, so the video frame is not drawn again after
        /// that.
        /// </summary>
        bool IntroPlayed;
        Video vid;
        SoundEffect toneCross;
        public NavigationMenu(Game game)
            : base(game)
        {
            lookAt = Vector3.Zero;
            models = new MyModelClass[3];
            models[0] = new MyModelClass(Game, "models/play", "effects/ColorGlowBumpReflect", "textures/rustyMetal1", null, "textures/rustyMetal1_n");
            models[1] = new MyModelClass(Game, "models/exit", "effects/ColorGlowBumpReflect", "textures/rustyMetal1", null, "textures/rustyMetal1_n");
            models[2] = new MyModelClass(Game, "models/scores", "effects/ColorGlowBumpReflect", "textures/rustyMetal1", null, "textures/rustyMetal1_n");
            // These components stay in Game.Components only until LoadContent removes them; after
            // that, this class sets their properties in Update and draws them itself.
            Game.Components.Add(models[0]);
            Game.Components.Add(models[1]);
            Game.Components.Add(models[2]);
        }

        /// <summary>
        /// Allows the game component to perform any initialization it needs to before starting
        /// to run.  This is where it can query for any required services and load content.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            cameraPosition = new Vector3(0, 100, -1000f);
            lookAt = new Vector3(0, 100, 0);
            DesiredCameraPosition = new Vector3(0, 100, -1000f);
            DesiredlookAt = new Vector3(0, 100, 0);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            effect = Game.Content.Load<Effect>("effects/MyEffect");

            MenuTex = new Texture2D[2];

            MenuTexMarathon[0] = Game.Content.Load<Texture2D>("textures/pages/instructions1");
            MenuTexMarathon[1] = Game.Content.Load<Texture2D>("textures/pages/navigate");

            MenuTexTimed[0] = Game.Content.Load<Texture2D>("textures/pages/instructions2");
            MenuTexTimed[1] = MenuTexMarathon[1];

            NormalMap = Game.Content.Load<Texture2D>("textures/rustymetal1_n");

            NavigationSong = Game.Content.Load<Song>("sounds/dalbenex2");
            spriteFont = Game.Content.Load<SpriteFont>("Fonts/menuFont");
            //Load Vectors Here

            position[0] = new Vector3(0f, 50f, 0f);
            position[1] = new Vector3(-250f, 250f, -750f);
            position[2] = new Vector3(150f, -250f, -1500f);

            Rotation[0] = Matrix.Identity;
            Rotation[1] = Matrix.CreateRotationY(MathHelper.ToRadians(-45));
            Rotation[2] = Matrix.CreateRotationY(MathHelper.ToRadians(30));

            // A 45 degree field of view with a far plane of 4000 covers the farthest model, which
            // is 1500 units deep. Update rebuilds this matrix every frame from
            // GlobalValues.aspect.
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), GlobalValues.aspect, 0.1f, 4000);

            view = Matrix.CreateLookAt(cameraPosition, lookAt, Vector3.Up);
            // Update restarts NavigationSong whenever the player is not playing, and repeat mode
            // keeps it looping in between.
            MediaPlayer.IsRepeating = true;

            Loadvars();
            base.LoadContent();

            toneCross = Game.Content.Load<SoundEffect>("sounds/tonecross");
            // From here on the models are drawn only through DrawModel, inside this component's
            // Draw.
            Game.Components.Remove(models[0]);
            Game.Components.Remove(models[1]);
            Game.Components.Remove(models[2]);
            var cm = new VideoContentManager(Game.Services);
            vid = cm.Load<Video>(@"content/vid/LogoWipe");
            // The video plays once. Update and Draw test IsPlaying to decide when the menu takes
            // over, and the tone is started at the same moment as the video.
            vid.Loop = false;
            toneCross.Play();
            vid.Play();
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // While the intro plays, input, the camera and the models are all left untouched.
            if (vid.IsPlaying)
            {
                vid.Update();
                return;
            }
            if (MediaPlayer.State != MediaState.Playing)
            {
                MediaPlayer.Play(NavigationSong);
            }
            currentState = Keyboard.GetState();
            GamePadCurrent = GamePad.GetState(PlayerIndex.One);
            // GetKeys compares currentState with previousState to detect new presses, so
            // previousState must be updated only after this call.
            GetKeys();

            // Each frame the position covers 2.5% of the remaining distance and lookAt covers 10%.
            // Example: 1000 units from the target, the camera is 975 away after one frame, so it
            // slows as it arrives and the view direction settles before the camera does.
            cameraPosition = Vector3.Lerp(cameraPosition, DesiredCameraPosition, 0.025f);
            lookAt = Vector3.Lerp(lookAt, DesiredlookAt, 0.1f);

            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), GlobalValues.aspect, 0.1f, 4000);

            view = Matrix.CreateLookAt(cameraPosition, lookAt, Vector3.Up);


            previousState = currentState;
            GamePadPrevious = GamePadCurrent;

            for (int i = 0; i < models.Length; i++)
            {
                // The light follows the camera. vp is the combined view-projection for that
                // model's effect, and Scale, Rotation and Position are set again every frame from
                // the fixed arrays.
                models[i].LightPosition = cameraPosition;
                models[i].CamPos = cameraPosition;
                models[i].vp = view * projection;

                models[i].Scale = Vector3.One;
                models[i].Rotation = Rotation[i];
                models[i].Position = position[i];
                Camera.View = view;
                Camera.Projection = projection;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Allows the game component to draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            Game.GraphicsDevice.Clear(Color.Black);
            // The video frame is drawn centred for a 640 by 360 image, since the offsets are half
            // of each size.
            if (vid.IsPlaying && !IntroPlayed)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.SaveState);

                spriteBatch.Draw(vid.CurrentTexture, new Vector2(GraphicsDevice.Viewport.Width / 2f - 320f, GraphicsDevice.Viewport.Height / 2f - 180f), Color.White);
                spriteBatch.End();
                return;
            }
            IntroPlayed = true;
            // A level chosen in Update loads here, so its loading text is drawn on this frame.
            if (LoadingLevel)
            {
                LoadingLevel = false;
                LoadLevel();
                return;
            }
            // The start pages replace the whole menu, so neither the models nor the menu text are
            // drawn while they show.
            if (ShowStartMenu)
            {
                DrawStartMenuScreens();
                return;
            }
            DrawMenuText();
            // Culling is turned off for the models and then restored to counter-clockwise, so that
            // later draws get the usual setting back.
            Game.GraphicsDevice.RenderState.CullMode = CullMode.None;
           
            for (int i = 0; i < models.Length; i++)
            {
                DrawModel(gameTime, i);
                
            }
            Game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws the model
        /// </summary>
        private void DrawModel(GameTime gameTime, int myIndex)
        {
            models[myIndex].Draw(gameTime);
        }

        private void DrawMenuText()
        {
            // The font is drawn 1.5 times larger than the screen-derived scale only inside this
            // method; the values are restored at the end so LoadLevel keeps the unscaled size.
            float originalXscale = xscale;
            float originalYscale = yscale;
            xscale = xscale * 1.5f;
            yscale = yscale * 1.5f;

            switch (Index)
            {
                case 0:
                    // Up and Down wrap here: going up from row 0 goes to the last row, and going
                    // down past the last row returns to 0. With two play entries, SubIndex -1
                    // becomes 1.
                    if (SubIndex < 0)
                    {
                        SubIndex = PlayText.Length - 1;
                    }
                    if (SubIndex > PlayText.Length - 1)
                    {
                        SubIndex = 0;
                    }

                    for (int i = 0; i < PlayText.Length; i++)
                    {

                        Color col = Color.White;

                        if (i == SubIndex)
                        {
                            col = Color.Red;
                        }
                         spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.SaveState);
                        // Rows are spaced by the scaled text height, so the play entries sit one
                        // under the other. Each string is centred horizontally by its own measured
                        // width.
                        spriteBatch.DrawString(spriteFont, PlayText[i], new Vector2(((GraphicsDevice.Viewport.Width / 2) - (spriteFont.MeasureString(PlayText[i]).X / 2.0f * xscale)), 10 + i * (spriteFont.MeasureString(PlayText[i]).Y * yscale)), col, 0f, Vector2.Zero, new Vector2(xscale, yscale), SpriteEffects.None, 0);
                        
                        spriteBatch.End();
                    }

                    break;
                case 1:
                    if (SubIndex < 0)
                    {
                        SubIndex = ExitText.Length - 1;
                    }
                    if (SubIndex > ExitText.Length - 1)
                    {
                        SubIndex = 0;
                    }
                    for (int i = 0; i < ExitText.Length; i++)
                    {
                        Color col = Color.White;

                        if (i == SubIndex)
                        {
                            col = Color.Red;
                        }
                         spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.SaveState);
                        // Same layout as the play list: each row is centred by its own width and
                        // placed one scaled line height below the previous one, starting 10 pixels
                        // from the top.
                        spriteBatch.DrawString(spriteFont, ExitText[i], new Vector2(((GraphicsDevice.Viewport.Width / 2) - (spriteFont.MeasureString(ExitText[i]).X / 2.0f * xscale)), (i * yscale * spriteFont.MeasureString(ExitText[i]).Y + 10)), col, 0f, Vector2.Zero, new Vector2(xscale, yscale), SpriteEffects.None, 0);
                        spriteBatch.End();
                    }
                    break;
                case 2:
                    if (SubIndex < 0)
                    {
                        SubIndex = ScoresText.Length - 1;
                    }
                    if (SubIndex > ScoresText.Length - 1)
                    {
                        SubIndex = 0;
                    }
                    for (int i = 0; i < ScoresText.Length; i++)
                    {
                        Color col = Color.White;

                        if (i == SubIndex)
                        {
                            col = Color.Red;
                        }
                         spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.SaveState);
                        spriteBatch.DrawString(spriteFont, ScoresText[i], new Vector2(((GraphicsDevice.Viewport.Width / 2) - (spriteFont.MeasureString(ScoresText[i]).X / 2.0f * xscale)), (i * yscale * spriteFont.MeasureString(ScoresText[i]).Y + 10)), col, 0f, Vector2.Zero, new Vector2(xscale, yscale), SpriteEffects.None, 0);
                        spriteBatch.End();
                    }
                    break;
            }
            yscale = originalYscale;
            xscale = originalXscale;
        }

        void GetKeys()
        {
            #region KeyboardStuff
            // Left moves to the next index and Right to the previous one. Both reset SubIndex so
            // the new list starts at its first row.
            if (currentState.IsKeyDown(Keys.Left) && previousState.IsKeyUp(Keys.Left))
            {
                Index++;
                SubIndex = 0;
            }
            if (currentState.IsKeyDown(Keys.Right) && previousState.IsKeyUp(Keys.Right))
            {
                Index--;
                SubIndex = 0;
            }
            if (currentState.IsKeyDown(Keys.Up) && previousState.IsKeyUp(Keys.Up))
            {
                SubIndex--;
            }
            if (currentState.IsKeyDown(Keys.Down) && previousState.IsKeyUp(Keys.Down))
            {
                SubIndex++;
            }
            // Enter is checked as held rather than as a new press; MenuSelected is what stops it
            // from acting again on the following frames.
            if (currentState.IsKeyDown(Keys.Enter) && !MenuSelected)
            {
                // Choosing scores only sets the GlobalValues flags. StartMenuPages stays at 0, so
                // the check below clears MenuSelected in this same call.
                if (Index == 2 && SubIndex == 0)
                {
                    GlobalValues.getScores = true;
                    GlobalValues.ShowUploading = true;
                }
                if (Index == 1 && SubIndex == 0)
                {
                    Game.Exit();
                }
                // Both play rows open page 1 of the start pages and set GameMode: 0 uses the
                // Marathon pages and 1 uses the Timed pages. LoadLevel later reads GameMode to
                // pick the level loader.
                if (Index == 0)
                {
                    if (SubIndex == 0)
                    {
                        ShowStartMenu = true;
                        StartMenuPages = 1;
                        GlobalValues.GamePlaying = true;
                        GlobalValues.GameMode = 0;
                        MenuTex = MenuTexMarathon;
                    }
                    if (SubIndex == 1)
                    {
                        ShowStartMenu = true;
                        StartMenuPages = 1;
                        GlobalValues.GamePlaying = true;
                        GlobalValues.GameMode = 1;
                        MenuTex = MenuTexTimed;
                    }
                }
                MenuSelected = true;
            }

            if (MenuSelected)
            {
                // A and B turn the instruction pages only while they are showing; these checks
                // also run in the same call that set MenuSelected.
                if (currentState.IsKeyDown(Keys.A) && previousState.IsKeyUp(Keys.A) && ShowStartMenu)
                {
                    StartMenuPages++;
                }
                if (currentState.IsKeyDown(Keys.B) && previousState.IsKeyUp(Keys.B) && ShowStartMenu)
                {
                    StartMenuPages--;
                }
                if (StartMenuPages == 0)
                {
                    ShowStartMenu = false;
                    MenuSelected = false;
                }
                // Turning past page 2 hides the pages and sets LoadingLevel. Draw then loads the
                // level on the next frame and resets the flag.
                if (StartMenuPages > 2 && Index != 2)
                {
                    ShowStartMenu = false;
                    MenuSelected = false;
                    StartMenuPages = 0;
                    LoadingLevel = true;
                }
            }
            #endregion

            if (Index > 2)
            {
                Index = 0;
            }
            if (Index < 0)
            {
                Index = 2;
            }

            // The camera target sits behind and slightly below the selected model, measured in
            // that model's own rotated frame, and it looks at a point 50 units above the model.
            // For Index 0, with identity rotation, the camera goes to (0, 30, 450) and looks at
            // (0, 100, 0).
            DesiredCameraPosition = position[Index] - Vector3.Transform(new Vector3(0f, 20f, -450f), Rotation[Index]);
            DesiredlookAt = position[Index] + Vector3.Transform(new Vector3(0f, 50f, 0f), Rotation[Index]);
        }

        void Loadvars()
        {
                // The scales follow the display mode relative to a 1200 by 800 reference, so at
                // that size both equal 1.
                yscale=  Game.GraphicsDevice.DisplayMode.Width / 1200f;
                xscale = Game.GraphicsDevice.DisplayMode.Height / 800f;
              
            // The length of each array sets how many rows that entry has and where SubIndex wraps
            // in DrawMenuText.
            PlayText = new string[2];
            PlayText[0] = "Marathon Mode";
            PlayText[1] = "Timed Mode";

            ExitText = new string[1];
            ExitText[0] = "Are You Sure?";

            ScoresText = new string[1];
            ScoresText[0] = "Requires Internet Connection";
        }

        void LoadLevel()
        {

            string str = "Loading";

            // This is called from Draw, so the text is shown on the frame before the level loads.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.SaveState);
            spriteBatch.DrawString(spriteFont, str, new Vector2(GraphicsDevice.Viewport.Width / 2 - spriteFont.MeasureString(str).X / 2.0f * xscale, (GraphicsDevice.Viewport.Height / 2 - spriteFont.MeasureString(str).Y / 2.0f * yscale)), Color.White, 0f, Vector2.Zero, new Vector2(xscale, yscale), SpriteEffects.None, 0);
            spriteBatch.End();
            // GameMode is 0 or 1 as set in GetKeys, so exactly one loader runs, starting at level
            // 1. The song is then stopped so the level can play its own audio.
            if (GlobalValues.GameMode == 0)
                GlobalValues.LoadLevel(1);
            if (GlobalValues.GameMode == 1)
                GlobalValues.LoadTimedLevel(1);
            GlobalValues.AddComponents = true;
            MediaPlayer.Stop();
        }
        void DrawStartMenuScreens()
        {
            // Valid only for StartMenuPages 1 or 2. GetKeys makes sure this is only called in that
            // range, because ShowStartMenu is cleared at 0 and above 2.
            Texture2D tex = MenuTex[StartMenuPages - 1];

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            // The page is centred using its pixel size at scale 1, with integer halves of the
            // viewport and texture sizes.
            spriteBatch.Draw(tex, new Vector2(GraphicsDevice.Viewport.Width / 2 - tex.Width / 2, GraphicsDevice.Viewport.Height / 2 - tex.Height / 2), null, Color.White, 0.0f, new Vector2(0f, 0f), 1, SpriteEffects.None, 0);

            spriteBatch.End();
        }

    }
}
