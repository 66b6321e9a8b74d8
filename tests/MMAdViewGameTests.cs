/*
 * Drives MMAdView inside a live TestGame and checks what reaches the screen, the AdServer's
 * request log and the captured console. Each test passes TestGame.Play three things: a factory
 * that builds and configures the view once the graphics device exists, a done function that ends
 * the run, and sometimes a drawn callback that samples each read-back frame. The assertions then
 * run on the returned game. Game time advances by a fixed step per update, so a refresh interval
 * passes after a set number of frames: for example, 30 s at the 500 ms default step is 60 updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Microsoft.Phone.Info;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace WP7XNASDK.Tests
{
    /// <summary>
    /// Tests through MMAdView as a game uses it. The view's first request, sent by its
    /// constructor before Apid is set, gets no ad; the request after the refresh gets the banner.
    /// </summary>
    public class MMAdViewGameTests
    {
        /// <summary>
        /// Sets sdkapid to example, which the AdServer answers with an ad only when its ads folder
        /// holds example.png, and sets a 30 s refresh, which at the 500 ms step comes due on the
        /// 60th update.
        /// </summary>
        private static MMAdView WithBanner(MMAdView view)
        {
            view.Apid = "example";
            view.RefreshTimer = 30;
            return view;
        }

        /// <summary>
        /// Picks out of the console output captured by Play the lines that WebBrowserTask.Show
        /// printed, one per opened address.
        /// </summary>
        private static string[] BrowserLines(TestGame game)
        {
            return game.Output.ToString().Split('\n').Where(line => line.StartsWith("WebBrowserTask:")).ToArray();
        }

        /// <summary>
        /// Expected spots on a 480x800 window with a 320x50 banner: the top banner centres at x =
        /// (480 - 320) / 2 = 80, the bottom one sits at y = 800 - 50 = 750, and the custom and
        /// rectangle views were given (40, 300). The strip pixel lies at stripX, stripEdgeY: 5 px
        /// in and at row 79 below the banner's y for top and custom (0 + 79, 300 + 79), and at row
        /// 720 for bottom.
        /// </summary>
        [Theory]
        [InlineData(AdPlacement.BannerAdTop, true, 80, 0, 5, 79)]
        [InlineData(AdPlacement.BannerAdBottom, true, 80, 750, 5, 720)]
        [InlineData(AdPlacement.BannerAdCustom, true, 40, 300, 45, 379)]
        [InlineData(AdPlacement.BannerAdRectangle, false, 40, 300, 45, 379)]
        public void BannerSlidesInAtItsPlacement(AdPlacement placement, bool transition, int x, int y, int stripX, int stripEdgeY)
        {
            // The strip's far edge is covered only while the strip is fully out.
            bool? stripOutAtSwap = null;
            int successes = 0;
            int after = 0;
            // The run ends 30 frames after the banner first has a height, so any transition has
            // frames in which to finish before the final frame is checked.
            TestGame game = TestGame.Play(gd =>
            {
                MMAdView view;
                // Only the rectangle case is built with the transition flag false; the custom
                // placement needs a position, while the top and bottom ones place themselves.
                if (!transition)
                    view = new MMAdView(gd, new Vector2(40, 300), placement, false);
                else if (placement == AdPlacement.BannerAdCustom)
                    view = new MMAdView(gd, new Vector2(40, 300), placement);
                else
                    view = new MMAdView(gd, placement);
                view.MMAdSuccess += (sender, e) => successes++;
                return WithBanner(view);
            }, g => g.View.BannerHeight > 0 && ++after > 30, g =>
            {
                // Samples the strip pixel on the first drawn frame after the banner gets a height,
                // recording whether the strip was out at the swap; the value stays null only if no
                // such frame is drawn.
                if (stripOutAtSwap == null && g.View.BannerHeight > 0)
                    stripOutAtSwap = g.At(stripX, stripEdgeY) == TestGame.Strip;
            });

            Assert.True(successes > 0);
            Assert.Equal(50, game.View.BannerHeight);
            // The strip must have been out at the swap only when a transition was asked for; the
            // rectangle view, built without one, must read false.
            Assert.Equal(transition, stripOutAtSwap);
            // By the last frame the strip pixel must be plain background again.
            Assert.Equal(Color.Black, game.At(stripX, stripEdgeY));
            game.AssertBannerAt(x, y);
        }

        [Fact]
        public void NoAdRaisesFailureAndDrawsNothing()
        {
            int failures = 0;
            int successes = 0;
            int after = 0;
            // RefreshTimer 120 keeps any refresh out of the run, which ends 40 updates (20 s of
            // game time) after the first failure.
            TestGame game = TestGame.Play(gd =>
            {
                MMAdView view = new MMAdView(gd, AdPlacement.BannerAdTop);
                view.RefreshTimer = 120;
                view.MMAdFailure += (sender, e) => failures++;
                view.MMAdSuccess += (sender, e) => successes++;
                return view;
            }, g => failures > 0 && ++after > 40);

            // Exactly one failure is expected, from the constructor's request, since no refresh
            // falls inside the run.
            Assert.Equal(1, failures);
            Assert.Equal(0, successes);
            Assert.Equal(0, game.View.BannerHeight);
            // The top 80 rows of the 480-wide screen, which take in where a 50-high top banner
            // would be, must all be black.
            Assert.True(game.Screen.Take(480 * 80).All(color => color == Color.Black), "the slot shows something");
        }

        [Fact]
        public void RefreshAsksForAnAdAtTheSetInterval()
        {
            // At 500 ms a step, 40 s of game time is 80 updates; a 25 s interval comes due once,
            // and the next would fall at 50 s.
            TestGame.Play(gd =>
            {
                MMAdView view = new MMAdView(gd, AdPlacement.BannerAdTop);
                view.Apid = "refresh";
                view.RefreshTimer = 25;
                return view;
            }, g => g.Total >= TimeSpan.FromSeconds(40));
            // The AdServer logs each request on its own listener callback, so a second's wait lets
            // a late arrival show up before the count is taken.
            Thread.Sleep(1000);

            // Only requests carrying sdkapid=refresh are counted, so the constructor's request,
            // sent before Apid was set, is left out.
            Assert.Single(TestGame.Requests("refresh"));
        }

        [Fact]
        public void TargetingAndDeviceValuesGoIntoTheNextRequest()
        {
            // Every targeting value is set before the 15 s refresh, so the first request tagged
            // targeting must carry them all; the run ends as soon as the AdServer logs it.
            TestGame.Play(gd =>
            {
                MMAdView view = new MMAdView(gd, AdPlacement.BannerAdTop);
                view.Apid = "targeting";
                view.RefreshTimer = 15;
                view.Acid = "campaign";
                view.DesiredAdHeight = 50;
                view.DesiredAdWidth = 320;
                view.Age = "30";
                view.Zip = "90210";
                view.Income = "50000";
                view.Keywords = "games puzzles";
                view.Gender = GenderType.Female;
                view.Marital = MaritalStatus.Single;
                view.Ethnicity = EthnicGroup.Asian;
                view.Orientation = SexualOrientation.Straight;
                view.Politics = PoliticalAffiliation.Moderate;
                view.Education = EducationLevel.Bachelor;
                view.Children = "2";
                view.Latitude = "40.7";
                view.Longitude = "-74.0";
                return view;
            }, g => TestGame.Requests("targeting").Length > 0);

            NameValueCollection query = TestGame.Requests("targeting")[0];
            string[] expected = { "acid=campaign", "adtype=MMBannerAdTop", "hsht=50", "hswd=320", "age=30", "zip=90210",
                "income=50000", "kw=games puzzles", "gender=Female", "marital=Single", "ethnicity=Asian", "orientation=Straight",
                "politics=Moderate", "education=Bachelor", "children=2", "lat=40.7", "long=-74.0" };
            // Rebuilds each expected key=value pair from the parsed query, so a missing or
            // different value shows up as a mismatch at that pair.
            Assert.Equal(expected, expected.Select(pair => pair.Split('=')[0] + "=" + query[pair.Split('=')[0]]));
            // A '+' of the base-64 id reads as a space in a query.
            Assert.Equal(Convert.ToBase64String((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId")), query["auid"].Replace(' ', '+'));
            // Only the tail of ua is checked: it must end with ;manufacturer;device name).
            Assert.EndsWith(";" + DeviceExtendedProperties.GetValue("DeviceManufacturer") + ";" + DeviceExtendedProperties.GetValue("DeviceName") + ")", query["ua"]);
            Assert.Equal(DeviceExtendedProperties.GetValue("DeviceFirmwareVersion"), query["fw"]);
            Assert.Equal(DeviceExtendedProperties.GetValue("DeviceHardwareVersion"), query["hw"]);
            // Environment here is System.Environment, since Microsoft.Devices is not imported in
            // this file.
            Assert.Equal(Environment.OSVersion.ToString(), query["env"]);
        }

        [Fact]
        public void SpriteSheetPlaysItsFramesThenSwapsTheBannerIn()
        {
            // Four distinct colours, one per frame, so the sampled pixel shows which frame is on
            // screen.
            Color[] frames = { Color.Red, Color.Lime, Color.Yellow, Color.Magenta };
            List<Color> seen = new List<Color>();
            TimeSpan swapped = TimeSpan.Zero;
            TestGame.Play(gd =>
            {
                Texture2D sheet = new Texture2D(gd, 400, 40);
                // Pixel i sits at column i % 400, so i % 400 / 100 runs from 0 to 3 across the
                // width: columns 0-99 are red, 100-199 lime, and so on, alike in every row.
                sheet.SetData(Enumerable.Range(0, 400 * 40).Select(i => frames[i % 400 / 100]).ToArray());
                return WithBanner(new MMAdView(gd, sheet, 4, 4, Vector2.Zero, AdPlacement.BannerAdTop));
            }, g =>
            {
                // Keeps the game time of the first update at which the banner is 50 high; the run
                // then goes on for one more second (four 250 ms steps) so that the banner is drawn
                // and sampled.
                if (swapped == TimeSpan.Zero && g.View.BannerHeight == 50)
                    swapped = g.Total;
                return swapped != TimeSpan.Zero && g.Total > swapped + TimeSpan.FromSeconds(1);
            }, g =>
            {
                // The middle of a 100-wide frame centred at the top of a 480-wide window.
                if (seen.Count == 0 || seen[seen.Count - 1] != g.At(240, 20))
                    seen.Add(g.At(240, 20));
            }, 250);

            // The refresh at 30 s plays the frames in order, then the banner shows.
            Assert.Equal(frames.Concat(new[] { TestGame.Banner }), seen.Skip(seen.Count - 5));
            // Four frames of 4 s / 4 each, after the refresh.
            Assert.True(swapped >= TimeSpan.FromSeconds(34), "swapped in at " + swapped);
        }

        [Fact]
        public void EachPressOnTheBannerRaisesClickAndOpensTheClickAddressOnce()
        {
            int clicks = 0;
            // Two presses at (180, 20) land 100 px into the top banner, which starts at x = 80,
            // and 20 px down; each must count one click and print one browser line.
            TestGame game = TestGame.Play(gd =>
            {
                MMAdView view = new MMAdView(gd, Vector2.Zero, AdPlacement.BannerAdTop, false);
                view.MMClick += (sender, e) => clicks++;
                return WithBanner(view);
            }, TestGame.PressAt(new Point(180, 20), new Point(180, 20)));

            // Each press is held over several frames.
            Assert.Equal(2, clicks);
            // The address is the clickUrl that the AdServer built from the request's host name,
            // printed unescaped by WebBrowserTask.Show.
            Assert.Equal(Enumerable.Repeat("WebBrowserTask: http://ads.mp.mydas.mobi/click?apid=example", 2), BrowserLines(game));
        }

        [Fact]
        public void MoveAdDrawsTheBannerAtThePositionWhereItTakesPresses()
        {
            int clicks = 0;
            TestGame game = TestGame.Play(gd =>
            {
                MMAdView view = new MMAdView(gd, Vector2.Zero, AdPlacement.BannerAdTop, false);
                view.MMClick += (sender, e) => clicks++;
                return WithBanner(view);
            }, TestGame.PressAt(new Point(140, 320)),
                g =>
                {
                    // Moves the ad after every read-back, so later frames draw it at (40, 300),
                    // where the press at (140, 320) lands 100 px in and 20 px down.
                    g.View.MoveAd(new Vector2(40, 300));
                    g.GraphicsDevice.GetBackBufferData(g.Screen);
                });

            game.AssertBannerAt(40, 300);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void RefusedThirdPartyApiLeavesTheBannerShownAndClickOff()
        {
            bool accepted = true;
            int handedOver = 0;
            int after = 0;
            TestGame game = TestGame.Play(gd =>
            {
                MMAdView view = new MMAdView(gd, Vector2.Zero, AdPlacement.BannerAdTop, false);
                // Called before the banner loads, with true and a key the view does not accept;
                // the test expects false and no later hand-over.
                accepted = view.ThirdPartyPrivateAPI(true, "not the key");
                view.ThirdPartyBanner += (sender, e) => handedOver++;
                return WithBanner(view);
            }, g =>
            {
                // Waits for the banner, then calls ThirdPartyClick on three updates; with the API
                // refused, none of them may open a browser.
                if (g.View.BannerHeight == 0)
                    return false;
                g.View.ThirdPartyClick();
                return ++after > 2;
            });

            Assert.False(accepted);
            Assert.Equal(0, handedOver);
            // The banner must stay drawn at the top-centre spot (80, 0).
            game.AssertBannerAt(80, 0);
            Assert.Empty(BrowserLines(game));
        }
    }
}
