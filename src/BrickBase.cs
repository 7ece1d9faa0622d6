/*
 * Runs one game of a falling-brick puzzle on a grid of 16 columns by 30 rows. Each piece is one or
 * two BlockInstance dominoes, and every half of every domino is drawn with one shared pair of
 * models; pieces are moved by keyboard or game pad, settled into the row occupancy tables, and
 * cleared row by row for score. Update sends each frame through one mode: end-of-game prompts,
 * pause menu, level change, edge-limit notice, or normal play. Each mode detects presses by
 * comparing this frame's input with the state stored at its end. In normal play the order matters:
 * input changes desired positions, AdjustBB and AdjustRows recompute each half's column, row and
 * landing height, and CheckSettleable locks the piece in, which leads on to row checks, scoring,
 * game end and the next piece. Score, level, timing and mode flags live in GlobalValues and are
 * shared with the rest of the program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Tetris_Trial
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class BrickBase : DrawableGameComponent
    {
        #region class members

        Model[] models;
        Model model;
        Effect effect;
        
        Matrix[] boneTransforms;

        /// <summary>
        /// Blocks that have settled. The list is static, so it can be reached without an instance.
        /// The constructor and LoadContent create it, and ResetRows replaces it with the blocks
        /// that survive a row clear.
        /// </summary>
        public static List<BlockInstance> blockInstance;
        /// <summary>
        /// Blocks of the piece now falling: one or two BlockInstances that move, turn and settle
        /// together. After each settle it is replaced by an empty list and refilled by
        /// SelectNextBrick, unless the game has ended.
        /// </summary>
        public static List<BlockInstance> MyActiveBlocks;
        List<MyBB> boundingboxes;
        Matrix view;
        Matrix projection;
        Vector3 cameraPos = new Vector3(0, 200, -1000);
        Random BrickTypeRnd = new Random();
        Texture2D[] MyBrickTextures = new Texture2D[8];

        float mytimer = 0;

        KeyboardState currentState, previousState;
        GamePadState GamePadPrevious, GamePadCurrent;

        Random BrickGen = new Random();
        /// <summary>
        /// Sixteen columns, index 0 to 15, whose boxes decide each half's column. Index 0 lies at
        /// the negative X side, and the Right key moves a piece toward lower indices.
        /// </summary>
        GlobalValues.Collumn[] MyCollumns = new GlobalValues.Collumn[16];
        /// <summary>
        /// Thirty rows stacked upward from Y 32 in steps of 64. OccupiedBlocks in each row holds 1
        /// for a filled column cell and 0 for an empty one.
        /// </summary>
        GlobalValues.Row[] MyRows = new GlobalValues.Row[30];
        int levelNum;
        float desiredHeight = 32;
        string ElementsTxt = "";
        Camera camera;
        ParticleSystem smokePlumeParticles;
        int ToBeChanged = -1;

        Texture2D BumpMap;
        Texture2D AreYouSure;
        Texture2D pausePage;
        Texture2D gradient;
        Texture2D EnterTex;
        Texture2D EscapeTex;
        Texture2D LimitLeft;
        Texture2D LimitRight;

        SpriteBatch spriteBatch;

        AudioEmitter myEmitter = new AudioEmitter();
        AudioListener mylistener = new AudioListener();

        SoundEffect Crashing;
        SoundEffect Exploding;

        /// <summary>
        /// One pair of models draws the whole board: before each draw, Draw moves them to the
        /// position of the half being drawn.
        /// </summary>
        MyModelClass half1;
        MyModelClass half2;
        bool HalfDrawn = false;

        float currentCollumn = 0f;


        /// <summary>
        /// Set false after a row clear and true again at the next settle. While it is false, Update
        /// calls AdjustAfter every frame to rebuild the rows and occupancy of the settled blocks.
        /// </summary>
        bool MyActiveIsActive = true;
        /// <summary>
        /// Set whenever the piece moves sideways or turns, and cleared at the end of each
        /// normal-play frame.
        /// </summary>
        bool ReadjustBB = false;
        int ElementCount = 0;
        bool isRotating = false;
        /// <summary>
        /// Piece type shown in the preview and spawned next, from 1 to 8. It starts at 1, so the
        /// first piece after the opening single block is case 1 of SelectNextBrick.
        /// </summary>
        int NextBrick = 1;

        /// <summary>
        /// Two marker boxes, each one column width outside the board edge, built by LoadLimits.
        /// </summary>
        MyBB[] limits = new MyBB[2];
        /// <summary>
        /// Rises by UnitScore for each cleared row and falls by 1 per frame while positive, so rows
        /// cleared close together score more.
        /// </summary>
        float BonusScore = 0;
        /// <summary>
        /// Set only for the square piece, so that neither rotation key has any effect on it.
        /// </summary>
        bool NeverRotate = false;

        SpriteFont LevelInfoFont;
        Texture2D TransitionScreen;
        string ChangeLevelText = "";
        float elapsedtime = 0;

        private Song song1;
        private Song song2;

        /// <summary>
        /// True while the are-you-sure box is shown in the pause menu or on the end screen.
        /// </summary>
        bool confirm = false;
        /// <summary>
        /// True while the pause screen shows the volume and screen-size readout instead of the
        /// pause page.
        /// </summary>
        bool changeSettings = false;

        /// <summary>
        /// Camera angle saved when Escape starts a pause. The camera spins while paused, and this
        /// value puts it back.
        /// </summary>
        float CamXbeforePause = 0;
        /// <summary>
        /// Once set, Update handles only the end-screen prompts, and SettleAll no longer spawns
        /// pieces.
        /// </summary>
        bool endGame=false;
        /// <summary>
        /// Records which action the pending end-screen confirmation belongs to: true for uploading
        /// the score, false for returning to the menu.
        /// </summary>
        bool uploading = false;
        #endregion


        /// <summary>
        /// Stores the level, builds the camera and the two half models, and lays out columns, rows
        /// and side markers. LoadLimits copies column boxes, so it must follow LoadCollumns. The
        /// half models are registered as components here and removed again in LoadContent; from
        /// then on they are updated and drawn only through this class's explicit calls. The shared
        /// score is reset to 0.
        /// </summary>
        public BrickBase(Game game, int Level)
            : base(game)
        {
            blockInstance = new List<BlockInstance>();

            levelNum = Level;
            camera = new Camera(Game);
            half1 = new MyModelClass(Game, "models/half1_1_1", "effects/ColorGlowBumpReflect", "textures/Blokk1", null, "textures/Blokk1_n");
            half2 = new MyModelClass(Game, "models/half1_1_1", "effects/ColorGlowBumpReflect", "textures/Blokk2", null , "textures/Blokk2_n");
            Game.Components.Add(half1);
            Game.Components.Add(half2);

            LoadCollumns();
            LoadRows();
            LoadLimits();

            GlobalValues.CurrentScore = 0;
        }

        /// <summary>
        /// Allows the game component to perform any initialization it needs to before starting
        /// to run.  This is where it can query for any required services and load content.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // The camera is registered as a game component of its own. This class only reads its
            // static position, view and projection, and RemoveComponents takes it out again when
            // play stops.
            Game.Components.Add(camera);
        }

        /// <summary>
        /// Loads the textures, fonts, sounds and music, and creates the first brick.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            effect = Game.Content.Load<Effect>("effects/MyEffect");
            BumpMap = Game.Content.Load<Texture2D>("textures/brick_n");
            TransitionScreen = Game.Content.Load<Texture2D>("textures/transitionScreen");
            AreYouSure = Game.Content.Load<Texture2D>("buttons/messagebox");
            pausePage = Game.Content.Load<Texture2D>("textures/pages/pauseMenu");
            EnterTex = Game.Content.Load<Texture2D>("buttons/pngs/enter");
            EscapeTex = Game.Content.Load<Texture2D>("buttons/pngs/esc");
            LimitLeft = Game.Content.Load<Texture2D>("textures/pages/limitInstructionsLeft");
            LimitRight = Game.Content.Load<Texture2D>("textures/pages/limitInstructionsRight");
            LevelInfoFont = Game.Content.Load<SpriteFont>("fonts/font1");
            song1 = Game.Content.Load<Song>("sounds/daaa");
            song2 = Game.Content.Load<Song>("sounds/enuff");
            // Preview images 1 to 8 load into slots 0 to 7, which matches the index NextBrick - 1
            // used in DrawNext.
            for (int i = 0; i < MyBrickTextures.Length; ++i)
            {
                MyBrickTextures[i] = Game.Content.Load<Texture2D>("textures/captures/" + Convert.ToString(1 + i));
            }
            Crashing = Game.Content.Load<SoundEffect>("sounds/bricksfall");
            Exploding = Game.Content.Load<SoundEffect>("sounds/explode");

            // Both lists must exist before AddBrick below, which appends the opening piece to
            // MyActiveBlocks.
            MyActiveBlocks = new List<BlockInstance>();
            blockInstance = new List<BlockInstance>();

            smokePlumeParticles = new SmokePlumeParticleSystem(Game, Game.Content);

            base.LoadContent();

            // The opening piece is a single block of type l1 at the origin, the same shape as case
            // 6 of SelectNextBrick. Later pieces follow NextBrick.
            AddBrick(Vector3.Zero, 0, GlobalValues.blockType.l1);

            // From here on the half models receive Update and Draw only from the calls in this
            // class, so they are not also run by the game.
            Game.Components.Remove(half1);
            Game.Components.Remove(half2);

            // The column boxes were registered in LoadCollumns. With them removed, Draw shows only
            // the columns under the falling piece's halves.
            for (int curCol = -8; curCol < 8; curCol++)
            {
                int index = curCol + 8;
                Game.Components.Remove(MyCollumns[index].Limits);
            }
            GlobalValues.debugString = "Current Level : " + GlobalValues.currentLevel + "\nCombos remaining\n" + Convert.ToString(GlobalValues.RequiredCombos);

            // These set shuffle and repeat. Update picks the track to play whenever the player is
            // idle.
            MediaPlayer.IsShuffled = true;
            MediaPlayer.IsRepeating = false;
            MediaPlayer.Volume = GlobalValues.music;

        }


        /// <summary>
        /// Needed to show the model
        /// </summary>
        /// <param name="gameTime">The current game time</param>
        public override void Draw(GameTime gameTime)
        {
            // Once play has stopped, nothing from the board or its overlays is drawn.
            if (!GlobalValues.GamePlaying)
                return;
            // Settled blocks are drawn first. DrawSettledBlock skips any half that a row clear
            // removed.
            foreach (BlockInstance curInstance in blockInstance)
            {
                DrawSettledBlock(gameTime, curInstance);
                HalfDrawn = true;
            }
            // Both halves of every falling block are drawn, whatever their size.
            foreach (BlockInstance curInstance in MyActiveBlocks)
            {
                half1.Position = curInstance.half1Pos;
                half2.Position = curInstance.half2Pos;
                half1.Draw(gameTime);
                half2.Draw(gameTime);
            }
            // The column boxes under each half of the falling piece are drawn, marking the columns
            // it will land in.
            foreach (BlockInstance curBlock in MyActiveBlocks)
            {
                MyCollumns[curBlock.Half1Collumn].Limits.Draw(gameTime);
                MyCollumns[curBlock.Half2Collumn].Limits.Draw(gameTime);
            }

            // Each overlay opens its own sprite batch after the board, so when several flags are
            // set, an overlay drawn later lies above an earlier one.
            if (NextBrick != -1)
            {
                DrawNext();
            }
            if (GlobalValues.ChangeLevel)
                ChangeLevel();
            if (GlobalValues.GamePaused)
                PauseGame();
            if (endGame)
                EndGame();
            if (notifyingLimits)
                DrawLimits();
        }
        /// <summary>
        /// Chooses which picture DrawLimits shows: true after a refused turn at column 0, false
        /// after one at column 15.
        /// </summary>
        bool warnLimitsRight = false;
        /// <summary>
        /// Draws the edge-limit notice while notifyingLimits is set. It combines the continue
        /// prompt, the transition screen and the left or right instruction image, all placed around
        /// the back-buffer centre, with layer depths 0.9 and 0.8 sorted front to back.
        /// </summary>
        private void DrawLimits()
        {
            
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.FrontToBack, SaveStateMode.SaveState);
         
                // The prompt is centred by subtracting half its measured width, and its Y sits 30
                // pixels above the top edge of a centred LimitRight image.
                spriteBatch.DrawString(LevelInfoFont, "Press 'A' to continue", new Vector2(Game.GraphicsDevice.PresentationParameters.BackBufferWidth / 2
                    - LevelInfoFont.MeasureString("Press 'A' to continue").X / 2,
                    Game.GraphicsDevice.PresentationParameters.BackBufferHeight / 2 - (LimitRight.Height / 2+30)), Color.White);
                spriteBatch.Draw(TransitionScreen, new Vector2(0, 0), null, new Color(Color.Black, 1f), 0f, new Vector2(0, 0), 1,
                        SpriteEffects.None, 0.9f);
                
                if (warnLimitsRight)
                {
                    spriteBatch.Draw(LimitRight, new Vector2(Game.GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - LimitRight.Width / 2,
                Game.GraphicsDevice.PresentationParameters.BackBufferHeight / 2 - LimitRight.Height / 2), null,
                        Color.White, 0, new Vector2(0, 0), 1,
                        SpriteEffects.None, 0.8f);
                }
                else
                {
                    spriteBatch.Draw(LimitLeft, new Vector2(Game.GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - LimitLeft.Width / 2,
                Game.GraphicsDevice.PresentationParameters.BackBufferHeight / 2 - LimitLeft.Height / 2), null,
                        Color.White, 0, new Vector2(0, 0), 1,
                        SpriteEffects.None, 0.8f);
                }
            spriteBatch.End();
        }

        /// <summary>
        /// Draws only the halves that are still present. A full block draws both, and a block that
        /// ResetRows reduced to half1 or half2 draws only that half.
        /// </summary>
        private void DrawSettledBlock(GameTime gameTime, BlockInstance anInstance)
        {
            if (anInstance.mysize != BlockInstance.MySize.half2)
            {
                half1.Position = anInstance.half1Pos;
                half1.Draw(gameTime);
            }
            if (anInstance.mysize != BlockInstance.MySize.half1)
            {
                half2.Position = anInstance.half2Pos;
                half2.Draw(gameTime);
            }
        }

        /// <summary>
        /// Draws the next piece's preview at half scale against the right edge of the display mode,
        /// vertically centred. Every piece is placed using the size of the first preview image.
        /// </summary>
        private void DrawNext()
        {
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Texture, SaveStateMode.SaveState);
            spriteBatch.Draw(MyBrickTextures[NextBrick-1], new Vector2(GraphicsDevice.DisplayMode.Width - MyBrickTextures[0].Width, GraphicsDevice.DisplayMode.Height / 2-MyBrickTextures[0].Height/2), null,
                Color.White, 0, Vector2.Zero, new Vector2(.5f), SpriteEffects.None, 0);

            spriteBatch.End();
        }

        /// <summary>
        /// Level-change overlay: ChangeLevelText, prepared by ChangeLevelUpdate, sits 30 pixels
        /// left of the screen centre over the transition screen tinted black at alpha 0.5.
        /// </summary>
        private void ChangeLevel()
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.FrontToBack, SaveStateMode.SaveState);
            spriteBatch.DrawString(LevelInfoFont, ChangeLevelText, new Vector2(GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - 30,
            GraphicsDevice.PresentationParameters.BackBufferHeight / 2), Color.White);
            spriteBatch.Draw(TransitionScreen, new Vector2(0, 0), null, new Color(Color.Black, 0.5f), 0f, new Vector2(0, 0), 1, SpriteEffects.None, 0.9f);
            spriteBatch.End();

        }

        /// <summary>
        /// Pause overlay: the confirmation box while confirm is set, otherwise the pause page or,
        /// with changeSettings, the settings readout. Volumes are shown times 100, so an sfx of 0.5
        /// reads as 50.
        /// </summary>
        private void PauseGame()
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.FrontToBack, SaveStateMode.SaveState);
            spriteBatch.Draw(TransitionScreen, new Vector2(0, 0), null, new Color(Color.Black, 0.5f), 0f, new Vector2(0, 0), 1, SpriteEffects.None, 0.9f);
            if (confirm)
            {
                spriteBatch.Draw(AreYouSure, new Vector2(GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - AreYouSure.Width / 2,
                    GraphicsDevice.PresentationParameters.BackBufferHeight / 2 - AreYouSure.Height / 2), null, Color.White, 0, new Vector2(0, 0), 1,
                    SpriteEffects.None, 0.7f);
            }

            else
            {
                if (!changeSettings)
                {
                    spriteBatch.Draw(pausePage, new Vector2(GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - pausePage.Width / 2,
                                GraphicsDevice.PresentationParameters.BackBufferHeight / 2 - pausePage.Height / 2), null,
                                Color.White, 0, new Vector2(0, 0), 1,
                                SpriteEffects.None, 0.8f);
                }
                if (changeSettings)
                {
                    spriteBatch.DrawString(LevelInfoFont, "Game Effects Volume : " + (GlobalValues.sfx * 100).ToString(), new Vector2(
                        GraphicsDevice.PresentationParameters.BackBufferWidth * .33f,
                            GraphicsDevice.PresentationParameters.BackBufferHeight * .25f),
                        Color.White);
                    spriteBatch.DrawString(LevelInfoFont, "Game Sound Volume : " + (GlobalValues.music * 100).ToString(), new Vector2(
                        GraphicsDevice.PresentationParameters.BackBufferWidth * .33f,
                            GraphicsDevice.PresentationParameters.BackBufferHeight * .5f),
                        Color.White);
                    spriteBatch.DrawString(LevelInfoFont, "Screen Dimensions : " + GraphicsDevice.PresentationParameters.BackBufferWidth + " X " + GraphicsDevice.PresentationParameters.BackBufferHeight, new Vector2(
                        GraphicsDevice.PresentationParameters.BackBufferWidth * .33f,
                        GraphicsDevice.PresentationParameters.BackBufferHeight * .75f),
                        Color.White);
                }
            }
            spriteBatch.End();
        }

        /// <summary>
        /// End overlay with the final score and the Enter or Backspace choice. In timed mode
        /// (GameMode 1) it also names the failed level, and the confirmation box appears while a
        /// choice waits for Y or N.
        /// </summary>
        private void EndGame()
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.FrontToBack, SaveStateMode.SaveState); 
            spriteBatch.Draw(TransitionScreen, new Vector2(0, 0), null, new Color(Color.Black, 0.5f), 0f, new Vector2(0, 0), 1, SpriteEffects.None, 0.9f);

            spriteBatch.DrawString(LevelInfoFont,"Game Score : "+Convert.ToString(GlobalValues.CurrentScore)+
                "\nDo you want to upload your score?\n"+
                "'ENTER' - Upload Score\n'BACK SPACE - Main Menu'", new Vector2(
                        GraphicsDevice.PresentationParameters.BackBufferWidth * .33f,
                        GraphicsDevice.PresentationParameters.BackBufferHeight * .25f),
                        Color.White);
            if (GlobalValues.GameMode == 1)
            {
                spriteBatch.DrawString(LevelInfoFont, "Level " + GlobalValues.currentLevel + " failed.", new Vector2(
                        GraphicsDevice.PresentationParameters.BackBufferWidth * .33f,
                        GraphicsDevice.PresentationParameters.BackBufferHeight * .5f),
                        Color.White);
            }
            if (confirm)
            {
                spriteBatch.Draw(AreYouSure, new Vector2(GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - AreYouSure.Width / 2,
                    GraphicsDevice.PresentationParameters.BackBufferHeight / 2 - AreYouSure.Height / 2), null, Color.White, 0, new Vector2(0, 0), 1,
                    SpriteEffects.None, 0.7f);
            }
   
            spriteBatch.End();
            
        }

        /// <summary>
        /// 0 until the first track is chosen, then the number of the track to play next.
        /// </summary>
        int mySong = 0;
        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            if (!GlobalValues.GamePlaying)
                return;

            // When no track is playing, the first choice is random (Next(1, 3) returns 1 or 2),
            // and after that songs 1 and 2 alternate.
            if (MediaPlayer.State != MediaState.Playing)
            {
                Random RandSong = new Random();
                if (mySong == 0)
                {
                    mySong = RandSong.Next(1, 3);
                }
                if (mySong == 1)
                {
                    MediaPlayer.Play(song1);
                    mySong = 2;
                }
                else if (mySong == 2)
                {
                    MediaPlayer.Play(song2);
                    mySong = 1;
                }
            }
            // Input is read once per frame. Every branch below copies it into the previous state,
            // so the next frame can tell a fresh press from a held key.
            currentState = Keyboard.GetState();
            GamePadCurrent = GamePad.GetState(PlayerIndex.One);
            // End-of-game mode handles only its prompts. The half models still get camera
            // position, view-projection and light position, so they keep following the camera.
            if (endGame)
            {
                EndGameUpdate();
                previousState = currentState;
                GamePadPrevious = GamePadCurrent;
                half1.CamPos = Camera.CameraPosition;
                half1.vp = Camera.View * Camera.Projection;
                half2.CamPos = Camera.CameraPosition;
                half2.vp = Camera.View * Camera.Projection;
                half1.LightPosition = Camera.CameraPosition;
                half2.LightPosition = Camera.CameraPosition;
                half1.Update(gameTime);
                half2.Update(gameTime);
                return;
            }
            if (GlobalValues.GamePaused)
            {
                 // While paused, the camera turns by 1 each frame. Leaving the pause restores
                 // CamXbeforePause.
                 camera.rotX += 1;
                GamePausedUpdate();
                previousState = currentState;
                GamePadPrevious = GamePadCurrent;
                half1.CamPos = Camera.CameraPosition;
                half1.vp = Camera.View * Camera.Projection;
                half2.CamPos = Camera.CameraPosition;
                half2.vp = Camera.View * Camera.Projection;
                half1.LightPosition = Camera.CameraPosition;
                half2.LightPosition = Camera.CameraPosition;
                half1.Update(gameTime);
                half2.Update(gameTime);
                return;
            }
            // The bonus decays here in every mode except end of game and pause.
            if (BonusScore > 0)
                ResetBonus();
            // Settled blocks are updated before the level-change and limit-notice returns, so they
            // keep updating behind those screens.
            foreach (BlockInstance curInstance in blockInstance)
            {
                curInstance.update(gameTime);
            }

            // After a row clear, the rows and occupancy of settled blocks are rebuilt each frame
            // until the next piece settles.
            if (!MyActiveIsActive)
                AdjustAfter();

            if (GlobalValues.ChangeLevel)
            {
                ChangeLevelUpdate();
                previousState = currentState;
                GamePadPrevious = GamePadCurrent;
                half1.CamPos = Camera.CameraPosition;
                half1.vp = Camera.View * Camera.Projection;
                half2.CamPos = Camera.CameraPosition;
                half2.vp = Camera.View * Camera.Projection;
                half1.LightPosition = Camera.CameraPosition;
                half2.LightPosition = Camera.CameraPosition;
                half1.Update(gameTime);
                half2.Update(gameTime);
                return;
            }

            if (notifyingLimits)
            {
                // The limit notice halts play until A is pressed.
                DrawLimitsUpdate();
                previousState = currentState;
                GamePadPrevious = GamePadCurrent;
                half1.CamPos = Camera.CameraPosition;
                half1.vp = Camera.View * Camera.Projection;
                half2.CamPos = Camera.CameraPosition;
                half2.vp = Camera.View * Camera.Projection;
                half1.LightPosition = Camera.CameraPosition;
                half2.LightPosition = Camera.CameraPosition;
                half1.Update(gameTime);
                half2.Update(gameTime);
                return;
            }
            else
            {

            // Normal-play order: input changes desired positions, the blocks and their column
            // markers update, AdjustBB sets columns from the new boxes, and AdjustRows then uses
            // those columns to set rows and landing heights.
            GetKeys();
            foreach (BlockInstance curBlock in MyActiveBlocks)
            {
                curBlock.update(gameTime);
                MyCollumns[curBlock.Half1Collumn].Limits.Update(gameTime);
                MyCollumns[curBlock.Half2Collumn].Limits.Update(gameTime);
            }

            AdjustBB();
            AdjustRows();
            ReadjustBB = false;
            }
            half1.CamPos = Camera.CameraPosition;
            half1.vp = Camera.View * Camera.Projection;
            half2.CamPos = Camera.CameraPosition;
            half2.vp = Camera.View * Camera.Projection;
            half1.LightPosition = Camera.CameraPosition;
            half2.LightPosition = Camera.CameraPosition;
            // Only this path also passes separate view and projection matrices to half1.
            half1.view = Camera.View;
            half1.proj = Camera.Projection;

            half1.Update(gameTime);
            half2.Update(gameTime);
            previousState = currentState;
            GamePadPrevious = GamePadCurrent;
            // Settling comes after columns and rows are current, because SettleAll writes
            // occupancy from them.
            CheckSettleable();
            if (GlobalValues.GameMode == 1)
            {
                // The countdown runs only in timed mode.
                AdjustElapsedTime(gameTime);
            }
            isRotating = false;
            base.Update(gameTime);
        }

        

        /// <summary>
        /// Spawns the piece that NextBrick names, then draws a new NextBrick from 1 to 8 (Next(1,
        /// 9) never returns 9). Each case adds one or two blocks with offsets in multiples of 32
        /// and a Z rotation of 0 or 90. For example, case 4 puts a flat block at (64, 32) and a
        /// block turned 90 degrees at (-32, 0).
        /// </summary>
        private void SelectNextBrick()
        {
            int brickChoice = NextBrick;
            NextBrick = BrickGen.Next(1, 9);
            // Cleared for every piece and set again only by the square in case 3.
            NeverRotate = false;
            switch (brickChoice)
            {
                case 1:
                    AddBrick(new Vector3(64, 32, 0), 0, GlobalValues.blockType.z1);
                    AddBrick(new Vector3(0, -32, 0), 0, GlobalValues.blockType.z1);
                    break;
                case 2:
                    AddBrick(new Vector3(-64, 32, 0), 0, GlobalValues.blockType.z2);
                    AddBrick(new Vector3(0, -32, 0), 0, GlobalValues.blockType.z2);
                    break;
                case 3:
                    NeverRotate = true;
                    AddBrick(new Vector3(0, 32, 0), 0, GlobalValues.blockType.square);
                    AddBrick(new Vector3(0, -32, 0), 0, GlobalValues.blockType.square);
                    break;
                case 4:
                    AddBrick(new Vector3(64, 32, 0), 0, GlobalValues.blockType.l1);
                    AddBrick(new Vector3(-32, 0, 0), 90, GlobalValues.blockType.l1);
                    break;
                case 5:
                    AddBrick(new Vector3(-64, 32, 0), 0, GlobalValues.blockType.l2);
                    AddBrick(new Vector3(32, 0, 0), 90, GlobalValues.blockType.l2);
                    break;
                case 6:
                    AddBrick(Vector3.Zero, 0, GlobalValues.blockType.l1);
                    break;
                case 7:
                    AddBrick(new Vector3(0, 64, 0), 0, GlobalValues.blockType.l2);
                    AddBrick(new Vector3(32, -32, 0), 90, GlobalValues.blockType.l2);
                    break;
                case 8:
                    AddBrick(new Vector3(0, 64, 0), 0, GlobalValues.blockType.l2);
                    AddBrick(new Vector3(-32, -32, 0), 90, GlobalValues.blockType.l2);
                    break;
            }
                ReadjustBB = true;
        }

        /// <summary>
        /// Builds a full block from a random value of 0, 1 or 2, the given offset, Z angle and
        /// type, gives it three new boxes, and adds it to the falling piece.
        /// </summary>
        private void AddBrick(Vector3 offset, float zRot, GlobalValues.blockType mytype)
        {
            BlockInstance newBlock = new BlockInstance(BrickTypeRnd.Next(0,3), offset, zRot, mytype);
            newBlock.mysize = BlockInstance.MySize.full;
            newBlock.mybb1 = new MyBB(Game);
            newBlock.mybb2 = new MyBB(Game);
            newBlock.mybb = new MyBB(Game);
            MyActiveBlocks.Add(newBlock);

        }

        /// <summary>
        /// Handles play input. Escape, the arrows and the rotation keys act once per press (down
        /// now, up last frame). Down acts every frame it is held and adds 0.1 to each block's
        /// Acceleration each time.
        /// </summary>
        private void GetKeys()
        {
            // Escape here can only start a pause: while paused, Update goes to GamePausedUpdate
            // instead, which ends it.
            if (currentState.IsKeyDown(Keys.Escape) && previousState.IsKeyUp(Keys.Escape))
            {

                GlobalValues.GamePaused = !GlobalValues.GamePaused;
                CamXbeforePause = camera.rotX;
            }

            if (GlobalValues.GamePaused)
                return;

            // Right moves toward lower column indices by lowering X 64, one column width. The move
            // is refused if any half would pass column 0 or if the cell beside it in its own row
            // is filled.
            if ((currentState.IsKeyDown(Keys.Right) && previousState.IsKeyUp(Keys.Right)) ||
                (GamePadCurrent.IsButtonDown(Buttons.DPadRight) && GamePadPrevious.IsButtonUp(Buttons.DPadRight)))
            {
                bool moveRight = true;
                foreach (BlockInstance curBlock in MyActiveBlocks)
                {
                    if (curBlock.Half1Collumn - 1 < 0 || curBlock.Half2Collumn - 1 < 0)
                    {
                        moveRight = false;
                        break;
                    }
                    if (MyRows[curBlock.Half1Row].OccupiedBlocks[curBlock.Half1Collumn - 1] == 1)
                    {
                        moveRight = false;
                        break;
                    }
                    if (MyRows[curBlock.Half2Row].OccupiedBlocks[curBlock.Half2Collumn - 1] == 1)
                    {
                        moveRight = false;
                        break;
                    }
                }
                if (moveRight)
                {
                    foreach (BlockInstance curBlock in MyActiveBlocks)
                    {
                        // All blocks of the piece shift by the same amount, so its shape is kept.
                        curBlock.desiredPosition.X -= 64;
                        ReadjustBB = true;
                    }
                }
            }
            // Left mirrors Right: X rises by 64, and the move is refused past column 15 or into a
            // filled cell.
            if ((currentState.IsKeyDown(Keys.Left) && previousState.IsKeyUp(Keys.Left)) ||
                (GamePadCurrent.IsButtonDown(Buttons.DPadLeft) && GamePadPrevious.IsButtonUp(Buttons.DPadLeft)))
            {
                bool moveLeft = true;
                foreach (BlockInstance curBlock in MyActiveBlocks)
                {
                    if (curBlock.Half1Collumn + 1 > 15 || curBlock.Half2Collumn + 1 > 15)
                    {
                        moveLeft = false;
                        break;
                    }
                    if (MyRows[curBlock.Half1Row].OccupiedBlocks[curBlock.Half1Collumn + 1] == 1)
                    {
                        moveLeft = false;
                        break;
                    }
                    if (MyRows[curBlock.Half2Row].OccupiedBlocks[curBlock.Half2Collumn + 1] == 1)
                    {
                        moveLeft = false;
                        break;
                    }
                }
                if (moveLeft)
                {
                    foreach (BlockInstance curBlock in MyActiveBlocks)
                    {
                        curBlock.desiredPosition.X += 64;
                        ReadjustBB = true;
                    }
                }
            }

            if ((currentState.IsKeyDown(Keys.Down) || GamePadCurrent.IsButtonDown(Buttons.DPadDown)))
            {
                foreach (BlockInstance curBlock in MyActiveBlocks)
                {
                    curBlock.Acceleration += 0.1f;
                }
            }

            // LeftControl or Y turns the piece by -90 degrees about Z and moves it 32 along +X. A
            // half in column 15 refuses the turn, and the first such refusal (tracked in
            // GlobalValues.notifiedLimits) opens the notice with the left-limit picture.
            if ((currentState.IsKeyDown(Keys.LeftControl) && previousState.IsKeyUp(Keys.LeftControl)) ||
                (GamePadCurrent.IsButtonDown(Buttons.Y) && GamePadPrevious.IsButtonUp(Buttons.Y)))
            {
                if (!NeverRotate)
                {
                    bool RotateRight = true;
                    foreach (BlockInstance curBlock in MyActiveBlocks)
                    {

                        if (curBlock.Half1Collumn + 1 > 15 || curBlock.Half2Collumn + 1 > 15)
                        {
                            RotateRight = false;
                            if (!GlobalValues.notifiedLimits)
                            {
                                GlobalValues.notifiedLimits=true;
                                notifyingLimits = true;
                                warnLimitsRight = false;
                                
                            }
                        }
                        else
                        {
                            // ConfirmRotation checks every block of the piece, not only curBlock,
                            // and writes its answer into RotateRight.
                            ConfirmRotation(false, out RotateRight);                            
                        }

                    }
                    // The angle and shift applied here, Z - 90 and X + 32, are the ones
                    // ConfirmRotation(false) tested.
                    if (RotateRight)
                    {
                        foreach (BlockInstance curBlock in MyActiveBlocks)
                        {
                            curBlock.desiredrotation.Z -= 90;
                            curBlock.desiredPosition.X += 32;
                            ReadjustBB = true;
                        }
                    }
                }
            }
            // LeftAlt or B turns by +90 degrees and moves 32 along -X. A half in column 0 refuses
            // the turn and, the first time, opens the notice with the right-limit picture.
            if ((currentState.IsKeyDown(Keys.LeftAlt) && previousState.IsKeyUp(Keys.LeftAlt)) ||
                (GamePadCurrent.IsButtonDown(Buttons.B) && GamePadPrevious.IsButtonUp(Buttons.B)))
            {
                if (!NeverRotate)
                {
                    bool RotateLeft = true;
                    foreach (BlockInstance curBlock in MyActiveBlocks)
                    {
                        if (curBlock.Half1Collumn - 1 < 0 || curBlock.Half2Collumn - 1 < 0)
                        {
                            RotateLeft = false;
                            if (!GlobalValues.notifiedLimits)
                            {
                                GlobalValues.notifiedLimits = true;
                                notifyingLimits = true;
                                warnLimitsRight = true;
                            }
                        }

                        else
                        {
                            ConfirmRotation(true, out RotateLeft);
                        }
                    }

                    if (RotateLeft)
                    {
                        foreach (BlockInstance curBlock in MyActiveBlocks)
                        {
                            curBlock.desiredrotation.Z += 90;
                            curBlock.desiredPosition.X -= 32;
                            ReadjustBB = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests a turn before it is made. For each falling block it works out where both half
        /// centres would lie after the turn and the half-column shift, puts a probe box 4 units
        /// across around each, and sets shift false if a probe is below Y 0, outside every column,
        /// or in a filled cell. Example, with X and Y angles of 0: turning a flat block to Z 90
        /// maps (32, 0, 0) to (0, 32, 0), so the halves sit 32 below and 32 above the centre in one
        /// column. With no falling blocks, shift stays true.
        /// </summary>
        private void ConfirmRotation(bool right, out bool shift)
        {

            shift = true;
            if (right)
            {
                foreach (BlockInstance curBlock in MyActiveBlocks)
                {
                    // The rotation is tested at the target angle (desired Z + 90), and the probe
                    // point is shifted by -32 in X to match the -32 shift applied to
                    // desiredPosition when the rotation happens.
                    Matrix turnedRotation = Matrix.CreateRotationX(MathHelper.ToRadians(curBlock.desiredrotation.X)) *
                        Matrix.CreateRotationY(MathHelper.ToRadians(curBlock.desiredrotation.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(curBlock.desiredrotation.Z + 90));
                    BoundingBox half1Box = new BoundingBox(), half2Box = new BoundingBox();
                    // The height uses the current Position minus TakeAway, while X and Z use the
                    // desired position, so the probe sits where the block is now vertically and
                    // where it is heading horizontally.
                    Vector3 half1Centre = new Vector3(curBlock.mydesiredPosition.X - 32, curBlock.Position.Y - curBlock.TakeAway, curBlock.mydesiredPosition.Z) - Vector3.Transform(new Vector3(32, 0, 0),
                        turnedRotation);
                    Vector3 half2Centre = new Vector3(curBlock.mydesiredPosition.X - 32, curBlock.Position.Y - curBlock.TakeAway, curBlock.mydesiredPosition.Z) + Vector3.Transform(new Vector3(32, 0, 0),
                        turnedRotation);
                    half1Box.Max = half1Centre + new Vector3(2, 2, 2);
                    half1Box.Min = half1Centre - new Vector3(2, 2, 2);
                    half2Box.Max = half2Centre + new Vector3(2, 2, 2);
                    half2Box.Min = half2Centre - new Vector3(2, 2, 2);

                    // -20 marks that no column was found, and the range check below turns it into
                    // a refusal.
                    int Half1Coll = -20, Half2Coll = -20;

                    // A probe below Y 0 would be under the floor; the lowest row and column boxes
                    // start at Y 1.
                    if (half1Box.Max.Y < 0 || half1Box.Min.Y < 0 || half2Box.Max.Y < 0 ||half2Box.Min.Y <0 )
                    {
                        shift = false;
                        return;
                    }
                    // Column boxes are 62 wide and 64 apart, so each probe lies inside at most one
                    // of them.
                    for (int i = 0; i < MyCollumns.Length; i++)
                    {
                        if (MyCollumns[i].Limits.bb.Contains(half1Box) == ContainmentType.Contains)
                        {
                            Half1Coll = i;
                        }

                        if (MyCollumns[i].Limits.bb.Contains(half2Box) == ContainmentType.Contains)
                        {
                            Half2Coll = i;
                        }
                    }
                    if (Half1Coll < 0 || Half2Coll < 0 || Half1Coll > 15 || Half2Coll > 15)
                    {
                        shift = false;
                        return;
                    }
                    // Occupancy is tested only in a row that wholly contains the probe, so a probe
                    // between rows passes this loop.
                    for (int i = 0; i < MyRows.Length; i++)
                    {
                        if (MyRows[i].Limits.bb.Contains(half1Box) == ContainmentType.Contains)
                        {
                            if (MyRows[i].OccupiedBlocks[Half1Coll] == 1)
                            {
                                shift = false;
                                return;
                            }
                        }

                        if (MyRows[i].Limits.bb.Contains(half2Box) == ContainmentType.Contains)
                        {
                            if (MyRows[i].OccupiedBlocks[Half2Coll] == 1)
                            {
                                shift = false;
                                return;
                            }
                        }
                    }
                }
            }
            
            else if (!right)
            {
                foreach (BlockInstance curBlock in MyActiveBlocks)
                {
                    Matrix turnedRotation = Matrix.CreateRotationX(MathHelper.ToRadians(curBlock.desiredrotation.X)) *
                        Matrix.CreateRotationY(MathHelper.ToRadians(curBlock.desiredrotation.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(curBlock.desiredrotation.Z - 90));

                    BoundingBox half1Box = new BoundingBox(), half2Box = new BoundingBox();

                    // Mirror of the right case: the angle is Z - 90 and the probe moves +32, as
                    // GetKeys applies for LeftControl.
                    Vector3 half1Centre = new Vector3(curBlock.mydesiredPosition.X + 32, curBlock.Position.Y - curBlock.TakeAway, curBlock.mydesiredPosition.Z) - Vector3.Transform(new Vector3(32, 0, 0),
                        turnedRotation);
                    Vector3 half2Centre = new Vector3(curBlock.mydesiredPosition.X + 32, curBlock.Position.Y - curBlock.TakeAway, curBlock.mydesiredPosition.Z) + Vector3.Transform(new Vector3(32, 0, 0),
                        turnedRotation);

                    half1Box.Max = half1Centre + new Vector3(2, 2, 2);
                    half1Box.Min = half1Centre - new Vector3(2, 2, 2);
                    half2Box.Max = half2Centre + new Vector3(2, 2, 2);
                    half2Box.Min = half2Centre - new Vector3(2, 2, 2);

                    int Half1Coll = -20, Half2Coll = -20;

                    if (half1Box.Max.Y < 0 || half1Box.Min.Y < 0 || half2Box.Max.Y < 0 || half2Box.Min.Y<0 )
                    {
                        shift = false;
                        return;
                    }
                    for (int i = 0; i < MyCollumns.Length; i++)
                    {
                        if (MyCollumns[i].Limits.bb.Contains(half1Box) == ContainmentType.Contains)
                        {
                            Half1Coll = i;
                        }

                        if (MyCollumns[i].Limits.bb.Contains(half2Box) == ContainmentType.Contains)
                        {
                            Half2Coll = i;
                        }
                    }
                    if (Half1Coll < 0 || Half2Coll < 0 || Half1Coll > 15 || Half2Coll > 15)
                    {
                        shift = false;
                        return;
                    }
                    for (int i = 0; i < MyRows.Length; i++)
                    {
                        if (MyRows[i].Limits.bb.Contains(half1Box) == ContainmentType.Contains)
                        {
                            if (MyRows[i].OccupiedBlocks[Half1Coll] == 1)
                            {
                                shift = false;
                                return;
                            }
                        }

                        if (MyRows[i].Limits.bb.Contains(half2Box) == ContainmentType.Contains)
                        {
                            if (MyRows[i].OccupiedBlocks[Half2Coll] == 1)
                            {
                                shift = false;
                                return;
                            }
                        }
                    }
                }
            }
            // Reached only when every block passed. Update clears isRotating at the end of the
            // frame.
            isRotating = true;
        }

        /// <summary>
        /// For each falling block, records the row of each half and sets finalPosition, the Y that
        /// CheckSettleable stops it at. A row is assigned only when its box wholly contains the
        /// half's box, so while a half straddles two rows it keeps its previous row. Height starts
        /// at 32, the centre of row 0, and stays there whenever either half is in row 0.
        /// </summary>
        private void AdjustRows()
        {
            ElementsTxt = "";
            foreach (BlockInstance curBlock in MyActiveBlocks)
            {
                for (int i = 0; i < MyRows.Length; i++)
                {
                    if (MyRows[i].Limits.bb.Contains(curBlock.bb1) == ContainmentType.Contains)
                    {
                        curBlock.Half1Row = i;
                    }
                    if (MyRows[i].Limits.bb.Contains(curBlock.bb2) == ContainmentType.Contains)
                    {
                        curBlock.Half2Row = i;
                    }

                }
                float height = 32;
                // Side-by-side halves: an empty cell under a half lowers the target to the row
                // below, and a filled cell under a half holds it at that half's own row, provided
                // the previous finalPosition was lower. Example: both halves in row 5, with the
                // cell under half1 empty and the cell under half2 filled. Height becomes 288, then
                // 352 (the centre of row 5), so the block stops in row 5.
                if (curBlock.Half1Row > 0 && curBlock.Half2Row > 0)
                {
                    if (curBlock.Half1Collumn != curBlock.Half2Collumn)
                    {
                        if (MyRows[curBlock.Half1Row - 1].OccupiedBlocks[curBlock.Half1Collumn] == 0 && height < MyRows[curBlock.Half1Row - 1].basePos.Y)
                        {
                            height = MyRows[curBlock.Half1Row - 1].basePos.Y;
                        }
                        if (MyRows[curBlock.Half2Row - 1].OccupiedBlocks[curBlock.Half2Collumn] == 0 && height < MyRows[curBlock.Half2Row - 1].basePos.Y)
                        {
                            height = MyRows[curBlock.Half2Row - 1].basePos.Y;
                        }
                        if (MyRows[curBlock.Half2Row - 1].OccupiedBlocks[curBlock.Half2Collumn] == 1 && curBlock.finalPosition < MyRows[curBlock.Half2Row].basePos.Y)
                        {
                            height = MyRows[curBlock.Half2Row].basePos.Y;
                        }
                        if (MyRows[curBlock.Half1Row - 1].OccupiedBlocks[curBlock.Half1Collumn] == 1 && curBlock.finalPosition < MyRows[curBlock.Half1Row].basePos.Y)
                        {
                            height = MyRows[curBlock.Half1Row].basePos.Y;
                        }
                    }
                    else if (curBlock.Half1Collumn == curBlock.Half2Collumn)
                    {
                        if (curBlock.Half1Row > curBlock.Half2Row)
                        {
                            if (MyRows[curBlock.Half2Row - 1].OccupiedBlocks[curBlock.Half2Collumn] == 0)
                                height = MyRows[curBlock.Half2Row - 1].basePos.Y;
                            else if (MyRows[curBlock.Half2Row - 1].OccupiedBlocks[curBlock.Half2Collumn] == 1)
                                height = MyRows[curBlock.Half2Row].basePos.Y;
                            else
                            {
                                throw (new Exception("Row sio zero, sio 1. namna gani tena"));
                            }
                        }
                        if (curBlock.Half1Row < curBlock.Half2Row)
                        {
                            if (MyRows[curBlock.Half1Row - 1].OccupiedBlocks[curBlock.Half1Collumn] == 0)
                                height = MyRows[curBlock.Half1Row - 1].basePos.Y;
                            else if (MyRows[curBlock.Half1Row - 1].OccupiedBlocks[curBlock.Half1Collumn] == 1)
                                height = MyRows[curBlock.Half1Row].basePos.Y;
                            else
                            {
                                throw (new Exception("TENA : Row sio zero, sio 1. namna gani tena"));
                            }
                        }
                    }
                }
                curBlock.finalPosition = height;
            }
        }


        /// <summary>
        /// Gives each half of each falling block the column whose box wholly contains it. During a
        /// sideways move, a half that straddles two columns keeps its previous column. ElementCount
        /// ends as the number of falling blocks.
        /// </summary>
        private void AdjustBB()
        {
            ElementsTxt = "";
            ElementCount = 0;
            foreach (BlockInstance curBlock in MyActiveBlocks)
            {
                ElementCount++;
                desiredHeight = 32;
                
                for (int i = 0; i < MyCollumns.Length; i++)
                {
                    if (MyCollumns[i].Limits.bb.Contains(curBlock.bb1) == ContainmentType.Contains)
                    {
                        curBlock.Half1Collumn = i;
                    }
                    if (MyCollumns[i].Limits.bb.Contains(curBlock.bb2) == ContainmentType.Contains)
                    {
                        curBlock.Half2Collumn = i;
                    }
                }
            }
        }

        /// <summary>
        /// Settles the piece once either half's centre drops below its block's finalPosition. The
        /// crash sound's emitter is placed 1% of the way from the camera toward the last falling
        /// block. The loop breaks after SettleAll, because SettleAll settles every block of the
        /// piece at once.
        /// </summary>
        private void CheckSettleable()
        {
            foreach (BlockInstance curBlock in MyActiveBlocks)
            {
                float currentHeight = (curBlock.bb1.Max.Y + curBlock.bb1.Min.Y) * 0.5f;
                float currentHeight2 = (curBlock.bb2.Max.Y + curBlock.bb2.Min.Y) * 0.5f;
                if (currentHeight < curBlock.finalPosition || currentHeight2 < curBlock.finalPosition)
                {
                    myEmitter.Position = Camera.CameraPosition+(MyActiveBlocks[MyActiveBlocks.Count-1].Position-Camera.CameraPosition)*0.01f;
                    myEmitter.Up = Vector3.UnitY;
                    mylistener.Position = Camera.CameraPosition;
                    mylistener.Up = Vector3.UnitY;
                    Crashing.Play3D(mylistener, myEmitter,GlobalValues.sfx,GlobalValues.pitch,false);
                    SettleAll();
                    break;

                }
            }
        }

        /// <summary>
        /// Moves every falling block into the settled list, marks its cells, and aims the camera
        /// 200 above the block's Y; the last block processed sets the final camera target.
        /// ConfirmFull must run before MyActiveBlocks is replaced, because it reads the rows of the
        /// blocks just settled. When the game ends, no new piece is spawned.
        /// </summary>
        public void SettleAll()
        {
            foreach (BlockInstance curBlock in MyActiveBlocks)
            {
                blockInstance.Add(curBlock);
                curBlock.IsSettled = true;
                curBlock.IsActive = false;
                Camera.DesiredCameraPosition.Y = curBlock.Position.Y + 200;
                Camera.DesiredLookAt.Y = curBlock.Position.Y + 200;
                MyRows[curBlock.Half1Row].OccupiedBlocks[curBlock.Half1Collumn] = 1;
                MyRows[curBlock.Half2Row].OccupiedBlocks[curBlock.Half2Collumn] = 1;
            }
            ConfirmFull();
            if (!endGame)
            {
                // A new list is needed because the settled list now holds these same block
                // objects.
                MyActiveBlocks = new List<BlockInstance>();

                SelectNextBrick();
            }
        }

        /// <summary>
        /// Checks only the rows touched by the piece just settled, each row once (CheckedRow). Each
        /// full row scores once through UpdateScore and is queued in ResetRow. If any row is full,
        /// the rows are cleared and MyActiveIsActive goes false so AdjustAfter rebuilds the grid.
        /// Otherwise the piece is tested against the top rows, so the game never ends on a settle
        /// that cleared a row.
        /// </summary>
        private void ConfirmFull()
        {
            MyActiveIsActive = true;
            List<int> CheckedRow = new List<int>();
            List<int> ResetRow = new List<int>();
            bool anyRowFull = false;
            foreach (BlockInstance curBlock in MyActiveBlocks)
            {
                if (!CheckedRow.Contains(curBlock.Half1Row))
                {
                    bool rowFull = true;
                    CheckedRow.Add(curBlock.Half1Row);
                    // A row is full only if none of its 16 cells is 0.
                    for (int i = 0; i < MyRows[curBlock.Half1Row].OccupiedBlocks.Length; i++)
                    {
                        if (MyRows[curBlock.Half1Row].OccupiedBlocks[i] == 0)
                        {
                            rowFull = false;
                        }
                    }
                    if (rowFull)
                    {
                        anyRowFull = true;
                        if (!ResetRow.Contains(curBlock.Half1Row))
                        {
                            ResetRow.Add(curBlock.Half1Row);
                        }
                        UpdateScore();
                    }
                }
                if (!CheckedRow.Contains(curBlock.Half2Row))
                {
                    bool rowFull = true;
                    CheckedRow.Add(curBlock.Half2Row);
                    for (int i = 0; i < MyRows[curBlock.Half2Row].OccupiedBlocks.Length; i++)
                    {
                        if (MyRows[curBlock.Half2Row].OccupiedBlocks[i] == 0)
                        {
                            rowFull = false;
                        }
                    }
                    if (rowFull)
                    {
                        anyRowFull = true;
                        if (!ResetRow.Contains(curBlock.Half2Row))
                        {
                            ResetRow.Add(curBlock.Half2Row);
                        }
                        UpdateScore();
                    }
                }
            }
            MyActiveIsActive = true;
            if (anyRowFull)
            {
                ResetRows(ResetRow);
                MyActiveIsActive = false;
            }
            else
            {
                ConfirmGameEnd();
            }
        }

        /// <summary>
        /// Ends the game when a half of the settled piece lies wholly inside row 24 (Y 1537 to
        /// 1599) or row 25. Row 24 is the one LoadRows draws in black.
        /// </summary>
        private void ConfirmGameEnd()
        {
            foreach (BlockInstance curBlock in MyActiveBlocks)
            {
                if (MyRows[24].Limits.bb.Contains(curBlock.bb1) == ContainmentType.Contains ||
                    MyRows[24].Limits.bb.Contains(curBlock.bb2) == ContainmentType.Contains)
                {
                    endGame = true;
                }
                if (MyRows[25].Limits.bb.Contains(curBlock.bb1) == ContainmentType.Contains ||
    MyRows[25].Limits.bb.Contains(curBlock.bb2) == ContainmentType.Contains)
                {
                    endGame = true;
                }
            }
        }
        /// <summary>
        /// Clears the given full rows. Cells of halves in those rows are freed, blocks with both
        /// halves cleared are dropped, full blocks with one half cleared become half blocks, and
        /// untouched blocks stay. Each survivor's TakeAway grows by 64 for every cleared row below
        /// either half; halves in rows 7 and 8 with rows 3 and 5 cleared gain 128. Every row from
        /// the lowest cleared one upward is then emptied, and AdjustAfter refills those rows from
        /// the blocks' boxes in later frames.
        /// </summary>
        private void ResetRows(List<int> Rows)
        {
            List<BlockInstance> newInstances = new List<BlockInstance>();
            MyActiveBlocks = new List<BlockInstance>();
            // Rows is never empty here, because ConfirmFull calls this only when a row was full.
            int lowest = Rows[0];
            foreach (int curRow in Rows)
            {
                if (curRow < lowest)
                {
                    lowest = curRow;
                }
            }
            foreach (BlockInstance curInstance in blockInstance)
            {
                if (Rows.Contains(curInstance.Half1Row) && Rows.Contains(curInstance.Half2Row))
                {
                    MyRows[curInstance.Half1Row].OccupiedBlocks[curInstance.Half1Collumn] = 0;
                    MyRows[curInstance.Half2Row].OccupiedBlocks[curInstance.Half2Collumn] = 0;
                }
                else if (Rows.Contains(curInstance.Half1Row) && !Rows.Contains(curInstance.Half2Row))
                {
                    MyRows[curInstance.Half1Row].OccupiedBlocks[curInstance.Half1Collumn] = 0;
                    if (curInstance.mysize == BlockInstance.MySize.full)
                    {
                        curInstance.mysize = BlockInstance.MySize.half2;
                        newInstances.Add(curInstance);
                    }

                }
                else if (Rows.Contains(curInstance.Half2Row) && !Rows.Contains(curInstance.Half1Row))
                {
                    MyRows[curInstance.Half2Row].OccupiedBlocks[curInstance.Half2Collumn] = 0;
                    if (curInstance.mysize == BlockInstance.MySize.full)
                    {
                        curInstance.mysize = BlockInstance.MySize.half1;
                        newInstances.Add(curInstance);
                    }

                }
                else if (!Rows.Contains(curInstance.Half1Row) && !Rows.Contains(curInstance.Half2Row))
                {
                    newInstances.Add(curInstance);
                }
                for (int i = 0; i < Rows.Count; i++)
                {
                    if (curInstance.Half1Row > Rows[i] || curInstance.Half2Row > Rows[i])
                    {
                        curInstance.TakeAway += 64;
                    }
                }
            }
            for (int i = 0; i < MyRows.Length; i++)
            {
                // i > lowest - 1 means i >= lowest, so rows below the lowest cleared row keep
                // their cells.
                if (i > lowest - 1)
                {
                    MyRows[i].OccupiedBlocks = new double[16];
                }
            }

            // Blocks left out of newInstances are no longer drawn or updated.
            blockInstance = newInstances;
            Exploding.Play3D(mylistener, myEmitter, GlobalValues.sfx, GlobalValues.pitch,  false);

        }

        /// <summary>
        /// Re-derives the row of each settled half and marks a 1 in every row whose box wholly
        /// contains it, using the half's stored column. It never writes 0, so freed cells come only
        /// from ResetRows.
        /// </summary>
        private void AdjustAfter()
        {
            foreach (BlockInstance curBlock in blockInstance)
            {
                for (int i = 0; i < MyRows.Length; i++)
                {
                    if (MyRows[i].Limits.bb.Contains(curBlock.bb1) == ContainmentType.Contains)
                    {
                        curBlock.Half1Row = i;
                        MyRows[i].OccupiedBlocks[curBlock.Half1Collumn] = 1;
                    }
                    if (MyRows[i].Limits.bb.Contains(curBlock.bb2) == ContainmentType.Contains)
                    {
                        curBlock.Half2Row = i;
                        MyRows[i].OccupiedBlocks[curBlock.Half2Collumn] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Called once per cleared row. Each row adds UnitScore plus the current bonus, then raises
        /// the bonus by UnitScore. Example with UnitScore 10 and a bonus of 0: two rows in one
        /// settle give 10 and then 20, 30 in all, and leave a bonus of 20.
        /// </summary>
        private void UpdateScore()
        {
            GlobalValues.CurrentScore += GlobalValues.UnitScore+BonusScore;
            BonusScore = GlobalValues.UnitScore + BonusScore;
            // RequiredCombos counts the rows still needed on this level.
            GlobalValues.RequiredCombos-= 1;
            GlobalValues.debugString = "Current Level : " + Convert.ToString(GlobalValues.currentLevel) + "\nCombos remaining\n" + Convert.ToString(GlobalValues.RequiredCombos);
            // When the combo quota reaches zero, unregistered players get the validation dialog
            // once a level (DialogIsShowing guards it), and then the level-change screen.
            if (GlobalValues.RequiredCombos < 1)
            {
                if (!GlobalValues.DialogIsShowing && !GlobalValues.IsFull)
                {
                    GlobalValues.DialogIsShowing = true;
                    GlobalValues.HasValidated = false;
                    ValidateForm validateForm = new ValidateForm();
                    validateForm.ShowDialog();
                }
                GlobalValues.ChangeLevel = true;
            }
        }

        /// <summary>
        /// Called each frame while BonusScore is positive; it also copies the value into
        /// GlobalValues.Bonus. A bonus of 20 is gone after 20 such frames.
        /// </summary>
        private void ResetBonus()
        {
            BonusScore-= 1;
            GlobalValues.Bonus = BonusScore;
        }

        /// <summary>
        /// Handles input on the level-change screen. In timed mode, finishing with time left shows
        /// a bonus of RemainingTime * UnitScore / 5 (30 seconds at UnitScore 10 gives 60). For full
        /// players, A adds that bonus and loads the next timed level; for others, A sets
        /// RemoveComponents. In mode 0, A loads the next untimed level for full players. Backspace
        /// always sets RemoveComponents.
        /// </summary>
        private void ChangeLevelUpdate()
        {

            if (GlobalValues.GameMode == 1)
            {
                if (GlobalValues.RequiredCombos < 1 && GlobalValues.RemainingTime>0)
                {
                    if (GlobalValues.IsFull)
                    {
                        ChangeLevelText = "Level " + GlobalValues.currentLevel + " complete. Bonus Score "+(GlobalValues.RemainingTime*GlobalValues.UnitScore/5)+"\nA - Next Level\nBackSpace - MainMenu";
                    }
                    else if (!GlobalValues.IsFull)
                    {
                        ChangeLevelText = "Level " + GlobalValues.currentLevel + " complete. Bonus Score " + (GlobalValues.RemainingTime * GlobalValues.UnitScore / 5) + "\nRegister to play more levels\nA - to restart level 1";
                    }
                    if (currentState.IsKeyDown(Keys.A) && previousState.IsKeyUp(Keys.A))
                    {
                        if (!GlobalValues.IsFull)
                        {
                            GlobalValues.RemoveComponents = true;
                        }
                        else
                        {
                            GlobalValues.CurrentScore += GlobalValues.RemainingTime * GlobalValues.UnitScore / 5;
                            GlobalValues.currentLevel++;
                            // Levels wrap, so level 1 follows level 10.
                            if (GlobalValues.currentLevel > 10)
                                GlobalValues.currentLevel = 1;
                            GlobalValues.LoadTimedLevel(GlobalValues.currentLevel);
                            GlobalValues.ChangeLevel = false;
                        }
                    }
                    if (currentState.IsKeyDown(Keys.Back) && previousState.IsKeyUp(Keys.Back))
                    {
                        GlobalValues.RemoveComponents = true;
                    }
                }
                else
                {
                    // Reached when the combos are done but RemainingTime is 0 or less. A then
                    // restarts full players at level 1 with a score of 0.
                    if (currentState.IsKeyDown(Keys.A) && previousState.IsKeyUp(Keys.A))
                    {
                        if (!GlobalValues.IsFull)
                        {
                            GlobalValues.RemoveComponents = true;
                        }
                        else
                        {
                            GlobalValues.CurrentScore = 0;
                            GlobalValues.currentLevel = 1;
                            GlobalValues.LoadTimedLevel(GlobalValues.currentLevel);
                            GlobalValues.ChangeLevel = false;
                        }
                    }
                    if (currentState.IsKeyDown(Keys.Back) && previousState.IsKeyUp(Keys.Back))
                    {
                        GlobalValues.RemoveComponents = true;
                    }
                }
            }
            if (GlobalValues.GameMode == 0)
            {
                if (GlobalValues.IsFull)
                {
                    ChangeLevelText = "Level " + GlobalValues.currentLevel + " successfully complete\nA - Next Level\nBackSpace - MainMenu";
                }
                else if (!GlobalValues.IsFull)
                {
                    ChangeLevelText = "Level " + GlobalValues.currentLevel + " complete. Bonus Score " + (GlobalValues.RemainingTime * GlobalValues.UnitScore / 5) + "\nRegister to play more levels\nA - to restart level 1";
                }
                if (currentState.IsKeyDown(Keys.A) && previousState.IsKeyUp(Keys.A))
                {
                    if (!GlobalValues.IsFull)
                    {
                        GlobalValues.RemoveComponents = true;
                    }
                    else
                    {
                        GlobalValues.currentLevel++;
                        if (GlobalValues.currentLevel > 10)
                            GlobalValues.currentLevel = 1;
                        GlobalValues.LoadLevel(GlobalValues.currentLevel);
                        GlobalValues.ChangeLevel = false;
                    }
                }
                if (currentState.IsKeyDown(Keys.Back) && previousState.IsKeyUp(Keys.Back))
                {
                    GlobalValues.RemoveComponents = true;
                }
            }
        }

        /// <summary>
        /// Escape backs out one layer at a time: settings first, then the confirmation box, and
        /// only then the pause, restoring the camera angle. Backspace toggles the quit
        /// confirmation. While it is shown, Y quits and N cancels; both are checked while held
        /// rather than per press. Shift toggles the settings readout.
        /// </summary>
        private void GamePausedUpdate()
        {
            if (currentState.IsKeyDown(Keys.Escape) && previousState.IsKeyUp(Keys.Escape))
            {
                if (changeSettings)
                    changeSettings = false;
                else if (confirm)
                    confirm = false;
                else
                {
                    GlobalValues.GamePaused = !GlobalValues.GamePaused;
                    camera.rotX = CamXbeforePause;
                }
            }
            if (currentState.IsKeyDown(Keys.Back) && previousState.IsKeyUp(Keys.Back) && !changeSettings)
            {
                confirm = !confirm;
            }
            if (currentState.IsKeyDown(Keys.Y) && confirm)
            {
                confirm = !confirm;
                RemoveComponents();
                GlobalValues.RemoveComponents = true;
                GlobalValues.GamePlaying = false;
                GlobalValues.GamePaused = false;
            }
            if (currentState.IsKeyDown(Keys.N) && confirm)
            {
                confirm = !confirm;
            }
            if (currentState.IsKeyDown(Keys.RightShift) && previousState.IsKeyUp(Keys.RightShift) ||
                currentState.IsKeyDown(Keys.LeftShift) && previousState.IsKeyUp(Keys.LeftShift))
            {
                changeSettings = !changeSettings;
            }
        }

        /// <summary>
        /// Backspace asks to confirm a return to the menu and Enter asks to confirm an upload, with
        /// uploading recording which one. Y then confirms: the menu path removes components, and
        /// the upload path also sets the score-upload flags, clears endGame and stops play. N
        /// cancels.
        /// </summary>
        private void EndGameUpdate()
        {
            if (currentState.IsKeyDown(Keys.Escape) && previousState.IsKeyUp(Keys.Escape))
            {
                if (changeSettings)
                    changeSettings = false;
                else if (confirm)
                    confirm = false;
                else
                {
                    GlobalValues.GamePaused = !GlobalValues.GamePaused;
                    camera.rotX = CamXbeforePause;
                }
            }
            if (currentState.IsKeyDown(Keys.Back) && previousState.IsKeyUp(Keys.Back) && !confirm)
            {
                uploading = false;
                confirm = true;
            }
            if (currentState.IsKeyDown(Keys.Enter) && previousState.IsKeyUp(Keys.Enter) && !confirm)
            {
                uploading = true;
                confirm = true;
            }
            if (currentState.IsKeyDown(Keys.Y) && confirm&&!uploading)
            {
                confirm = !confirm;
                RemoveComponents();
                GlobalValues.RemoveComponents = true;
            }
            if (currentState.IsKeyDown(Keys.Y) && confirm && uploading)
            {
                GlobalValues.RemoveComponents = true;
                GlobalValues.updateScores = true;

                GlobalValues.getScores = false;
                uploading = false;
                endGame = false;
                GlobalValues.GamePlaying = false;
                confirm = !confirm;
                GlobalValues.ShowUploading = true;
                RemoveComponents();
            }
            if (currentState.IsKeyDown(Keys.N) && confirm)
            {
                confirm = !confirm;
            }
        }

        /// <summary>
        /// While true, normal play is halted and the limit notice is drawn; A clears it.
        /// </summary>
        bool notifyingLimits = false;
        private void DrawLimitsUpdate()
        {
            if (currentState.IsKeyDown(Keys.A) && previousState.IsKeyUp(Keys.A))
            {
                notifyingLimits = false;
            }
        }

        /// <summary>
        /// Lowers RemainingTime by one each time more than a second of game time has built up,
        /// dropping the leftover when the counter resets; at 16 ms a frame, 63 frames reach 1.008
        /// s. When time runs out, a met combo quota opens the level change, and otherwise the game
        /// ends.
        /// </summary>
        private void AdjustElapsedTime(GameTime gameTime)
        {
            elapsedtime += gameTime.ElapsedGameTime.Milliseconds / 1000f;
            if (elapsedtime > 1)
            {
                GlobalValues.RemainingTime-= 1;
                elapsedtime = 0;
            }
            if (GlobalValues.RemainingTime < 1)
            {
                if (GlobalValues.RequiredCombos < 1)
                {
                    GlobalValues.ChangeLevel = true;
                }
                else
                {
                    endGame = true;
                }
            }
            GlobalValues.debugString = "Current Level : " + Convert.ToString(GlobalValues.currentLevel) + "\nTime Remaining\n" + GlobalValues.RemainingTime + "\n\nRemaining Combos\n" + GlobalValues.RequiredCombos;
        }

        /// <summary>
        /// Takes out the components registered by this class that are still in the game: the
        /// camera, the two side markers and the row-24 marker. It also stops the music, clears the
        /// playing and pause flags, and restores the camera angle.
        /// </summary>
        private void RemoveComponents()
        {
            Game.Components.Remove(camera);
            Game.Components.Remove(limits[0]);
            Game.Components.Remove(limits[1]);
            Game.Components.Remove(MyRows[24].Limits);
            GlobalValues.GamePaused = false;
            GlobalValues.GamePlaying = false;
            camera.rotX = CamXbeforePause;
            MediaPlayer.Stop();
        }

        /// <summary>
        /// Column index = curCol + 8, centred at X = curCol * 64 + 32, so index 0 sits at -480 and
        /// index 15 at 480. Each box is 62 wide in X and Z and reaches from Y 1 to MaxHeight + 200,
        /// so it contains a half at any height. DrawOrder falls by 5 per index, from 498 to 423.
        /// </summary>
        private void LoadCollumns()
        {
            for (int curCol = -8; curCol < 8; curCol++)
            {
                int index = curCol + 8;
                MyCollumns[index] = new GlobalValues.Collumn();
                Vector3 vec = new Vector3(curCol * 64 + 32, 32, 0);
                MyCollumns[index].basePos = vec;
                MyCollumns[index].Limits = new MyBB(Game);
                MyCollumns[index].Limits.bb.Max = new Vector3(vec.X + 31, GlobalValues.MaxHeight+200, vec.Z + 31);
                MyCollumns[index].Limits.bb.Min = vec - new Vector3(31);
                MyCollumns[index].nextHeight = 32;
                MyCollumns[index].currentHeight = -32;
                MyCollumns[index].NumberOfBricks = 0;
                Game.Components.Add(MyCollumns[index].Limits);
                MyCollumns[index].Limits.DrawOrder = 500-(index*5+2);
            }
        }
        /// <summary>
        /// Row index = currentRow + 15, centred at Y = index * 64 + 32, so row 0 sits at 32 and row
        /// 29 at 1888. Each box is 62 high and spans X from -511 to 512, covering all columns. Only
        /// row 24 is registered and coloured black, marking the height ConfirmGameEnd tests.
        /// </summary>
        private void LoadRows()
        {
            for (int currentRow = -15; currentRow < 15; currentRow++)
            {
                int index = currentRow + 15;
                MyRows[index] = new GlobalValues.Row();
                Vector3 vec = new Vector3(-480, index * 64 + 32, 0);
                MyRows[index].basePos = vec;
                MyRows[index].Limits = new MyBB(Game);
                MyRows[index].Limits.bb.Max = new Vector3(512, vec.Y + 31, vec.Z + 31);
                MyRows[index].Limits.bb.Min = vec - new Vector3(31);
                MyRows[index].OccupiedBlocks = new double[16];
                MyRows[index].NumberOfBricks = 0;
            }

            Game.Components.Add(MyRows[24].Limits);

            MyRows[24].Limits.DrawOrder = 499;
            MyRows[24].Limits.intensity = 1;
            MyRows[24].Limits.MyColor = Color.Black;
            MyRows[24].Limits.ChangeColor = true;
        }
        /// <summary>
        /// Copies the boxes of columns 0 and 15 one column width (64) further out, giving markers
        /// centred at X -544 and 544, drawn GreenYellow at intensity 0.25. It reads the column
        /// boxes, so LoadCollumns must run first.
        /// </summary>
        private void LoadLimits()
        {
            limits[0] = new MyBB(Game);
            limits[0].bb.Max = MyCollumns[0].Limits.bb.Max - Vector3.UnitX*64;
            limits[0].bb.Min = MyCollumns[0].Limits.bb.Min - Vector3.UnitX * 64;
            Game.Components.Add(limits[0]);
            limits[1] = new MyBB(Game);
            limits[1].bb.Max = MyCollumns[15].Limits.bb.Max + Vector3.UnitX * 64;
            limits[1].bb.Min = MyCollumns[15].Limits.bb.Min + Vector3.UnitX * 64;
            Game.Components.Add(limits[1]);
            
            limits[0].intensity = .25f;
            limits[0].MyColor = Color.GreenYellow;
            limits[0].ChangeColor = true;
            limits[1].intensity = .25f;
            limits[1].MyColor = Color.GreenYellow;
            limits[1].ChangeColor = true;
            limits[0].DrawOrder = 400;
            limits[1].DrawOrder = 410;
            
        }
    }
}
