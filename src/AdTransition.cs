/*
 * Plays a short transition over an ad banner, either as frames of a horizontal sprite strip or as
 * a built-in image that slides open and then closed. The constructor picks the mode, Start rewinds
 * it, Update advances it once per game tick, and Draw renders the current step.
 * TransitionOpenComplete is raised once per run, when the strip's last frame has passed or the
 * sliding image is fully open. A finished run shows Complete for one Update and then turns
 * Inactive.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WP7XNASDK
{
    /// <summary>
    /// Event data that holds a banner texture for a handler.
    /// </summary>
    public class MMEventArgs : EventArgs
    {
        public Texture2D banner;
        public MMEventArgs(Texture2D ad)
        {
            this.banner = ad;
        }
    }

    internal class AdTransition
    {
        public event EventHandler TransitionOpenComplete;

        public TransitionState State
        {
            get { return _state; }
            set { _state = value; }
        }
        private TransitionState _state = TransitionState.Inactive;

        private Texture2D _texture;

        private bool _useCustomTransition = false;

        private int _offsetValue = 0;

        private int _offsetStep = 5;

        private Texture2D _customTransition;

        private int _numFrames;

        private int _curFrame = 0;

        private double _frameTime = 0;

        private double _frameDuration;

        private Rectangle _customDestRect;

        private AdPlacement _adPlacement;

        private Vector2 _position;

        private GraphicsDevice graphicsDevice;

        /// <summary>
        /// animationTime is treated as seconds: with animationTime 2 and numFrames 10, each frame
        /// lasts 2 / 10 * 1000 = 200 ms.
        /// </summary>
        public AdTransition(GraphicsDevice gd, Texture2D texture, int numFrames, int animationTime,Vector2 position, AdPlacement adPlacement)
        {
            _numFrames = numFrames;
            _customTransition = texture;
            _useCustomTransition = true;
            // The state is set to Custom here, so Update starts animating even before Start is
            // called.
            _state = TransitionState.Custom;
            _position = position;
            _frameDuration = (double)animationTime / numFrames * 1000d;
            _adPlacement = adPlacement;
            // One frame is the strip width divided by numFrames, centred horizontally at the top
            // of the viewport: an 800-wide strip of 10 frames on a 480-wide viewport gives an
            // 80-wide rectangle at x = 200.
            _customDestRect = new Rectangle(gd.Viewport.Width / 2 - (_customTransition.Width / numFrames / 2), 0, _customTransition.Width / numFrames, _customTransition.Height);
            graphicsDevice = gd;

        }

        /// <summary>
        /// This constructor takes the sliding mode and leaves the state Inactive until Start is
        /// called.
        /// </summary>
        public AdTransition(GraphicsDevice gd, Vector2 position, AdPlacement adPlacement)
        {
            graphicsDevice = gd;
            _adPlacement = adPlacement;
            _position = position;
            using (
                var imageStream =
                    Assembly.GetExecutingAssembly().GetManifestResourceStream("WP7XNASDK.Content.Images.480x80-Subtle.png"))
            {
                // If the resource is not found, _texture stays unset.
                if (imageStream != null)
                {
                    _texture = Texture2D.FromStream(gd, imageStream);
                    imageStream.Close();
                }
            }
        }

        /// <summary>
        /// Rewinds the frame, the timer and the slide offset so the same instance can run again.
        /// </summary>
        public void Start()
        {
            if (!_useCustomTransition)
                _state = TransitionState.SlidingOut;
            else
            {
                _state = TransitionState.Custom;
                _curFrame = 0;
            }
            _frameTime = 0;
            _offsetValue = 0;
        }

        public void Update(GameTime gameTime)
        {
            if (_useCustomTransition)
            {
                switch (_state)
                {
                    case TransitionState.Custom:
                        _frameTime += gameTime.ElapsedGameTime.TotalMilliseconds;
                        // Leftover time is carried into the next frame by subtracting one duration
                        // rather than resetting to zero, which keeps the total pace steady.
                        if (_frameTime > _frameDuration)
                        {
                            _curFrame++;
                            // The event is raised only after the last frame's time has elapsed,
                            // not when that frame first appears.
                            if (_curFrame > _numFrames - 1)
                            {
                                _state = TransitionState.Complete;
                                TransitionOpenComplete(this, null);
                            }
                            else
                                _frameTime -= _frameDuration;
                        }
                        break;
                    case TransitionState.Complete:
                        _state = TransitionState.Inactive;
                        break;
                }
            }
            else
            {
                switch (_state)
                {
                    case TransitionState.SlidingOut:
                        _offsetValue += _offsetStep;
                        // The offset grows 5 pixels per Update and is capped at the texture
                        // height, so an 80-pixel-tall image opens in 16 updates.
                        _offsetValue = (int)MathHelper.Clamp(_offsetValue, 0f, _texture.Height);
                        if (_offsetValue >= _texture.Height)
                        {
                            _state = TransitionState.SlidingIn;
                            // The event fires at full opening, and the image then closes again by
                            // the same steps.
                            TransitionOpenComplete(this, null);
                        }
                        break;
                    case TransitionState.SlidingIn:
                        _offsetValue -= _offsetStep;
                        if (_offsetValue <= 0)
                            _state = TransitionState.Complete;
                        break;
                    case TransitionState.Complete:
                        _state = TransitionState.Inactive;
                        break;
                }
            }
        }

        public void Draw(SpriteBatch sb)
        {
            // Nothing is drawn once the state compares at or above Complete in TransitionState.
            if (State < TransitionState.Complete)
            {
                Rectangle srcRect;
                if (_useCustomTransition)
                {
                    // The source rectangle selects the current frame: frame 3 of a strip with
                    // 80-wide frames starts at x = 240.
                    srcRect = new Rectangle(_customTransition.Width / _numFrames * _curFrame, 0, _customTransition.Width / _numFrames, _customTransition.Height);
                    sb.Draw(_customTransition, _customDestRect, srcRect, Color.White);
                }
                else
                {
                    Rectangle destRect = Rectangle.Empty;
                    srcRect = Rectangle.Empty;
                    switch (_adPlacement)
                    {
                        case AdPlacement.BannerAdBottom:
                            // Only the top _offsetValue rows of the image are shown, anchored to
                            // the bottom edge so the visible part grows upward as the offset
                            // grows.
                            destRect = new Rectangle(graphicsDevice.Viewport.Width / 2 - _texture.Width / 2, graphicsDevice.Viewport.Height - (_offsetValue), _texture.Width, _offsetValue);
                            srcRect = new Rectangle(0, 0, _texture.Width, _offsetValue);
                            break;
                        case AdPlacement.BannerAdCustom:
                            // The custom position is used as the top-left corner, and the image
                            // grows downward from it.
                            destRect = new Rectangle((int)_position.X, (int)_position.Y, _texture.Width, _offsetValue);
                            srcRect = new Rectangle(0, 0, _texture.Width, _offsetValue);
                            break;
                        case AdPlacement.BannerAdRectangle:
                            break;
                        case AdPlacement.Default:
                        case AdPlacement.BannerAdTop:
                            destRect = new Rectangle(graphicsDevice.Viewport.Width / 2 - _texture.Width / 2, 0, _texture.Width, _offsetValue);
                            srcRect = new Rectangle(0, 0, _texture.Width, _offsetValue);
                            break;
                        case AdPlacement.FullScreenAdLaunch:
                            break;
                        case AdPlacement.FullScreenAdTransition:
                            break;
                    }
                    // Placements that leave destRect empty draw nothing in sliding mode.
                    if (destRect != Rectangle.Empty)
                        sb.Draw(_texture, destRect, srcRect, Color.White);
                }
            }
        }
    }
}
