using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Devices;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WP7XNASDK
{
    /// <summary>
    /// Fetches an XML ad description, then the banner image it names. It draws the banner with an
    /// optional transition, refreshes it on a timer and opens the click URL in the browser.
    /// </summary>
    public class MMAdView
    {
        #region EVENTS
        const string baseUrl = "http://ads.mp.mydas.mobi/getAd.php5?";
        const string sdkVersion = "0.6.1-12.08.10.xna";

        //Events
        /// <summary>
        /// Occurs when the Banner Ad receives a mouse click.
        /// </summary>
        public event EventHandler MMClick;

        /// <summary>
        /// Occurs when the Banner Ad receives and ad.
        /// </summary>
        public event EventHandler MMAdSuccess;

        /// <summary>
        /// Occurs when the Banner Ad receives an empty ad.
        /// </summary>
        public event EventHandler MMAdFailure;

        /// <summary>
        /// Occurs when the Banner Ad receives an ad from a third party source. 
        /// </summary>
        /// 
        /// NOTE: the client application that is using the mmsdk needs to pass the Texture2D image to a third party SDK
        /// and the third party SDK loads the advertisement. This service only supports image banner advertisements.
        public event EventHandler<MMEventArgs> ThirdPartyBanner;

        #endregion   

        Texture2D noAdBanner;
        #region constructors
        /// <summary>
        /// Constructor for a Banner Advertisement. 
        /// </summary>
        /// <param name="gd">The GraphicsDevice for the application. Typically located in Microsoft.Xna.Framework.Game's GraphicsDevice variable.</param>
        /// 
        /// <param name="adPlacement">
        /// Indicates the type of advertisement to be shown. Valid options are:
        /// AdPlacement.BannerAdBottom 
        /// AdPlacement.BannerAdTop 
        /// AdPlacement.BannerAdCustom
        /// AdPlacement.BannerAdRectangle
        /// </param> 
        public MMAdView(GraphicsDevice gd, AdPlacement adPlacement)
            : this(gd, new Vector2(0, 0), adPlacement)
        {

        }

        /// <summary>
        /// Constructor for a Banner Advertisement with a custom texture transition
        /// </summary>
        /// <param name="gd">The GraphicsDevice for the application. Typically located in Microsoft.Xna.Framework.Game's GraphicsDevice variable.</param>
        /// <param name="texture">Texture2D of the image of color and alpha transition.</param>
        /// <param name="numFrames">The number of frames from start to finish texture animation. If Animation time is equal to 1 second, then the numFrames should equal 60.</param>
        /// <param name="animationTime">The amount of time in milliseconds for the total texture animation start to finish.</param>
        /// <param name="position">The X and Y position of the advertisement within the graphics context.</param>
        /// <param name="adPlacement">The placement of the advertisement. Valid options are: 
        /// AdPlacement.BannerAdTop | AdPlacement.BannerAdBottom | AdPlacement.BannerAdCustom</param>
        public MMAdView(GraphicsDevice gd, Texture2D texture, int numFrames, int animationTime, Vector2 position, AdPlacement adPlacement)
            : this(gd, position, adPlacement)
        {
            // The chained constructor has already built a default transition and issued the first
            // ad request before this body runs. This replaces the transition and subscribes to the
            // new one. The texture height becomes DesiredAdHeight for later requests and the
            // BannerHeight fallback.
            _adHeight = texture.Height;
            this.transitionEnabled = true;
            this.transition = new AdTransition(gd, texture, numFrames, animationTime, position, adPlacement);
            transition.TransitionOpenComplete += TransitionOpenComplete;
        }

        Texture2D adBanner = null; //Banner ad to be drawn to the screen.
        Texture2D nextAd = null; //The next advertisement to be drawn to the screen.
        string API_KEY = "YOUR_THIRD_PARTY_API_KEY"; //Key that enables the third party tools.
        Boolean ThirdPartyToolsEnabled = false; //Boolean variable to indicate that the API_KEY is activated by the caller.
        Vector2 adDestPosition = new Vector2(0, 0); //The Destination Position for the Banner Ad.
        Uri imageUrl = null; //The Image Url associated with the XML Response.
        Uri clickUrl = null; //The Click Url associated with the XML Response.
        Boolean debugMode = true; //Boolean value to indicate whether or not they debug messages will show.
        int timeSinceLastAd = 0; //Time since last Advertisement retrieved.
        int refreshTimeMSec = 60000; //Time between advertisements
        Boolean timerExpired = false; //Boolean value to indicated that the elapsed time has been exceeded.
        Boolean launchingBrowser = false; //Boolean value to indicate whether a third party browser is running.
        string userAgent = null; //User Agent for device type.
        string apid = "YOUR_APID"; //API ID at the ad service.
        Boolean transitionEnabled = true; //Boolean variable identifying whether or not transitions will be used. Default = true
        Color spriteColor = Color.White; //Sprite color
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gd"></param>
        /// <param name="position"></param>
        /// <param name="adPlacement"></param>
        public MMAdView(GraphicsDevice gd, Vector2 position, AdPlacement adPlacement)
        {
            this._adType = adPlacement;
            this.transitionEnabled = true;
            if (transition == null)
            {
                transition = new AdTransition(gd, position, adPlacement);
                transition.TransitionOpenComplete += TransitionOpenComplete;
            }
            if (gd != null)
            {
                this.graphicsDevice = gd;
                this.spriteBatch = new SpriteBatch(gd);
            }
            // Only custom placement keeps the given position; top and bottom are computed in Draw.
            if (adPlacement == AdPlacement.BannerAdCustom)
            {
                this.spritePosition = position;
            }
            // Device info must be gathered before the first request so that auid, ua, fw, hw and
            // env appear in its URL.
            GetDeviceInfo();
            GetAd();
        }
        public MMAdView(GraphicsDevice gd, Vector2 position, AdPlacement adPlacement, Boolean adTransitionOn)
        {
            this._adType = adPlacement;
            this.transitionEnabled = adTransitionOn;
            // When transitions are off, no transition object is created; Update and Draw check
            // transitionEnabled before touching it.
            if (transition == null && transitionEnabled)
            {
                transition = new AdTransition(gd, position, adPlacement);
                transition.TransitionOpenComplete += TransitionOpenComplete;
            }
            if (gd != null)
            {
                this.graphicsDevice = gd;
                this.spriteBatch = new SpriteBatch(gd);
            }
            spritePosition = position;
            GetDeviceInfo();
            GetAd();
        }

        #endregion       

        #region update/draw
        public void Update(GameTime gameTime)
        {
            //Store the time since last update.
            timeSinceLastAd += gameTime.ElapsedGameTime.Milliseconds;
            //Check to see if the time since last update is greater than the total time.
            if (timeSinceLastAd >= refreshTimeMSec)
            {
                // Subtracting instead of resetting keeps the overshoot, so refresh timing does not
                // drift. With refreshTimeMSec at 60000 and 60016 ms accumulated, 16 ms carries
                // into the next period.
                timeSinceLastAd -= refreshTimeMSec;
                timerExpired = true;
                GetAd();
            }
            else
            {
                timerExpired = false;
            }
            if (transitionEnabled)
            {
                // An inactive transition is neither updated nor drawn.
                if (transition.State != TransitionState.Inactive)
                    transition.Update(gameTime);
            }
            if (adBanner != null)
            {
                if (bannerClicked())
                {
                    // Holding the press would otherwise open a browser every frame. The flag
                    // allows one launch per press and is cleared only once the button is released.
                    if (launchingBrowser == false)
                    {
                        //Call the MMAdView.MMClick event.
                        if ((this.MMClick != null))
                        {
                            MMClick(this, EventArgs.Empty);
                        }
                        WebBrowserTask webBrowserTask = new WebBrowserTask();
                        webBrowserTask.URL = Uri.EscapeDataString(clickUrl.ToString());
                        alert("Launching External Browser");
                        launchingBrowser = true;
                        webBrowserTask.Show();
                    }
                }
                else if (!checkMouseClick())
                {
                    //The press has ended, so the next press may launch the browser again.
                    launchingBrowser = false;
                }
            }


        }

        public void Draw(GameTime gameTime)
        {

            // The banner is drawn first and the transition after it, so the transition is layered
            // over the banner. spriteBatch exists only when the constructor received a non-null
            // GraphicsDevice.
            spriteBatch.Begin();
            if (adBanner != null)
            {
                int hPos = 0;
                int vPos = 0;
                switch (_adType)
                {
                    case AdPlacement.BannerAdTop:
                        // Top and bottom placements centre the banner and write the result back
                        // into spritePosition, so OnMouseOver and PixelCheck test the same
                        // rectangle that is drawn. For example, a 480 wide viewport and a 320 wide
                        // banner give (480 - 320) / 2 = 80.
                        hPos = (graphicsDevice.Viewport.Width - adBanner.Width) / 2;
                        spritePosition.X = (graphicsDevice.Viewport.Width - adBanner.Width) / 2;
                        spritePosition.Y = 0;
                        break;
                    case AdPlacement.BannerAdBottom:
                        hPos = (graphicsDevice.Viewport.Width - adBanner.Width) / 2;
                        // Bottom placement puts the banner's lower edge on the viewport edge. An
                        // 800 high viewport and an 80 high banner give a top of 720.
                        vPos = graphicsDevice.Viewport.Height - adBanner.Height;
                        spritePosition.X = (graphicsDevice.Viewport.Width - adBanner.Width) / 2;
                        spritePosition.Y = graphicsDevice.Viewport.Height - adBanner.Height;
                        break;
                    case AdPlacement.BannerAdCustom:
                        // Custom and rectangle placements draw at spritePosition unchanged, so
                        // only these placements keep a position set by MoveAd or a constructor;
                        // top and bottom overwrite it every frame.
                        hPos = (int)spritePosition.X;
                        vPos = (int)spritePosition.Y;
                        break;
                    case AdPlacement.BannerAdRectangle:
                        hPos = (int)spritePosition.X;
                        vPos = (int)spritePosition.Y;
                        break;
                    // Full-screen and default placements fall through with hPos and vPos still 0,
                    // so the banner draws at the origin while spritePosition keeps its old value
                    // for hit testing.
                    case AdPlacement.FullScreenAdLaunch:
                        break;
                    case AdPlacement.FullScreenAdTransition:
                        break;
                    case AdPlacement.Default:
                        break;
                }

                adDestPosition.X = hPos;
                adDestPosition.Y = vPos;
                spriteBatch.Draw(this.adBanner, adDestPosition, spriteColor);
            }
            if (this.transitionEnabled)
            {
                if (transition.State != TransitionState.Inactive)
                    transition.Draw(spriteBatch);
            }
            spriteBatch.End();
        }

        #endregion

        #region methods              
        private string formAdCallUrl(string apid, string acid)
        {
            string baseUrlString = baseUrl + "sdkapid=" + apid + "&mmisdk=" + sdkVersion;

            if (acid != null) baseUrlString = baseUrlString + "&acid=" + acid;
            if (auid != null) baseUrlString = baseUrlString + "&auid=" + auid;
            if (userAgent != null) baseUrlString = baseUrlString + "&ua=" + userAgent;
            // The getter returns "" for Default, so no adtype is sent then; otherwise the enum
            // name is prefixed, e.g. BannerAdTop gives adtype=MMBannerAdTop.
            if (!string.IsNullOrEmpty(AdType)) baseUrlString = baseUrlString + "&adtype=MM" + AdType;
            if (DesiredAdHeight > 0) baseUrlString = baseUrlString + "&hsht=" + DesiredAdHeight.ToString();
            if (DesiredAdWidth > 0) baseUrlString = baseUrlString + "&hswd=" + DesiredAdWidth.ToString();
            if (Age != null) baseUrlString = baseUrlString + "&age=" + Age;
            if (Zip != null) baseUrlString = baseUrlString + "&zip=" + Zip;
            if (Income != null) baseUrlString = baseUrlString + "&income=" + Income;
            if (Keywords != null) baseUrlString = baseUrlString + "&kw=" + Keywords;

            //Enums
            if (Gender > 0) baseUrlString = baseUrlString + "&gender=" + Gender.ToString();
            if (Marital > 0) baseUrlString = baseUrlString + "&marital=" + Marital.ToString();
            if (Ethnicity > 0) baseUrlString = baseUrlString + "&ethnicity=" + Ethnicity.ToString();
            if (Orientation > 0) baseUrlString = baseUrlString + "&orientation=" + Orientation.ToString();
            if (Politics > 0) baseUrlString = baseUrlString + "&politics=" + Politics.ToString();
            if (Education > 0) baseUrlString = baseUrlString + "&education=" + Education.ToString();

            //Other values
            if (Children != null) baseUrlString = baseUrlString + "&children=" + Children.ToString();
            if (!string.IsNullOrEmpty(Latitude)) baseUrlString = baseUrlString + "&lat=" + Latitude;
            if (!string.IsNullOrEmpty(Longitude)) baseUrlString = baseUrlString + "&long=" + Longitude;
            if (firmwareVersion != null) baseUrlString = baseUrlString + "&fw=" + firmwareVersion;
            if (hardwareVersion != null) baseUrlString = baseUrlString + "&hw=" + hardwareVersion;
            if (env != null) baseUrlString = baseUrlString + "&env=" + env;

            //Add the current date & time in ticks to bust the cache.
            baseUrlString += "&cachebuster=" + DateTime.Now.Ticks.ToString();

            alert("Calling for ad: " + baseUrlString);
            return baseUrlString;
        }

        private void GetDeviceInfo()
        {
            try
            {
                // Fields are filled one by one, so if a property lookup throws, the ones not yet
                // reached stay null and formAdCallUrl leaves their parameters out.
                byte[] deviceUniqueId = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId"); // Getting Device Unique Id (UDID for your device)
                auid = Convert.ToBase64String(deviceUniqueId); // Mapping Unique device Id to string
                string manufacturer = DeviceExtendedProperties.GetValue("DeviceManufacturer").ToString(); // Getting Device Manufacturer />
                firmwareVersion = DeviceExtendedProperties.GetValue("DeviceFirmwareVersion").ToString(); // Getting Device firmware version />
                hardwareVersion = DeviceExtendedProperties.GetValue("DeviceHardwareVersion").ToString(); // Getting Device hardware version />
                string model = Microsoft.Devices.Environment.DeviceType.ToString(); // Getting Device type (device or emulator)
                string deviceName = DeviceExtendedProperties.GetValue("DeviceName").ToString(); //Getting Device name

                env = System.Environment.OSVersion.ToString();

                System.Diagnostics.Debug.WriteLine("Name: " + deviceName);
                System.Diagnostics.Debug.WriteLine("AUID: " + auid);
                System.Diagnostics.Debug.WriteLine("manufacturer: " + manufacturer);
                System.Diagnostics.Debug.WriteLine("firmwareVersion: " + firmwareVersion);
                System.Diagnostics.Debug.WriteLine("hardwareVersion: " + hardwareVersion);
                System.Diagnostics.Debug.WriteLine("Model: " + model);
                System.Diagnostics.Debug.WriteLine("Environment: " + env);

                userAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows Phone OS 7.0; Trident/3.1; IEMobile/7.0;" + manufacturer + ";" + deviceName + ")";
            }
            catch (Exception exc)
            {
                alert(exc.Message);
            }
        }

        /// <summary>
        /// Starts the transition and requests a new ad from the ad server.
        /// </summary>
        void GetAd()
        {
            if (transitionEnabled)
            {
                if (transition != null)
                    if (_adType < AdPlacement.FullScreenAdLaunch)
                        transition.Start();
            }
            try
            {
                string url = formAdCallUrl(apid, mmacid);
                // Values were appended unescaped in formAdCallUrl; the whole URL is escaped once
                // here.
                UriBuilder ub = new UriBuilder(Uri.EscapeUriString(url));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ub.Uri);

                // The response arrives on a callback thread, not the game loop. The fields set
                // there are read by Update and Draw without locking.
                request.BeginGetResponse(new AsyncCallback(XMLRespCallback), request);
                alert("Fetching ad");
            }
            catch
            {
            }
        }

        private void TransitionOpenComplete(object sender, EventArgs e)
        {
            // With transitions on, a fetched image waits in nextAd and only becomes the displayed
            // banner when the transition reports its open phase complete.
            adBanner = nextAd;
        }

        /// <summary>
        /// Ad request - This method calls into the 'imageURL' string in the XML response to retrieve a banner ad.
        /// </summary>
        void GetBanner()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(imageUrl);
                request.BeginGetResponse(new AsyncCallback(BannerRespCallback), request);
            }
            catch
            {
            }
        }

        private Boolean bannerClicked()
        {
            Boolean clicked = false;

            //Check Mouse
            Vector2 mousePos = UpdateMouse();
            Boolean isClicked = checkMouseClick();
            if (isClicked)
            {
                //Check Mouse Position
                Boolean isOnMouseOver = OnMouseOver(mousePos);
                if (isOnMouseOver)
                {
                    //Check Pixel
                    Boolean isPixelOver = PixelCheck(mousePos);
                    if (isPixelOver)
                    {
                        clicked = true;
                    }
                }
            }
            return clicked;
        }

        private Vector2 UpdateMouse()
        {
            Vector2 v = Vector2.Zero;
            MouseState state = Mouse.GetState();
            v.X = state.X;
            v.Y = state.Y;
            return v;
        }

        /// <summary>
        /// Check Mouse Click
        /// </summary>
        /// <returns></returns>
        private Boolean checkMouseClick()
        {
            Boolean clicked = false;
            if (Mouse.GetState().LeftButton == ButtonState.Pressed)
                clicked = true;
            else
                clicked = false;

            return clicked;
        }

        /// <summary>
        /// Checks to see if the mouse position is over the bounding box of the advertisement.
        /// </summary>
        /// <returns></returns>
        private Boolean OnMouseOver(Vector2 mousePosition)
        {
            Boolean overBanner = false;
            if (adBanner != null)
            {
                if ((mousePosition.X >= spritePosition.X) &&
                    (mousePosition.X <= (spritePosition.X + adBanner.Width)) &&
                    (mousePosition.Y >= spritePosition.Y) &&
                    (mousePosition.Y <= (spritePosition.Y + adBanner.Height)))
                    overBanner = true;
                else
                    overBanner = false;
            }
            return overBanner;
        }

        /// <summary>
        /// Checks whether the Alpha value of the pixel in question is above 20.
        /// </summary>
        private Boolean PixelCheck(Vector2 mousePosition)
        {
            Boolean validClick = false;
            Vector2 point = mousePosition - spritePosition;
            uint[] data = new uint[1];
            if (adBanner != null)
            {
                // Strict upper bounds keep the 1x1 GetData rectangle inside the texture.
                if (point.X >= 0 && point.X < adBanner.Width &&
                    point.Y >= 0 && point.Y < adBanner.Height)
                {
                    this.adBanner.GetData(0, new Rectangle((int)point.X, (int)point.Y, 1, 1), data, 0, 1);
                    // Alpha is the top byte of the packed colour. 0x80FFFFFF gives 128 and counts
                    // as a hit; alpha of 20 or less is treated as transparent, so clicks there are
                    // ignored.
                    if (((data[0] & 0xFF000000) >> 24) > 20)
                        validClick = true;
                    else
                        validClick = false;
                }
            }
            return validClick;
        }

        /// <summary>
        /// XML response call back method.
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void XMLRespCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                HttpWebResponse httpWebResponse =
                    (HttpWebResponse)httpWebRequest.EndGetResponse(asynchronousResult);
                alert("Response Length: " + httpWebResponse.ContentLength);
                // A response of unknown length (ContentLength -1) also takes the no-ad path.
                if (httpWebResponse.ContentLength > 0)
                {
                    Stream xmlResponse = httpWebResponse.GetResponseStream();
                    XDocument xDoc = XDocument.Load(xmlResponse);

                    // FirstOrDefault yields null when the element is absent, and new Uri(null)
                    // throws. The catch below then swallows it, so no banner is requested and the
                    // current banner stays.
                    this.clickUrl = new Uri(xDoc.Descendants("clickUrl").Select(e => (string)e).FirstOrDefault());
                    this.imageUrl = new Uri(xDoc.Descendants("url").Select(e => (string)e).FirstOrDefault());
                    alert("Image: " + imageUrl.ToString());
                    alert("Click: " + clickUrl.ToString());

                    xmlResponse.Close();
                    GetBanner();
                }
                else
                {
                    alert("No Ad Response");
                    if (this.MMAdFailure != null)
                    {
                        MMAdFailure(this, EventArgs.Empty);
                    }
                    if (noAdBanner == null)
                    {
                        // The fallback image is read from an embedded resource, and only once per
                        // instance; if the resource is absent, the stream is null and nothing is
                        // loaded.
                        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("WP7XNASDK.Content.Images.480x80-Subtle.png"))
                        {
                            if (stream != null)
                            {
                                noAdBanner = Texture2D.FromStream(graphicsDevice, stream);
                                stream.Close();
                            }
                        }
                    }

                }

                // The exception path skips this Close.
                httpWebResponse.Close();
            }
            catch (Exception exc)
            {
                Debug.WriteLine(exc);
            }
        }

        /// <summary>
        /// Banner Response call back method.
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void BannerRespCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                HttpWebResponse httpWebResponse =
                    (HttpWebResponse)httpWebRequest.EndGetResponse(asynchronousResult);

                if (httpWebResponse.ContentLength > 0)
                {
                    //Create an event for the success.
                    if (this.MMAdSuccess != null)
                    {
                        MMAdSuccess(this, EventArgs.Empty);
                    }

                    Stream streamResponse = httpWebResponse.GetResponseStream();
                    nextAd = Texture2D.FromStream(graphicsDevice, streamResponse);

                    // Only with neither transitions nor third-party tools does the new image
                    // replace the banner at once. Otherwise it waits for TransitionOpenComplete or
                    // is handed out through ThirdPartyBanner.
                    if (!transitionEnabled && !ThirdPartyToolsEnabled)
                    {
                        //Set the current displayed banner to the next Ad.
                        adBanner = nextAd;
                    }
                    if (ThirdPartyToolsEnabled && this.ThirdPartyBanner != null)
                    {
                        this.ThirdPartyBanner(this, new MMEventArgs(nextAd));
                    }

                    streamResponse.Close();
                }
                httpWebResponse.Close();
            }
            catch (Exception exc)
            {
                Debug.WriteLine(exc);
            }
        }

        /// <summary>
        /// Sets the position of the AdBanner
        /// </summary>
        /// <param name="newPosition"></param>
        public void MoveAd(Vector2 newPosition)
        {
            // Before any banner has arrived, the new position is ignored entirely.
            if (adBanner != null)
            {
                int hPos = 0;
                int vPos = 0;
                if (adBanner.Width < graphicsDevice.Viewport.Width && _adType < AdPlacement.FullScreenAdLaunch)
                    hPos = (graphicsDevice.Viewport.Width - adBanner.Width) / 2;
                hPos = (int)spritePosition.X;
                vPos = (int)spritePosition.Y;
                spritePosition = newPosition;
                // This opens its own Begin/End pair, so it must not be called between another
                // Begin and End on this SpriteBatch.
                spriteBatch.Begin();
                spriteBatch.Draw(this.adBanner, newPosition, this.spriteColor);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// API method used for serving Third Party tools that have implemented the mmsdk.
        /// If Third-Party tools is being used, then it will set up false for the visibility of the banner and send events for third party tools to use the Banner request.
        /// The banner request is sent through the ThirdParty event handler.
        /// </summary>
        /// <param name="isEnabled"></param>
        /// <param name="key"></param>
        public Boolean ThirdPartyPrivateAPI(Boolean isEnabled, string key)
        {
            // Passing false never clears ThirdPartyToolsEnabled; once enabled it stays on.
            if (isEnabled)
            {
                if (checkKey((string)key))
                {
                    ThirdPartyToolsEnabled = true;
                    return true;
                }
                else
                {
                    return false;
                }

            }
            return false;
        }

        public void ThirdPartyClick()
        {
            if (ThirdPartyToolsEnabled)
                try
                {
                    if (launchingBrowser != true)
                    {
                        WebBrowserTask webBrowserTask = new WebBrowserTask();
                        webBrowserTask.URL = Uri.EscapeDataString(clickUrl.ToString());
                        alert("Launching External Browser");
                        launchingBrowser = true;
                        webBrowserTask.Show();
                    }
                }
                catch { }
        }
        #endregion

        #region properties
        public string Apid
        {
            get
            {
                return apid;
            }
            set
            {
                apid = value;
            }
        }
        /// <summary>
        /// Get/Set the banner time (in sec).  Ranges from 15 -> 120.
        /// </summary>
        public int RefreshTimer
        {
            get
            {
                return refreshTimeMSec / 1000;
            }
            set
            {
                // Seconds are clamped to 15..120 and stored as milliseconds: 30 becomes 30000, 5
                // becomes 15000, 300 becomes 120000. The default is 60 s.
                if (value < 15)
                    value = 15;

                if (value > 120)
                    value = 120;
                refreshTimeMSec = value * 1000;
            }
        }

        private AdPlacement _adType;
        public string AdType
        {
            get
            {
                if (_adType != AdPlacement.Default)
                    return _adType.ToString();
                else
                {
                    return "";
                }
            }
            set
            {
                // Enum.Parse is case-sensitive and throws ArgumentException for a name not in
                // AdPlacement.
                _adType = (AdPlacement)Enum.Parse(typeof(AdPlacement), value);
            }
        }
        private int _adHeight;
        public int DesiredAdHeight
        {
            get
            {
                return _adHeight;
            }
            set
            {
                _adHeight = value;
            }
        }
        private int _adWidth;
        public int DesiredAdWidth
        {
            get
            {
                return _adWidth;
            }
            set
            {
                _adWidth = value;
            }
        }
        /// <summary>
        /// Get the height of the ad banner (pix).
        /// </summary>
        public int BannerHeight
        {
            get
            {
                // Before a banner is loaded, this reports the desired height, which is 0 unless
                // set or taken from a transition texture.
                return adBanner != null ? adBanner.Height : _adHeight;
            }
        }
        private string age;
        public string Age
        {
            get { return age; }
            set { age = value; }
        }
        private string zip;
        public string Zip
        {
            get { return zip; }
            set { zip = value; }
        }
        private string income;
        public string Income
        {
            get { return income; }
            set { income = value; }
        }
        private GenderType gender;
        public GenderType Gender
        {
            get { return gender; }
            set { gender = value; }
        }
        private string keywords;
        public string Keywords
        {
            get { return keywords; }
            set { keywords = value; }
        }
        private string latitude;
        public string Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }
        private string longitude;
        public string Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }
        private MaritalStatus marital;
        public MaritalStatus Marital
        {
            get { return marital; }
            set { marital = value; }
        }
        private EthnicGroup ethnicity;
        public EthnicGroup Ethnicity
        {
            get { return ethnicity; }
            set { ethnicity = value; }
        }
        private SexualOrientation orientation;
        public SexualOrientation Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }
        private PoliticalAffiliation politics;
        public PoliticalAffiliation Politics
        {
            get { return politics; }
            set { politics = value; }
        }
        private string children;
        public string Children
        {
            get { return children; }
            set { children = value; }
        }
        private EducationLevel education;
        public EducationLevel Education
        {
            get { return education; }
            set { education = value; }
        }

        public string Acid
        {
            get
            {
                return mmacid;
            }
            set
            {
                mmacid = value;
            }
        }
        #endregion

        #region helpers

        /// <summary>
        /// Checks to see if the passed in value is the API key.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private Boolean checkKey(string input)
        {
            // This is an ordinal, case-sensitive comparison against API_KEY.
            if (input == API_KEY)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Log alert for the MMAdView.
        /// </summary>
        /// <param name="s"></param>
        private void alert(string s)
        {
            // Output appears only while debugMode is true, prefixed with the local date and time.
            if (this.debugMode == true)
            {
                DateTime dt = DateTime.Now;
                Debug.WriteLine("[" + dt.ToShortDateString() + "_" + dt.ToLongTimeString() + "] " + s);
            }
        }
        #endregion

        GraphicsDevice graphicsDevice;
        Vector2 spritePosition;
        SpriteBatch spriteBatch;
        string auid, env, firmwareVersion, hardwareVersion, mmacid;
        AdTransition transition;
    }
}
