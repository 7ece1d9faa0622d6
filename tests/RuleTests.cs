/*
 * Tests that drive the running game with scripted key lines and then read its static state, such
 * as BrickBase.blockInstance and GlobalValues. Each test joins sequences with Concat (starting a
 * level, placing or landing chosen dominoes, running frames, pressing keys) and hands the whole
 * sequence to Run, which returns the game's output text. Actions wrapped in Do sit at a point in
 * that sequence, so values they capture show the state at that frame. The three classes cover the
 * board's rules (landing, clears, loss, rotation, moves, level change), the motion of a single
 * block, and menu navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using static Tetris_Trial.Tests.Harness;

namespace Tetris_Trial.Tests
{
    /// <summary>The rules that the jobs rest on, through the game as it runs: the test chooses the pieces.</summary>
    public class BrickBaseRuleTests
    {
        /// <summary>
        /// Gives column then row for each half, so a lying domino shows two columns on one row and
        /// a standing one shows one column over two rows.
        /// </summary>
        static int[] Cells(BlockInstance block)
        {
            return new[] { block.Half1Collumn, block.Half1Row, block.Half2Collumn, block.Half2Row };
        }

        [Fact]
        public void PiecesLandOnTheFloorOnABrickAndStandingOnTheirLowerHalf()
        {
            BlockInstance floor = Domino(3, 4), brick = Domino(4, 4), standing = Domino(3, 5, true);
            Run(StartLevel(false).Concat(Land(floor)).Concat(Land(brick)).Concat(Land(standing)));

            // Landing order matters: the brick at columns 4 and 5 rests on the floor domino's
            // column 4, so it sits on row 1, and the standing domino's lower half rests on column
            // 3.
            Assert.Equal(new[] { 3, 0, 4, 0 }, Cells(floor));
            Assert.Equal(new[] { 4, 1, 5, 1 }, Cells(brick));
            Assert.Equal(new[] { 3, 1, 3, 2 }, Cells(standing));
        }

        [Fact]
        public void TwoRowsClearAtOnceScoring10And20AndWhatStoodAboveDropsTwoRows()
        {
            // Rows 0 and 1 full; standing dominoes in columns 0 and 15 reach row 2, and one lies on row 2.
            List<BlockInstance> piece = new List<BlockInstance>();
            // Lying dominoes from even columns 0 to 14 fill row 0; those from odd columns 1 to 13
            // cover columns 1 to 14 of row 1, and the lower halves of the two standing dominoes
            // complete that row.
            for (int column = 0; column < 16; column += 2)
                piece.Add(Domino(column, 3));
            for (int column = 1; column < 15; column += 2)
                piece.Add(Domino(column, 4));
            BlockInstance left = Domino(0, 4, true), right = Domino(15, 4, true), above = Domino(5, 5);
            piece.AddRange(new[] { left, right, above });
            float bonusAfterOneFrame = 0, bonusAfter25Frames = 0;

            // RequiredCombos starts at 5, so the later 3 shows it fell by one for each cleared
            // row.
            string output = Run(StartLevel(false).Concat(Do(() => GlobalValues.RequiredCombos = 5)).Concat(Land(piece.ToArray()))
                .Concat(Frames(1)).Concat(Do(() => bonusAfterOneFrame = GlobalValues.Bonus))
                .Concat(Frames(24)).Concat(Do(() => bonusAfter25Frames = GlobalValues.Bonus)).Concat(Frames(120)));

            Assert.Contains("sound sounds/explode", output);
            // Scores of 10 and 20 for the two rows add up to 30.
            Assert.Equal(30, GlobalValues.CurrentScore);
            Assert.Equal(3, GlobalValues.RequiredCombos);
            // The bonus, 20 after two rows, falls by one a frame down to nothing.
            Assert.Equal(19, bonusAfterOneFrame);
            Assert.Equal(0, bonusAfter25Frames);
            // Half of each standing domino survives, and all three have dropped to row 0.
            Assert.Equal(new[] { left, right, above }, BrickBase.blockInstance);
            Assert.Equal(BlockInstance.MySize.half2, left.mysize);
            Assert.Equal(BlockInstance.MySize.half2, right.mysize);
            // A block cut to half2 reports its one remaining cell for both halves, which is why 0,
            // 0, 0, 0 is expected for the left domino.
            Assert.Equal(new[] { 0, 0, 0, 0, 15, 0, 15, 0, 5, 0, 6, 0 }, BrickBase.blockInstance.SelectMany(Cells));
            // TakeAway back at 0 shows that the two-row drop was fully worked off within the 120
            // extra frames.
            Assert.Equal(0, above.TakeAway);
        }

        [Fact]
        public void APieceThatLandsOnTheLossLineEndsTheGameAndOneBelowItDoesNot()
        {
            // A tower of standing dominoes, rows 0 to 23, lands as one piece.
            BlockInstance[] tower = Enumerable.Range(0, 12).Select(i => Domino(3, 2 + 2 * i, true)).ToArray();
            bool overAfterTower = true, overAfterDomino = false;

            Run(StartLevel(false).Concat(Land(tower)).Concat(Do(() => overAfterTower = Output.Contains("Game Score")))
                .Concat(Land(Domino(3, 25))).Concat(Do(() => overAfterDomino = Output.Contains("Game Score : 0"))));

            // Twelve standing dominoes span 24 rows, 0 to 23, so a top at row 23 is still allowed,
            // while a domino lying on the tower at row 24 ends the game with a score of 0.
            Assert.Equal(23, tower.Last().Half2Row);
            Assert.False(overAfterTower);
            Assert.True(overAfterDomino);
        }

        [Fact]
        public void RotationIsRefusedAtTheSideIntoABrickAndAtTheFloor()
        {
            BlockInstance side = Domino(14, 3), standing = Domino(4, 1, true), low = Domino(8, 0);
            // Just above the floor, where a standing half would reach below it; beside the brick in row 1.
            standing.Position = new Vector3(standing.Position.X, 120, 0);
            low.Position = new Vector3(low.Position.X, 35.5f, 0);
            List<float> turns = new List<float>();
            // Each turn sends one empty line, then LeftControl, and then records the block's
            // target angle, so the expected list holds one angle for each block, in the order
            // side, standing, low.
            Func<BlockInstance, IEnumerable<string>> turn = block =>
                new[] { "", "LeftControl" }.Concat(Do(() => turns.Add(block.desiredrotation.Z)));

            string output = Run(StartLevel(false)
                .Concat(Place(side)).Concat(turn(side)).Concat(Press("A")).Concat(Settle())
                .Concat(Land(Domino(5, 2))).Concat(Land(Domino(5, 2)))
                .Concat(Place(standing)).Concat(turn(standing)).Concat(Settle())
                .Concat(Place(low)).Concat(turn(low)).Concat(Settle()));

            Assert.Equal(new float[] { 0, 90, 0 }, turns);
            Assert.Contains("[textures/pages/limitInstructionsLeft]", output);
        }

        [Fact]
        public void MovesAreRefusedAtColumns0And15AndIntoABrick()
        {
            BlockInstance right = Domino(1, 3), left = Domino(13, 3), beside = Domino(3, 1);
            beside.Position = new Vector3(beside.Position.X, 110, 0);
            List<int[]> cells = new List<int[]>();
            // Keeps only the even indices of Cells, that is, the two columns.
            Func<BlockInstance, IEnumerable<string>> record = block => Do(() => cells.Add(Cells(block).Where((c, i) => i % 2 == 0).ToArray()));

            Run(StartLevel(false)
                .Concat(Place(right)).Concat(Frames(1)).Concat(Press("Right", "Right")).Concat(record(right)).Concat(Settle())
                .Concat(Place(left)).Concat(Frames(1)).Concat(Press("Left", "Left")).Concat(record(left)).Concat(Settle())
                .Concat(Land(Domino(5, 2))).Concat(Land(Domino(5, 2)))
                .Concat(Place(beside)).Concat(Press("", "Left")).Concat(record(beside)).Concat(Settle()));

            // Right lowers the column index: from 1 and 2 the first press reaches 0 and 1, and the
            // second is refused. From 13 and 14, Left stops at 14 and 15. Beside the brick at
            // columns 5 and 6, a Left from 3 and 4 would overlap column 5, so the piece stays put.
            Assert.Equal(new[] { new[] { 0, 1 }, new[] { 14, 15 }, new[] { 3, 4 } }, cells);
        }

        [Theory]
        [InlineData(false, 0, "A")]
        [InlineData(false, 0, "Back")]
        [InlineData(true, 50, "A")]
        [InlineData(true, 50, "Back")]
        [InlineData(true, 0, "A")]
        [InlineData(true, 0, "Back")]
        public void TheLevelChangeScreenTakesATrialPlayerBackToTheMenu(bool timed, int timeLeft, string key)
        {
            // The key is pressed only after two frames have run with ChangeLevel set.
            string output = Run(StartLevel(timed)
                .Concat(Do(() => { GlobalValues.RequiredCombos = 0; GlobalValues.RemainingTime = timeLeft; GlobalValues.ChangeLevel = true; }))
                .Concat(Frames(2)).Concat(Press(key)).Concat(Frames(2)));

            // The trial's text, with a bonus of a fifth of the time's worth; when the time is out, none.
            string screen = !timed || timeLeft > 0
                ? "Level 1 complete. Bonus Score " + timeLeft * 2 + "\nRegister to play more levels\nA - to restart level 1"
                : "\n[textures/transitionScreen]\nCurrent Level";
            InOrder(output, screen, "Marathon Mode");
            Assert.False(GlobalValues.GamePlaying);
            Assert.False(GlobalValues.IsFull);
        }
    }

    /// <summary>
    /// Measures a single placed block over successive updates; each mark sends one line and records
    /// the block's height.
    /// </summary>
    public class BlockInstanceRuleTests
    {
        [Fact]
        public void AFallingBlockMovesByFrameTimeAccelerationAndTheLevelsMultiplier()
        {
            BlockInstance block = Domino(3, 20);
            List<float> heights = new List<float>();
            Func<IEnumerable<string>> mark = () => new[] { "" }.Concat(Do(() => heights.Add(block.Position.Y)));

            Run(StartLevel(false).Concat(Place(block)).Concat(mark()).Concat(mark())
                .Concat(Do(() => GlobalValues.currentLevelSpeedMultiplier = 1.5f)).Concat(mark())
                .Concat(Do(() => block.Acceleration = 2)).Concat(mark()).Concat(mark()));

            // 1/60 s at 100 units a second, then times 1.5, then times an acceleration of 2 that eases by 0.05.
            float[] falls = heights.Zip(heights.Skip(1), (a, b) => a - b).ToArray();
            // Traced: 100 / 60 ≈ 1.667, then × 1.5 = 2.5, then × 2 = 5, then the acceleration
            // eases to 1.95, and 2.5 × 1.95 = 4.875.
            Assert.Equal(100f / 60, falls[0], 3);
            Assert.Equal(2.5f, falls[1], 3);
            Assert.Equal(5f, falls[2], 3);
            Assert.Equal(4.875f, falls[3], 3);
        }

        [Fact]
        public void TakeAwayIsWorkedOffOneUnitAnUpdate()
        {
            BlockInstance block = Domino(3, 2);
            List<float> heights = new List<float>();
            Func<IEnumerable<string>> mark = () => Do(() => heights.Add(block.Position.Y));

            Run(StartLevel(false).Concat(Land(block)).Concat(mark()).Concat(Do(() => block.TakeAway = 3))
                .Concat(Frames(2)).Concat(mark()).Concat(Frames(3)).Concat(mark())
                .Concat(Do(() => block.TakeAway = -2)).Concat(Frames(5)).Concat(mark()));

            // A TakeAway of 3 lowers the block by 2 after two frames and by 3 after five, with no
            // further drop. A TakeAway of −2 then lifts it by 2, leaving it 1 below the start.
            Assert.Equal(new float[] { 0, 2, 3, 1 }, heights.Select(h => heights[0] - h));
        }

        [Fact]
        public void RotationSnapsToItsTargetWithinOneUnit()
        {
            BlockInstance block = Domino(3, 20);
            Run(StartLevel(false).Concat(Place(block)).Concat(Frames(1)).Concat(Press("LeftAlt")).Concat(Frames(60)));

            // A tenth of the gap a frame leaves 90 * 0.9^60 = 0.16 to go: within one unit it snaps.
            Assert.Equal(90, block.rotations.Z);
        }
    }

    public class NavigationMenuRuleTests
    {
        [Fact]
        public void TheItemAndTheHighlightWrapRound()
        {
            // Up from Marathon Mode reaches Timed Mode, and Down from Timed Mode comes back, so
            // the highlight wraps between the two lines; the red colour text marks whichever line
            // is highlighted.
            string output = Run(Frames(IntroFrames).Concat(Press("Right", "Left", "Up", "Down")));

            const string Red = " {R:255 G:0 B:0 A:255}";
            InOrder(output, "Requires Internet Connection" + Red, "Marathon Mode" + Red + "\nTimed Mode\n",
                "Marathon Mode\nTimed Mode" + Red, "Marathon Mode" + Red + "\nTimed Mode\n");
        }

        [Fact]
        public void BOnTheFirstInstructionPageGoesBackToTheMenuWithoutALevel()
        {
            string output = Run(Frames(IntroFrames).Concat(Press("Enter", "B")).Concat(Frames(3)));

            InOrder(output, "[textures/pages/instructions1]", "Marathon Mode");
            // A null active piece shows that no level was started on the way back.
            Assert.Null(BrickBase.MyActiveBlocks);
        }

        [Fact]
        public void AfterALevelScoresOpensOnEachEnterAndExitEndsTheProgram()
        {
            int read = 0;
            List<string> keys = StartLevel(false).Concat(Press("Escape", "Back", "Y")).Concat(Frames(2))
                .Concat(Press("Left", "Left", "Enter", "Enter", "Right", "Enter")).ToList();
            // Following the test's name, each Enter on the scores item opens an UploadForm; the
            // handler counts the forms and does nothing with them.
            using (FormHandler<UploadForm> forms = Handle<UploadForm>(form => { }))
            {
                Run(keys.Concat(Frames(100)).Select(l => { read++; return l; }));
                Assert.Equal(2, forms.Count);
            }
            // The run pulls one line fewer than the key list holds and none of the hundred extra
            // frames, which shows the program ended before the sequence ran out.
            Assert.Equal(keys.Count - 1, read);
        }
    }
}
