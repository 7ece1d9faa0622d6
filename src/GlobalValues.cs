/*
 * The state that the game's components share: the flags that one component raises and another reads,
 * the current level and its quota, the score, and the settings.
 */
using System;
using Microsoft.Xna.Framework;

namespace Tetris_Trial
{
    public static class GlobalValues
    {
        public enum blockType { l1, l2, z1, z2, square }

        public class Collumn
        {
            public Vector3 basePos;
            public MyBB Limits;
            public float nextHeight;
            public float currentHeight;
            public int NumberOfBricks;
        }

        public class Row
        {
            public Vector3 basePos;
            public MyBB Limits;
            public double[] OccupiedBlocks;
            public int NumberOfBricks;
        }

        public static bool GamePlaying, GamePaused, ChangeLevel;
        public static bool AddComponents, RemoveComponents, ShowUploading, getScores, updateScores;
        public static bool HasValidated, DialogIsShowing, notifiedLimits;
        // The trial: only a key that the server accepts sets IsFull.
        public static bool IsFull = false;
        public static bool PSOptimal = true;

        public static int GameMode, currentLevel, RequiredCombos, RemainingTime, LevelType;
        public static int UnitScore = 10;
        public static float CurrentScore, Bonus, currentLevelSpeedMultiplier, aspect;
        // The height at which pieces spawn.
        public static float MaxHeight = 1728;
        public static float music = 1, sfx = 1, pitch = 0;
        public static string debugString = "";

        /// <summary>
        /// Level n needs n + 1 combos and falls a quarter faster than level n - 1. Each level may offer
        /// the registration form once.
        /// </summary>
        public static void LoadLevel(int level)
        {
            currentLevel = level;
            RequiredCombos = level + 1;
            currentLevelSpeedMultiplier = 1 + 0.25f * (level - 1);
            LevelType = 1;
            DialogIsShowing = false;
        }

        public static void LoadTimedLevel(int level)
        {
            LoadLevel(level);
            RemainingTime = 120;
        }
    }
}
