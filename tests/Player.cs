using System;
using System.Collections.Generic;
using System.Linq;

namespace Tetris_Trial.Tests
{
    /// <summary>
    /// Steers the random pieces from the game's state, as a player would: each new piece goes to the
    /// column where it leaves the fewest holes and the lowest stack, preferring places that fill rows.
    /// </summary>
    static class Player
    {
        /// <summary>Key lines while the condition holds (at most a number of frames).</summary>
        public static IEnumerable<string> SteerWhile(Func<bool> condition, int maxFrames = 30000)
        {
            List<BlockInstance> piece = null;
            int seen = 0;
            Queue<string> moves = new Queue<string>();
            for (int frame = 0; frame < maxFrames && condition(); frame++)
            {
                List<BlockInstance> active = BrickBase.MyActiveBlocks;
                if (active != piece)
                {
                    piece = active;
                    seen = 0;
                    moves.Clear();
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
                string down = active != null && active.Count > 0 && active[0].Acceleration < 8 ? "Down" : "";
                yield return ((moves.Count > 0 ? moves.Dequeue() : "") + " " + down).Trim();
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

            int best = 0, bestScore = int.MaxValue;
            for (int shift = -15; shift <= 15; shift++)
            {
                if (cells.Any(c => c[0] + shift < 0 || c[0] + shift > 15))
                    continue;
                Func<int, bool> fits = row => row >= 0 && cells.All(c => !grid[c[0] + shift, row + c[1]]);
                int landing = 30;
                while (fits(landing - 1))
                    landing--;
                HashSet<int> taken = new HashSet<int>(cells.Select(c => (c[0] + shift) * 100 + landing + c[1]));
                int holes = cells.Count(c => landing + c[1] > 0 && !grid[c[0] + shift, landing + c[1] - 1]
                    && !taken.Contains((c[0] + shift) * 100 + landing + c[1] - 1));
                int filled = cells.Select(c => landing + c[1]).Distinct()
                    .Count(row => Enumerable.Range(0, 16).All(col => grid[col, row] || taken.Contains(col * 100 + row)));
                int score = holes * 1000 + (landing + cells.Max(c => c[1])) * 10 - filled * 5000;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = shift;
                }
            }
            return best;
        }
    }
}
