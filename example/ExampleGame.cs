/*
 * Hosts one MMAdView banner at the top of a 480x800 window. The view is built once the graphics
 * device exists and is given its targeting values. After that it is updated and drawn every frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WP7XNASDK;

namespace Example
{
    /// <summary>
    /// A game that shows a banner ad at the top of its window, as a host of the SDK does.
    /// </summary>
    public class ExampleGame : Game
    {
        GraphicsDeviceManager graphics;
        MMAdView adView;

        public ExampleGame()
        {
            this.graphics = new GraphicsDeviceManager(this);
            this.graphics.PreferredBackBufferWidth = 480;
            this.graphics.PreferredBackBufferHeight = 800;
            this.IsMouseVisible = true;
        }

        protected override void LoadContent()
        {
            // The view is created in LoadContent because it needs the GraphicsDevice, which the
            // constructor does not yet have; its three event handlers only print to the console.
            this.adView = new MMAdView(this.GraphicsDevice, AdPlacement.BannerAdTop);
            this.adView.MMAdSuccess += (sender, e) => Console.WriteLine("MMAdSuccess");
            this.adView.MMAdFailure += (sender, e) => Console.WriteLine("MMAdFailure");
            this.adView.MMClick += (sender, e) => Console.WriteLine("MMClick");
            this.adView.Apid = "example";
            this.adView.RefreshTimer = 15;
            this.adView.Age = "30";
            this.adView.Zip = "90210";
            this.adView.Keywords = "games";
            this.adView.Gender = GenderType.Female;
            this.adView.Education = EducationLevel.Bachelor;
        }

        protected override void Update(GameTime gameTime)
        {
            // Passing each frame's game time to the view is what lets its refresh interval elapse.
            this.adView.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.Clear(Color.Black);
            // The banner is drawn after Clear, so it sits on top of the black background.
            this.adView.Draw(gameTime);
            base.Draw(gameTime);
        }

        public static void Main()
        {
            using (ExampleGame game = new ExampleGame())
            {
                game.Run();
            }
        }
    }
}
