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
        const string Red = " {R:255 G:0 B:0 A:255}";

        [Fact]
        public void StartPlaysTheIntroVideoThenTheMenuWithItsMusic()
        {
            string output = Run(Frames(IntroFrames + 2));

            Assert.StartsWith("sound sounds/tonecross\nframe 1\n[content/vid/LogoWipe]\nframe 120\n", output);
            Assert.Contains("frame 120\nMarathon Mode" + Red + "\nTimed Mode\nsong sounds/dalbenex2\n", output);
        }

        [Fact]
        public void MenuTurnsBetweenItsItemsAndMovesTheHighlight()
        {
            string output = Run(Frames(IntroFrames).Concat(Press("Left", "Left", "Right", "Right", "Down")));

            string[] frames = output.Split(new[] { "frame " }, StringSplitOptions.None).Skip(3).ToArray();
            Assert.Equal(new[] { "Are You Sure?" + Red, "Requires Internet Connection" + Red, "Are You Sure?" + Red,
                "Marathon Mode" + Red + "\nTimed Mode", "Marathon Mode\nTimed Mode" + Red },
                frames.Select(f => f.Substring(f.IndexOf('\n') + 1).TrimEnd('\n')));
        }

        [Fact]
        public void ExitEndsTheProgramOnEnter()
        {
            int read = 0;
            Run(Frames(IntroFrames).Concat(Press("Left", "Enter")).Concat(Frames(100)).Select(l => { read++; return l; }));

            Assert.Equal(IntroFrames + 3, read);
        }

        [Fact]
        public void MarathonShowsTheInstructionPagesThenStartsLevelOne()
        {
            string output = Run(Frames(IntroFrames).Concat(Press("Enter", "A", "B", "A", "A")).Concat(Frames(3)));

            Assert.Matches("instructions1\\].*\n(.*\n)*.*navigate\\].*\n(.*\n)*.*instructions1\\](.*\n)*.*navigate\\]", output);
            Assert.Contains("song sounds/", After(output, "navigate]"));
            Assert.Contains("Current Level : 1\nCombos remaining\n2\nScore : 0\nBonus : 0", output);
            Assert.Equal(0, GlobalValues.GameMode);
            Assert.Equal(2, GlobalValues.RequiredCombos);
        }

        [Fact]
        public void TimedModeCountsTheTimeDownOnTheHud()
        {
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
            Func<IEnumerable<string>, IEnumerable<string>> then = lines => lines.Concat(new[] { "" }.Where(l =>
            {
                BlockInstance block = BrickBase.MyActiveBlocks[0];
                columns.Add(new[] { block.Half1Collumn, block.Half2Collumn, (int)block.desiredrotation.Z });
                return true;
            }));
            string output = Run(StartLevel(false)
                .Concat(then(Press("Left")))
                .Concat(then(Press("Right", "Right", "Right", "Right", "Right", "Right", "Right", "Right", "Right", "Right")))
                .Concat(then(Press("LeftAlt", "A")))
                .Concat(then(Press("Left", "LeftControl")))
                .Concat(then(Press("LeftAlt")))
                .Concat(Frames(20).Select(l => "Down")));

            Assert.Equal(new[] { 8, 9, 0 }, columns[0]);
            Assert.Equal(new[] { 0, 1, 0 }, columns[1]);
            // At the side the rotation is refused and the one-off help page shows until A.
            Assert.Equal(new[] { 0, 1, 0 }, columns[2]);
            Assert.Contains("Press 'A' to continue\n[textures/transitionScreen]\n[textures/pages/limitInstructionsRight]", output);
            Assert.Equal(new[] { 2, 2, -90 }, columns[3]);
            Assert.Equal(new[] { 1, 2, 0 }, columns[4]);
            Assert.True(BrickBase.MyActiveBlocks[0].Acceleration > 1.5f);
        }
    }
}
