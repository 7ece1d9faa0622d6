// Stand-in for XNA 3.1's game loop (Microsoft.Xna.Framework): Game, its components and the frame loop,
// fed by one line of standard input a frame (the names of the keys held), at a fixed step of 1/60 s.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Only player one exists here; XNA's PlayerIndex also has Two, Three and Four.
    /// </summary>
    public enum PlayerIndex { One }

    public class GameTime
    {
        /// <summary>
        /// Only elapsed game time is kept, and it is the same each frame; XNA's GameTime also
        /// carries total and real times.
        /// </summary>
        internal GameTime(TimeSpan elapsed) { ElapsedGameTime = elapsed; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameServiceContainer : IServiceProvider
    {
        // The game registers no service.
        public object GetService(Type serviceType) { return null; }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game) { game.graphicsDevice = new GraphicsDevice(); }
    }

    public class GameComponent
    {
        public GameComponent(Game game) { Game = game; Enabled = true; }
        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public int UpdateOrder { get; set; }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        bool contentLoaded;
        public DrawableGameComponent(Game game) : base(game) { Visible = true; }
        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }
        public bool Visible { get; set; }
        public int DrawOrder { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            if (!contentLoaded)
            {
                contentLoaded = true;
                LoadContent();
            }
        }

        protected virtual void LoadContent() { }
        /// <summary>
        /// This stub never calls it, whereas XNA calls it when graphics content is unloaded.
        /// </summary>
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public sealed class GameComponentCollection : Collection<GameComponent>
    {
        readonly Game game;
        internal GameComponentCollection(Game game) { this.game = game; }

        protected override void InsertItem(int index, GameComponent item)
        {
            base.InsertItem(index, item);
            game.ComponentAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            game.ComponentRemoved(this[index]);
            base.RemoveItem(index);
        }
    }

    public class Game : IDisposable
    {
        internal GraphicsDevice graphicsDevice;
        readonly List<GameComponent> notYetInitialized = new List<GameComponent>();
        bool running, exitRequested;

        public Game()
        {
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
            Components = new GameComponentCollection(this);
        }

        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; private set; }
        public GameServiceContainer Services { get; private set; }
        public GraphicsDevice GraphicsDevice { get { return graphicsDevice; } }

        internal void ComponentAdded(GameComponent component)
        {
            if (running)
                component.Initialize();
            else
                notYetInitialized.Add(component);
        }

        internal void ComponentRemoved(GameComponent component)
        {
            notYetInitialized.Remove(component);
        }

        /// <summary>Each frame reads one line of key names; the loop ends at Exit() or at the end of the input.</summary>
        public void Run()
        {
            Initialize();
            running = true;
            GameTime time = new GameTime(TimeSpan.FromTicks(166667));
            int frame = 0;
            while (!exitRequested)
            {
                string line = Console.In.ReadLine();
                if (line == null)
                    break;
                Keyboard.SetKeys(line);
                Update(time);
                Draw(time);
                GraphicsDevice.Present(++frame);
            }
            running = false;
        }

        public void Exit() { exitRequested = true; }

        protected virtual void Initialize()
        {
            while (notYetInitialized.Count > 0)
            {
                GameComponent component = notYetInitialized[0];
                notYetInitialized.RemoveAt(0);
                component.Initialize();
            }
            LoadContent();
        }

        protected virtual void LoadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.ToList().Where(c => c.Enabled).OrderBy(c => c.UpdateOrder))
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().ToList().Where(c => c.Visible).OrderBy(c => c.DrawOrder))
                component.Draw(gameTime);
        }

        /// <summary>
        /// This does nothing here, while XNA's Game.Dispose disposes the game's disposable
        /// components.
        /// </summary>
        public void Dispose() { }
    }
}
