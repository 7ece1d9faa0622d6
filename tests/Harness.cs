using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Xunit;

// GlobalValues, Camera's statics, Console.In and Console.Out are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tetris_Trial.Tests
{
    /// <summary>
    /// Runs the game as the README does: key lines on Console.In, Run(), then what it printed.
    /// </summary>
    static class Harness
    {
        /// <summary>The intro video takes 120 frames; the menu takes keys from the next one.</summary>
        public const int IntroFrames = 121;

        static StringWriter output;
        static Game1 game;

        /// <summary>What the game has printed so far in this run.</summary>
        public static string Output { get { return output.ToString(); } }

        public static string Run(IEnumerable<string> lines)
        {
            GlobalValues.GamePlaying = GlobalValues.GamePaused = GlobalValues.ChangeLevel = false;
            GlobalValues.AddComponents = GlobalValues.RemoveComponents = GlobalValues.ShowUploading = false;
            GlobalValues.getScores = GlobalValues.updateScores = false;
            GlobalValues.notifiedLimits = false;
            GlobalValues.CurrentScore = GlobalValues.Bonus = 0;
            GlobalValues.RemainingTime = 0;
            GlobalValues.debugString = "";
            BrickBase.MyActiveBlocks = null;
            MediaPlayer.Stop();

            output = new StringWriter();
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            IEnumerator<string> line = lines.GetEnumerator();
            Console.SetIn(new LineReader(() => line.MoveNext() ? line.Current : null));
            Console.SetOut(output);
            try
            {
                using (game = new Game1())
                {
                    game.Run();
                }
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        public static IEnumerable<string> Frames(int count)
        {
            return Enumerable.Repeat("", count);
        }

        /// <summary>Runs the action when the game reads this point of the key lines.</summary>
        public static IEnumerable<string> Do(Action action)
        {
            action();
            yield break;
        }

        /// <summary>
        /// A domino whose lower left cell starts at (column, row): lying over column and column + 1, or
        /// standing over row and row + 1.
        /// </summary>
        public static BlockInstance Domino(int column, int row, bool standing = false)
        {
            Vector3 centre = new Vector3((column - 8) * 64 + (standing ? 32 : 64), row * 64 + (standing ? 64 : 32), 0);
            BlockInstance block = new BlockInstance(0, centre - new Vector3(0, GlobalValues.MaxHeight, 0), standing ? 90 : 0, GlobalValues.blockType.l1);
            block.mybb = new MyBB(null);
            block.mybb1 = new MyBB(null);
            block.mybb2 = new MyBB(null);
            return block;
        }

        /// <summary>Puts these blocks in place of the falling piece, as one piece.</summary>
        public static IEnumerable<string> Place(params BlockInstance[] blocks)
        {
            return Do(() =>
            {
                BrickBase.MyActiveBlocks.Clear();
                BrickBase.MyActiveBlocks.AddRange(blocks);
            });
        }

        /// <summary>Frames until the falling piece settles (and the next one comes).</summary>
        public static IEnumerable<string> Settle()
        {
            List<BlockInstance> piece = BrickBase.MyActiveBlocks;
            for (int frame = 0; frame < 600 && BrickBase.MyActiveBlocks == piece; frame++)
                yield return "";
        }

        public static IEnumerable<string> Land(params BlockInstance[] blocks)
        {
            return Place(blocks).Concat(Settle());
        }

        /// <summary>Holds Down (at a speed that stays below a row a frame) until the text is printed.</summary>
        public static IEnumerable<string> FallUntil(string text)
        {
            for (int frame = 0; frame < 20000 && !Output.Contains(text); frame++)
                yield return Down();
        }

        /// <summary>
        /// Down while a level is in the game and plays (not on the menu's pages, where it would move the highlight),
        /// and its falling piece is slow enough to meet every row on its way.
        /// </summary>
        public static string Down()
        {
            List<BlockInstance> piece = BrickBase.MyActiveBlocks;
            return GlobalValues.GamePlaying && game.Components.OfType<BrickBase>().Any() && piece != null && piece.Count > 0 && piece[0].Acceleration < 8 ? "Down" : "";
        }

        /// <summary>Asserts that the texts were printed in this order.</summary>
        public static void InOrder(string output, params string[] texts)
        {
            int at = 0;
            foreach (string text in texts)
            {
                int found = output.IndexOf(text, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "not printed in order: " + text);
                at = found + text.Length;
            }
        }

        /// <summary>Each key pressed for one frame and released for the next.</summary>
        public static IEnumerable<string> Press(params string[] keys)
        {
            return keys.SelectMany(key => new[] { key, "" });
        }

        /// <summary>From the start to the first piece of level 1: Enter on a mode, A past the two pages.</summary>
        public static IEnumerable<string> StartLevel(bool timed)
        {
            return Frames(IntroFrames).Concat(Press(timed ? "Down" : "")).Concat(Press("Enter", "A", "A")).Concat(Frames(3));
        }

        /// <summary>What was printed from the last time that the given text was printed on.</summary>
        public static string After(string text, string from)
        {
            int at = text.LastIndexOf(from, StringComparison.Ordinal);
            Assert.True(at >= 0, "never printed: " + from);
            return text.Substring(at);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Points the forms' ServerUrl (App.config's setting) at this address.</summary>
        public static string SetServerUrl(string url)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("ServerUrl");
            config.AppSettings.Settings.Add("ServerUrl", url);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono keeps the settings that it read first: let it read them again.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system, null);
            return url;
        }

        /// <summary>A game server stand-in on a free loopback port, with ServerUrl pointed at it.</summary>
        public static GameServer.GameServer StartServer()
        {
            GameServer.GameServer server = new GameServer.GameServer(SetServerUrl("http://127.0.0.1:" + FreePort() + "/"));
            server.Start();
            return server;
        }

        /// <summary>
        /// While the game waits on a modal form of type T, hands each one to act once, then closes it.
        /// Returns how many were handled; dispose to stop.
        /// </summary>
        public static FormHandler<T> Handle<T>(Action<T> act) where T : Form
        {
            return new FormHandler<T>(act);
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }
    }

    class FormHandler<T> : IDisposable where T : Form
    {
        readonly Action<T> act;
        readonly HashSet<Form> handled = new HashSet<Form>();

        public FormHandler(Action<T> act)
        {
            this.act = act;
            Application.Idle += OnIdle;
        }

        public int Count { get { return handled.Count; } }

        void OnIdle(object sender, EventArgs e)
        {
            foreach (T form in Application.OpenForms.OfType<T>().Where(f => f.Visible && !handled.Contains(f)).ToList())
            {
                handled.Add(form);
                act(form);
                form.Close();
            }
        }

        public void Dispose()
        {
            Application.Idle -= OnIdle;
        }
    }

    class LineReader : TextReader
    {
        readonly Func<string> next;
        public LineReader(Func<string> next) { this.next = next; }
        public override string ReadLine() { return next(); }
    }
}
