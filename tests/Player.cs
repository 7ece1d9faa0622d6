using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Tetris_Trial.Tests
{
    /// <summary>
    /// Steers the random pieces from the game's state, as a player would: it sees the falling piece and
    /// the next one in the preview, and moves the piece to where the two leave the best stack. Pieces
    /// can't turn this way, so a stack now and then reaches the loss line: the player then starts again.
    /// </summary>
    static class Player
    {
        /// <summary>The cells (column, row above the lowest) of each piece as it spawns, by preview number.</summary>
        static readonly int[][][] Pieces =
        {
            null,
            new[] { new[] { 8, 1 }, new[] { 9, 1 }, new[] { 7, 0 }, new[] { 8, 0 } },
            new[] { new[] { 6, 1 }, new[] { 7, 1 }, new[] { 7, 0 }, new[] { 8, 0 } },
            new[] { new[] { 7, 1 }, new[] { 8, 1 }, new[] { 7, 0 }, new[] { 8, 0 } },
            new[] { new[] { 8, 1 }, new[] { 9, 1 }, new[] { 7, 0 }, new[] { 7, 1 } },
            new[] { new[] { 6, 1 }, new[] { 7, 1 }, new[] { 8, 0 }, new[] { 8, 1 } },
            new[] { new[] { 7, 0 }, new[] { 8, 0 } },
            new[] { new[] { 7, 2 }, new[] { 8, 2 }, new[] { 8, 0 }, new[] { 8, 1 } },
            new[] { new[] { 7, 2 }, new[] { 8, 2 }, new[] { 7, 0 }, new[] { 7, 1 } },
        };

        /// <summary>Key lines while the condition holds (at most a number of frames).</summary>
        public static IEnumerable<string> SteerWhile(Func<bool> condition, int maxFrames = 30000)
        {
            List<BlockInstance> piece = null;
            int seen = 0;
            Queue<string> moves = new Queue<string>();
            int gamesOver = 0;
            for (int frame = 0; frame < maxFrames && condition(); frame++)
            {
                if (Regex.Matches(Harness.Output, "Game Score").Count > gamesOver)
                {
                    gamesOver++;
                    foreach (string line in Harness.Press("Back", "Y", "Enter", "A", "A").Concat(Harness.Frames(3)))
                        moves.Enqueue(line);
                }
                List<BlockInstance> active = BrickBase.MyActiveBlocks;
                if (active != piece && moves.Count == 0)
                {
                    piece = active;
                    seen = 0;
                }
                // Two updates in, the piece's columns are known and the rows of a clear have dropped.
                if (++seen == 3 && active.Count > 0)
                {
                    int shift = BestShift(active);
                    for (int i = 0; i < Math.Abs(shift); i++)
                    {
                        moves.Enqueue(shift > 0 ? "Left" : "Right");
                        moves.Enqueue("");
                    }
                }
                yield return ((moves.Count > 0 ? moves.Dequeue() : "") + " " + Harness.Down()).Trim();
            }
        }

        /// <summary>Left moves a piece one column up the index, Right one column down.</summary>
        static int BestShift(List<BlockInstance> piece)
        {
            bool[,] grid = new bool[16, 40];
            foreach (BlockInstance block in BrickBase.blockInstance)
            {
                if (block.mysize != BlockInstance.MySize.half2)
                    grid[block.Half1Collumn, block.Half1Row] = true;
                if (block.mysize != BlockInstance.MySize.half1)
                    grid[block.Half2Collumn, block.Half2Row] = true;
            }
            float bottom = piece.Min(b => Math.Min(b.bb1.Min.Y, b.bb2.Min.Y));
            List<int[]> cells = new List<int[]>();
            foreach (BlockInstance block in piece)
            {
                cells.Add(new[] { block.Half1Collumn, (int)Math.Round((block.bb1.Min.Y - bottom) / 64) });
                cells.Add(new[] { block.Half2Collumn, (int)Math.Round((block.bb2.Min.Y - bottom) / 64) });
            }
            int[][] next = Pieces[int.Parse(Regex.Matches(Harness.Output, @"\[textures/captures/(\d)\]").Cast<Match>().Last().Groups[1].Value)];

            int best = 0;
            double bestScore = double.MaxValue;
            for (int shift = -15; shift <= 15; shift++)
            {
                int lines;
                bool[,] after = Drop(grid, cells, shift, out lines);
                if (after == null)
                    continue;
                double score = double.MaxValue;
                for (int nextShift = -15; nextShift <= 15; nextShift++)
                {
                    int nextLines;
                    bool[,] last = Drop(after, next, nextShift, out nextLines);
                    if (last != null)
                        score = Math.Min(score, Evaluate(last) - 5 * (lines + nextLines));
                }
                if (score < bestScore)
                {
                    bestScore = score;
                    best = shift;
                }
            }
            return best;
        }

        /// <summary>The grid after the cells, shifted, fall as far as they can and full rows clear; null off the well.</summary>
        static bool[,] Drop(bool[,] grid, IList<int[]> cells, int shift, out int lines)
        {
            lines = 0;
            if (cells.Any(c => c[0] + shift < 0 || c[0] + shift > 15))
                return null;
            Func<int, bool> fits = row => row >= 0 && cells.All(c => !grid[c[0] + shift, row + c[1]]);
            int landing = 30;
            while (fits(landing - 1))
                landing--;
            bool[,] placed = (bool[,])grid.Clone();
            foreach (int[] c in cells)
                placed[c[0] + shift, landing + c[1]] = true;
            bool[,] after = new bool[16, 40];
            for (int row = 0, to = 0; row < 40; row++)
            {
                if (Enumerable.Range(0, 16).All(col => placed[col, row]))
                {
                    lines++;
                    continue;
                }
                for (int col = 0; col < 16; col++)
                    after[col, to] = placed[col, row];
                to++;
            }
            return after;
        }

        /// <summary>A stack is better lower, smoother and with fewer holes.</summary>
        static double Evaluate(bool[,] grid)
        {
            int holes = 0, bumpiness = 0, total = 0, previous = 0;
            for (int col = 0; col < 16; col++)
            {
                int height = 0, filled = 0;
                for (int row = 0; row < 40; row++)
                {
                    if (grid[col, row])
                    {
                        height = row + 1;
                        filled++;
                    }
                }
                holes += height - filled;
                total += height;
                if (col > 0)
                    bumpiness += Math.Abs(height - previous);
                previous = height;
            }
            return 0.5 * total + 2 * holes + 0.5 * bumpiness;
        }
    }
}
