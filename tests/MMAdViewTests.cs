/*
 * Exercises MMAdView mostly without a running game. Three tests build it with a null graphics
 * device and drive it directly, and one runs it in a TestGame to press on it. Request values are
 * read back from the AdServer that TestGame starts on module load.
 */
using System;
using System.Collections.Specialized;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace WP7XNASDK.Tests
{
    /// <summary>
    /// Checks of MMAdView's settings, its request values and the press rule.
    /// </summary>
    public class MMAdViewTests
    {
        [Fact]
        public void RefreshTimerIsHeldBetween15And120()
        {
            // A null device is enough here because only the RefreshTimer setter is exercised: 5 is
            // raised to 15, 500 is lowered to 120, and 30, already in range, is kept.
            MMAdView view = new MMAdView(null, Vector2.Zero, AdPlacement.BannerAdTop, false);
            view.RefreshTimer = 5;
            Assert.Equal(15, view.RefreshTimer);
            view.RefreshTimer = 500;
            Assert.Equal(120, view.RefreshTimer);
            view.RefreshTimer = 30;
            Assert.Equal(30, view.RefreshTimer);
        }

        [Fact]
        public void EnumTargetingGoesByNameAndOnlyWhenSet()
        {
            MMAdView view = new MMAdView(null, Vector2.Zero, AdPlacement.Default, false);
            view.Apid = "enums";
            view.RefreshTimer = 15;
            view.Gender = GenderType.Male;
            view.Latitude = "";
            view.Longitude = "";
            // Thirty updates of 500 ms elapsed time each add up to 15 s, the RefreshTimer, so a
            // refresh request goes out with no game loop running.
            for (int i = 0; i < 30; i++)
            {
                view.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(500)));
            }

            // The request reaches the AdServer asynchronously, so the test waits up to 5 s for it
            // to be logged.
            SpinWait.SpinUntil(() => TestGame.Requests("enums").Length > 0, 5000);
            NameValueCollection query = TestGame.Requests("enums")[0];
            Assert.Equal("Male", query["gender"]);
            // Unset enums and children, the Default placement, and empty Latitude and Longitude
            // must all leave their keys out, while gender goes by enum name.
            Assert.All(new[] { "marital", "ethnicity", "orientation", "politics", "education", "adtype", "lat", "long", "children" },
                key => Assert.Null(query[key]));
        }

        [Fact]
        public void PressOnATransparentPixelOrOutsideTheBannerIsRefused()
        {
            int clicks = 0;
            // (380, 20) falls at banner column 300, inside the transparent last 40 columns
            // 280-319, and (180, 60) lies below the 50-row banner at y 0, so neither press may
            // count as a click.
            TestGame.Play(gd =>
            {
                MMAdView view = new MMAdView(gd, Vector2.Zero, AdPlacement.BannerAdTop, false);
                view.Apid = "example";
                view.RefreshTimer = 15;
                view.MMClick += (sender, e) => clicks++;
                return view;
            }, TestGame.PressAt(new Point(80 + 300, 20), new Point(180, 60)));

            Assert.Equal(0, clicks);
        }

        [Fact]
        public void ThirdPartyPrivateApiRefusesAFalseFlag()
        {
            MMAdView view = new MMAdView(null, Vector2.Zero, AdPlacement.BannerAdTop, false);
            // A false flag must be refused, whatever the key.
            Assert.False(view.ThirdPartyPrivateAPI(false, "not the key"));
        }
    }
}
