/*
 * Drives the whole game through Harness: each test builds a sequence of key lines, one per frame,
 * and hands it to Run. It then checks the text the game printed and the GlobalValues it left
 * behind. Do steps run code at the point where the game reads them, so a test can record or change
 * state in the middle of a run. Some tests start a GameServer on a free loopback port and answer
 * the game's ValidateForm or UploadForm with Handle, which acts on each visible form once and
 * closes it. These tests share GlobalValues, Console and the saved ServerUrl setting, so they rely
 * on the assembly's rule that turns parallel runs off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Xunit;
using static Tetris_Trial.Tests.Harness;

namespace Tetris_Trial.Tests
{
    /// <summary>One test for each of the game's jobs, driving Game1 as a player does.</summary>
    public class JobTests
    {
        /// <summary>
        /// Printed after text drawn in red; the tests use it to tell which menu item is
        /// highlighted.
        /// </summary>
        const string Red = " {R:255 G:0 B:0 A:255}";

        [Fact]
        public void StartPlaysTheIntroVideoThenTheMenuWithItsMusic()
        {
            string output = Run(Frames(IntroFrames + 2));

            Assert.StartsWith("sound sounds/tonecross\nframe 1\n[content/vid/LogoWipe]\nframe 120\n", output);
            // The menu's first frame comes straight after frame 120, with Marathon Mode red and
            // Timed Mode not, and the menu song starts in that same frame.
            Assert.Contains("frame 120\nMarathon Mode" + Red + "\nTimed Mode\nsong sounds/dalbenex2\n", output);
        }

        [Fact]
        public void MenuTurnsBetweenItsItemsAndMovesTheHighlight()
        {
            // Press follows each key with a blank line, so the five keys take ten lines after the
            // intro.
            string output = Run(Frames(IntroFrames).Concat(Press("Left", "Left", "Right", "Right", "Down")));

            // Taking the text after the first newline of each piece drops the frame number, so
            // only the menu text drawn in that frame is compared.
            string[] frames = output.Split(new[] { "frame " }, StringSplitOptions.None).Skip(3).ToArray();
            // The first Left turns from the modes to the exit page, and a second Left turns to the
            // scores page. Two Rights turn back the same way, and Down moves the red from Marathon
            // Mode to Timed Mode.
            Assert.Equal(new[] { "Are You Sure?" + Red, "Requires Internet Connection" + Red, "Are You Sure?" + Red,
                "Marathon Mode" + Red + "\nTimed Mode", "Marathon Mode\nTimed Mode" + Red },
                frames.Select(f => f.Substring(f.IndexOf('\n') + 1).TrimEnd('\n')));
        }

        [Fact]
        public void ExitEndsTheProgramOnEnter()
        {
            int read = 0;
            // Select counts each line as the game reads it, and Concat is lazy, so only the lines
            // the game actually asks for are counted.
            Run(Frames(IntroFrames).Concat(Press("Left", "Enter")).Concat(Frames(100)).Select(l => { read++; return l; }));

            // 121 intro lines plus Left, blank and Enter make 124, so the game reads nothing after
            // Enter: the remaining blank line and the 100 frames stay unread.
            Assert.Equal(IntroFrames + 3, read);
        }

        [Fact]
        public void MarathonShowsTheInstructionPagesThenStartsLevelOne()
        {
            // The first A turns to the second page and B goes back; the next two As pass both
            // pages.
            string output = Run(Frames(IntroFrames).Concat(Press("Enter", "A", "B", "A", "A")).Concat(Frames(3)));

            Assert.Matches("instructions1\\].*\n(.*\n)*.*navigate\\].*\n(.*\n)*.*instructions1\\](.*\n)*.*navigate\\]", output);
            // The loading text shows on the last frame before the level and its song.
            Assert.Contains("Loading\nsong sounds/", After(output, "navigate]"));
            Assert.Contains("Current Level : 1\nCombos remaining\n2\nScore : 0\nBonus : 0", output);
            // The score HUD is absent from every frame before the level's HUD first shows.
            Assert.DoesNotContain("Score :", output.Substring(0, output.IndexOf("Current Level")));
            Assert.Equal(0, GlobalValues.GameMode);
            Assert.Equal(2, GlobalValues.RequiredCombos);
        }

        [Fact]
        public void TimedModeCountsTheTimeDownOnTheHud()
        {
            // StartLevel(true) presses Down before Enter to pick Timed Mode. The 70 frames are
            // enough for the shown time to drop from 120 to 119.
            string output = Run(StartLevel(true).Concat(Frames(70)));

            Assert.Contains("[textures/pages/instructions2]", output);
            Assert.Contains("Current Level : 1\nTime Remaining\n120\n\nRemaining Combos\n2", output);
            Assert.Contains("Current Level : 1\nTime Remaining\n119\n\nRemaining Combos\n2", output);
            Assert.Equal(1, GlobalValues.GameMode);
        }

        [Fact]
        public void ControlsMoveRotateAndDropThePieceWithinTheWell()
        {
            List<int[]> columns = new List<int[]>();
            Func<IEnumerable<string>> record = () => Do(() =>
            {
                BlockInstance block = BrickBase.MyActiveBlocks[0];
                // Stores both columns of the domino and its target rotation at this point of the
                // run.
                columns.Add(new[] { block.Half1Collumn, block.Half2Collumn, (int)block.desiredrotation.Z });
            });
            string output = Run(StartLevel(false)
                .Concat(Press("Left", "")).Concat(record())
                .Concat(Press(Enumerable.Repeat("Right", 10).ToArray())).Concat(Frames(1)).Concat(record())
                .Concat(Press("LeftAlt", "A", "")).Concat(record())
                .Concat(Press("Left", "LeftControl", "")).Concat(record())
                .Concat(Press("LeftAlt", "")).Concat(record())
                .Concat(Frames(20).Select(l => "Down")));

            // The domino starts lying over columns 8 and 9.
            Assert.Equal(new[] { 8, 9, 0 }, columns[0]);
            // Ten Rights are more steps than there are columns to the side, so it stops against
            // the wall at columns 0 and 1.
            Assert.Equal(new[] { 0, 1, 0 }, columns[1]);
            // At the side the rotation is refused and the one-off help page shows until A.
            Assert.Equal(new[] { 0, 1, 0 }, columns[2]);
            Assert.Contains("Press 'A' to continue\n[textures/transitionScreen]\n[textures/pages/limitInstructionsRight]", output);
            // From 0 and 1, Left moves it to 1 and 2, and LeftControl then stands it upright at
            // -90 degrees with both halves in column 2.
            Assert.Equal(new[] { 2, 2, -90 }, columns[3]);
            // LeftAlt lays it back down, over columns 1 and 2.
            Assert.Equal(new[] { 1, 2, 0 }, columns[4]);
            // Holding Down for the last 20 frames raises the piece's Acceleration past 1.5.
            Assert.True(BrickBase.MyActiveBlocks[0].Acceleration > 1.5f);
        }
    
        [Fact]
        public void LandedPiecesSettleAndAFullRowClearsAndScores()
        {
            string output;
            // Any registration form that opens is closed without entering anything.
            using (Handle<ValidateForm>(form => { }))
            {
                // The run lasts while RequiredCombos is still 2, that is, until the first landing
                // that clears at least one row.
                output = Run(StartLevel(false).Concat(Player.SteerWhile(() => GlobalValues.RequiredCombos == 2)).Concat(Frames(2)));
            }

            // Rows cleared by one landing score 10, 20, 30... and leave the bonus at 10 a row, less one a frame.
            int rows = 2 - GlobalValues.RequiredCombos;
            // Worked numbers: one row gives 5*1*2 = 10; two rows in one landing give 5*2*3 = 30,
            // which is 10 + 20.
            Assert.Equal(5 * rows * (rows + 1), GlobalValues.CurrentScore);
            // The bonus is 10 a row less one for the frame that has passed, so it is 9 for a
            // single row.
            InOrder(output, "sound sounds/bricksfall", "sound sounds/explode", "Combos remaining\n" + GlobalValues.RequiredCombos
                + "\nScore : " + GlobalValues.CurrentScore + "\nBonus : " + (10 * rows - 1));
        }

        [Fact]
        public void MeetingTheQuotaEndsTheLevelAndOffersTheRegistrationOnceALevel()
        {
            string output;
            int formsAtFirstEnd = 0;
            using (FormHandler<ValidateForm> forms = Handle<ValidateForm>(form => { }))
            {
                // After the first level ends, A returns to the menu; the form count is taken here,
                // before level 1 is started again.
                output = Run(StartLevel(false).Concat(Player.SteerWhile(() => !GlobalValues.ChangeLevel))
                    .Concat(Frames(2)).Concat(Press("A")).Concat(Frames(2)).Concat(Do(() => formsAtFirstEnd = forms.Count))
                    // Level 1 again, its last combo met by one landing that fills rows 0 and 1.
                    .Concat(Press("Enter", "A", "A")).Concat(Frames(3)).Concat(Do(() => GlobalValues.RequiredCombos = 1))
                    .Concat(Land(Enumerable.Range(0, 16).Select(i => Domino(i % 8 * 2, 3 + i / 8)).ToArray())).Concat(Frames(2)));
                Assert.Equal(1, formsAtFirstEnd);
                // Replaying the same level offers the form a second time.
                Assert.Equal(2, forms.Count);
            }

            InOrder(output, "Level 1 complete. Bonus Score 0\nRegister to play more levels\nA - to restart level 1", "Marathon Mode",
                "Level 1 complete. Bonus Score 0\nRegister to play more levels");
            // The handler enters no key, so the game never becomes full.
            Assert.False(GlobalValues.IsFull);
        }

        [Fact]
        public void TimingOutFailsTheLevelWithCombosLeftAndEndsItWithNone()
        {
            // RemainingTime is cut to 1 just after the level starts, and 70 frames let it reach 0
            // while combos are left.
            string failed = Run(StartLevel(true).Concat(Do(() => GlobalValues.RemainingTime = 1)).Concat(Frames(70)));
            // With no combos left as well, the timeout ends the level instead: ChangeLevel is
            // checked before A returns to the menu.
            string ended = Run(StartLevel(true).Concat(Do(() => { GlobalValues.RemainingTime = 1; GlobalValues.RequiredCombos = 0; }))
                .Concat(Frames(70)).Concat(Do(() => Assert.True(GlobalValues.ChangeLevel))).Concat(Press("A")).Concat(Frames(2)));

            InOrder(failed, "Game Score : 0\nDo you want to upload your score?", "Level 1 failed.", "Time Remaining\n0");
            Assert.DoesNotContain("failed", ended);
            InOrder(ended, "Time Remaining\n0", "Marathon Mode");
        }

        [Fact]
        public void PauseOrbitsTheCameraShowsTheSettingsAndQuitsToTheMenu()
        {
            Vector3 playing = Vector3.Zero, paused = Vector3.Zero;
            // Escape pauses the game, and 30 frames later the camera has moved. LeftShift twice
            // shows the settings and then the pause page. Back asks for confirmation, N refuses
            // it, and Escape resumes play.
            string output = Run(StartLevel(false).Concat(Do(() => playing = Camera.CameraPosition))
                .Concat(Press("Escape")).Concat(Frames(30)).Concat(Do(() => paused = Camera.CameraPosition))
                .Concat(Press("LeftShift", "LeftShift", "Back", "N", "Escape"))
                .Concat(Do(() => Assert.False(GlobalValues.GamePaused)))
                .Concat(Press("Escape", "Back", "Y")).Concat(Frames(2)));

            Assert.NotEqual(playing.X, paused.X);
            InOrder(output, "[textures/pages/pauseMenu]", "Game Effects Volume : 100\nGame Sound Volume : 100\nScreen Dimensions : 800 X 600",
                "[textures/pages/pauseMenu]", "[buttons/messagebox]", "[textures/pages/pauseMenu]",
                "[textures/pages/pauseMenu]", "[buttons/messagebox]", "Marathon Mode");
            Assert.False(GlobalValues.GamePlaying);
        }

        [Fact]
        public void AStackToTheLossLineEndsTheGameWithItsScore()
        {
            // Down is held until the game-over screen prints, then Back and Y confirm the return
            // to the menu.
            string output = Run(StartLevel(false).Concat(FallUntil("Game Score")).Concat(Press("Back", "Y")).Concat(Frames(2)));

            InOrder(output, "Game Score : 0\nDo you want to upload your score?\n'ENTER' - Upload Score\n'BACK SPACE - Main Menu'",
                "[buttons/messagebox]", "Marathon Mode");
            Assert.False(GlobalValues.GamePlaying);
        }

        [Fact]
        public void RegistrationSendsTheKeyAndTheServerRefusesIt()
        {
            GameServer.GameServer server = StartServer();
            try
            {
                using (ValidateForm form = new ValidateForm())
                {
                    form.Show();
                    Find<TextBox>(form, "keyBox").Text = "ABCD-1234";
                    Find<Button>(form, "validateButton").PerformClick();
                    // The form shows this text from the server's answer to the key.
                    Assert.Equal("The key was refused.", Find<Label>(form, "message").Text);
                }
            }
            finally
            {
                server.Stop();
            }
            Assert.False(GlobalValues.IsFull);
            // Neither flag is set by the refused key.
            Assert.False(GlobalValues.HasValidated);
        }
    
        [Fact]
        public void ScoresUploadFromTheEndScreenAndListFromTheMenuHighestFirst()
        {
            Func<UploadForm, string[]> list = form => Find<ListBox>(form, "scoresList").Items.Cast<string>().ToArray();
            string[] fromEndScreen = null, fromMenu = null;
            GameServer.GameServer server = StartServer();
            try
            {
                // This upload runs before any game, so "Bo" with 120 is already stored when the
                // game is played.
                GlobalValues.CurrentScore = 120;
                GlobalValues.updateScores = true;
                using (UploadForm form = new UploadForm())
                {
                    form.Show();
                    Find<TextBox>(form, "nameBox").Text = "Bo";
                    Find<Button>(form, "uploadButton").PerformClick();
                }
                using (Handle<UploadForm>(form =>
                {
                    Find<TextBox>(form, "nameBox").Text = "Ann";
                    Find<Button>(form, "uploadButton").PerformClick();
                    fromEndScreen = list(form);
                }))
                {
                    // The game ends with a score of 0; Enter opens the upload form, where "Ann" is
                    // sent and the list read.
                    Run(StartLevel(false).Concat(FallUntil("Game Score")).Concat(Press("Enter", "Y")).Concat(Frames(2)));
                }
                using (Handle<UploadForm>(form => fromMenu = list(form)))
                {
                    // Left, Left and Enter open the scores page, whose form only reads the list.
                    Run(Frames(IntroFrames).Concat(Press("Left", "Left", "Enter")).Concat(Frames(2)));
                }
            }
            finally
            {
                server.Stop();
            }

            // The list puts 120 ahead of 0.
            Assert.Equal(new[] { "Bo : 120", "Ann : 0" }, fromEndScreen);
            Assert.Equal(fromEndScreen, fromMenu);
        }

        [Fact]
        public void ScoresSayWhenTheServerCannotBeReached()
        {
            // FreePort stops its listener before returning, so nothing answers on this address.
            SetServerUrl("http://127.0.0.1:" + FreePort() + "/");
            GlobalValues.getScores = true;
            using (UploadForm form = new UploadForm())
            {
                // The message is already set when the form is built, before any Show.
                Assert.Equal("The scores server could not be reached.", Find<Label>(form, "message").Text);
            }
            // Run is what clears this flag, and this test never calls it, so it is cleared here
            // for the tests that follow.
            GlobalValues.getScores = false;
        }
    }
}
