using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Web;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WP7XNASDK.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WP7XNASDK.Tests
{
    /// <summary>
    /// A 480x800 game that hosts one MMAdView, feeds it a fixed step of game time each update and
    /// reads back what each frame drew. All games run on one thread and are never disposed, since
    /// MonoGame keeps to the first thread that touches it.
    /// </summary>
    internal class TestGame : Game
    {
        public static readonly Color Banner = new Color(48, 96, 192);
        public static readonly Color Strip = new Color(128, 128, 128);
        public static AdServer Server;

        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        // Kept from the collector: a game's finalizer would tear its window down off the game thread.
        private static readonly List<TestGame> games = new List<TestGame>();

        public MMAdView View;
        private TimeSpan step;
        public TimeSpan Total;
        public Color[] Screen = new Color[480 * 800];
        public StringWriter Output = new StringWriter();
        private Func<GraphicsDevice, MMAdView> create;
        private Func<TestGame, bool> done;
        private Action<TestGame> drawn;
        private Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// Starts the ad-server stand-in on a loopback port and points HTTP's proxy setting at it.
        /// </summary>
        [ModuleInitializer]
        internal static void StartHost()
        {
            Server = new AdServer(18088, Path.Combine(AppContext.BaseDirectory, "ads"));
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:18088");
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private TestGame(Func<GraphicsDevice, MMAdView> create, Func<TestGame, bool> done, Action<TestGame> drawn, int stepMilliseconds)
        {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 480;
            graphics.PreferredBackBufferHeight = 800;
            this.IsFixedTimeStep = false;
            this.create = create;
            this.done = done;
            this.drawn = drawn;
            this.step = TimeSpan.FromMilliseconds(stepMilliseconds);
        }

        /// <summary>
        /// Runs a game until done answers true (or 20 seconds pass) and returns it, with the
        /// console's output of that time. The view's game time moves on by the step each update;
        /// drawn is called after each frame is read back.
        /// </summary>
        public static TestGame Play(Func<GraphicsDevice, MMAdView> create, Func<TestGame, bool> done, Action<TestGame> drawn = null, int stepMilliseconds = 500)
        {
            TestGame game = null;
            Exception error = null;
            TextWriter console = Console.Out;
            using (ManualResetEventSlim finished = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        game = new TestGame(create, done, drawn, stepMilliseconds);
                        games.Add(game);
                        Console.SetOut(game.Output);
                        game.Run();
                    }
                    catch (Exception exc)
                    {
                        error = exc;
                    }
                    Console.SetOut(console);
                    finished.Set();
                });
                finished.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Throw(error);
            }
            return game;
        }

        protected override void LoadContent()
        {
            this.View = this.create(this.GraphicsDevice);
        }

        protected override void Update(GameTime gameTime)
        {
            // A phone game's frame: 30 a second, the time the ad's HTTP answers have to arrive in.
            Thread.Sleep(33);
            this.Total += this.step;
            this.View.Update(new GameTime(this.Total, this.step));
            if (this.done(this) || this.clock.Elapsed > TimeSpan.FromSeconds(20))
            {
                this.Exit();
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.Clear(Color.Black);
            this.View.Draw(gameTime);
            this.GraphicsDevice.GetBackBufferData(this.Screen);
            if (this.drawn != null)
            {
                this.drawn(this);
            }
        }

        public Color At(int x, int y)
        {
            return this.Screen[y * 480 + x];
        }

        /// <summary>
        /// Asserts that the last frame shows the 320x50 banner, opaque but for its last 40 columns, at (x, y).
        /// </summary>
        public void AssertBannerAt(int x, int y)
        {
            Assert.Equal(Banner, this.At(x, y));
            Assert.Equal(Banner, this.At(x + 279, y + 49));
            Assert.Equal(Color.Black, this.At(x + 280, y));
        }

        /// <summary>
        /// A done function that, once a banner is shown, presses the left mouse button at each
        /// point of the window in turn, and answers true some frames after the last.
        /// </summary>
        public static Func<TestGame, bool> PressAt(params Point[] points)
        {
            int next = 0;
            int waited = 0;
            Process press = null;
            return (TestGame game) =>
            {
                if (game.View.BannerHeight == 0 || (press != null && (!press.HasExited || ++waited < 10)))
                {
                    return false;
                }
                if (next == points.Length)
                {
                    return true;
                }
                Point point = game.Window.Position + points[next++];
                press = Process.Start("xdotool", "mousemove " + point.X + " " + point.Y + " mousedown 1 sleep 0.2 mouseup 1");
                waited = 0;
                return false;
            };
        }

        /// <summary>
        /// The queries of the requests that the ad server has received for an apid.
        /// </summary>
        public static NameValueCollection[] Requests(string apid)
        {
            return Server.Requests.Select(url => HttpUtility.ParseQueryString(url.Query)).Where(query => query["sdkapid"] == apid).ToArray();
        }
    }
}
