using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Pma5110Keyfob.Properties;
using System.Drawing.Imaging;

namespace Pma5110Keyfob
{
    /// <summary>
    /// Renders all demo images.
    /// </summary>
    public class PictureControl
        : Control
    {
        #region class constants
        /// <summary>
        /// Width of the background image.
        /// </summary>
        private const int DefaultImageWidth = 1419;
        
        /// <summary>
        /// Height of the background image.
        /// </summary>
        private const int DefaultImageHeight = 818;
        
        /// <summary>
        /// X-Offset of the image for the table lamp in respect to the 
        /// base image.
        /// </summary>
        private const int TableLampOverlayOffsetX = 693;
        
        /// <summary>
        /// Y-Offset of the image for the table lamp in respect to the 
        /// base image.
        /// </summary>
        private const int TableLampOverlayOffsetY = 331;
        
        /// <summary>
        /// X-Offset of the image for the floor lamp in respect to the
        /// base image.
        /// </summary>
        private const int FloorLampOverlayOffsetX = 504;
        
        /// <summary>
        /// Y-Offset of the image for the floor lamp in respect to the
        /// base image.
        /// </summary>
        private const int FloorLampOverlayOffsetY = 447;
        
        /// <summary>
        /// X-Offset of the image for the ceiling light in respect to the 
        /// base image.
        /// </summary>
        private const int CeilingLightOverlayOffsetX = 344;
        
        /// <summary>
        /// Y-Offset of the image for the ceiling light in respect to the
        /// base image.
        /// </summary>
        private const int CeilingLightOverlayOffsetY = 66;

        /// <summary>
        /// X-Offset of the image for the aircondition in respect to the
        /// base image.
        /// </summary>
        private const int AirconditionOverlayOffsetX = 820;
        
        /// <summary>
        /// Y-Offset of the image for the aircondition in respect to the
        /// base image.
        /// </summary>
        private const int AirconditionOverlayOffsetY = 288;

        /// <summary>
        /// X-Offset of the images of the garage door in respect to the
        /// base image.
        /// </summary>
        private const int GarageDoorOverlayOffsetX = 38;

        /// <summary>
        /// Y-Offset of the images of the garage door in respect to the
        /// base image.
        /// </summary>
        private const int GarageDoorOverlayOffsetY = 278;

        /// <summary>
        /// X-Offset of the image for the radiator in respect to the base
        /// image.
        /// </summary>
        private const int RadiatorOverlayOffsetX = 353;
        
        /// <summary>
        /// Y-Offset of the image for the radiator in respect to the base
        /// image.
        /// </summary>
        private const int RadiatorOverlayOffsetY = 408;
        #endregion

        #region fields & declarations
        /// <summary>
        /// The image for the floor lamp.
        /// </summary>
        private Image floorLampOverlay;

        /// <summary>
        /// The image for the table lamp.
        /// </summary>
        private Image tableLampOverlay;

        /// <summary>
        /// The image for the ceiling light.
        /// </summary>
        private Image ceilingLightOverlay;

        /// <summary>
        /// The image for the aircondition.
        /// </summary>
        private Image airconditionOverlay;

        /// <summary>
        /// The image for the radiator.
        /// </summary>
        private Image radiatorOverlay;

        /// <summary>
        /// The base image scaled according to the control size.
        /// </summary>
        private Image baseImageScaled;

        /// <summary>
        /// The floor lamp image scaled according to the control size.
        /// </summary>
        private Image floorLampOverlayScaled;

        /// <summary>
        /// The table lamp image scaled according to the control size.
        /// </summary>
        private Image tableLampOverlayScaled;

        /// <summary>
        /// The ceiling light image scaled according to the control size.
        /// </summary>
        private Image ceilingLightOverlayScaled;

        /// <summary>
        /// The aircondition image scaled according to the control size.
        /// </summary>
        private Image airconditionOverlayScaled;

        /// <summary>
        /// The radiator image scaled according to the control size.
        /// </summary>
        private Image radiatorOverlayScaled;

        /// <summary>
        /// The base image.
        /// </summary>
        private Image baseImage = Resources.brirara_ha_img_00_basis_house;
        
        /// <summary>
        /// The timer for the garage door motion.
        /// </summary>
        private Timer garageDoorTimer;

        /// <summary>
        /// The collection of images to animate the garage door motion.
        /// </summary>
        private Image[] garageDoorOverlays = new Image[]
            {
                Resources.brirara_ha_img_04_garage_open_cropped_at_92x694,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_27,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_26,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_25,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_24,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_23,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_22,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_21,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_20,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_19,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_18,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_17,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_16,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_15,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_14,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_13,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_12,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_11,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_10,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_9,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_8,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_7,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_6,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_5,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_4,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_3,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_2,
                Resources.brirara_ha_img_04_garage_close_cropped_at_92x694_1,
            };

        /// <summary>
        /// The garage door sprites scaled according to the control size.
        /// </summary>
        private Image[] garageDoorOverlaysScaled = new Image[28];

        /// <summary>
        /// The current sprite.
        /// </summary>
        private int currentGarageDoorSprite = 0;

        /// <summary>
        /// The display style.
        /// </summary>
        private DisplayStyle displayStyle;
        #endregion

        #region construction & destruction
        /// <summary>
        /// Initialize a new instance of this class.
        /// </summary>
        public PictureControl()
        {
            // Opaque and AllPaintingInWmPaint skip the separate background erase, so OnPaint must
            // fill the whole client area itself. OptimizedDoubleBuffer then hides the intermediate
            // drawing steps, and ResizeRedraw repaints the whole control after every resize.
            const ControlStyles all 
                = ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque
                    | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                    | ControlStyles.ResizeRedraw;

            // set control styles
            SetStyle(all, true);

            // initialize the garage door timer
            this.garageDoorTimer = new Timer();
            // With 28 sprites a full open or close run takes 27 ticks, which is about 2.7 seconds
            // at 100 ms per tick.
            this.garageDoorTimer.Interval = 100;
            // The Windows Forms timer raises Tick on the UI thread, so the sprite index and the
            // caches are shared with OnPaint without locking.
            this.garageDoorTimer.Tick += 
                new EventHandler(this.garageDoorTimer_Tick);
        }

        /// <summary>
        /// Executes for each time the timer triggers.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing 
        /// the event data.</param>
        private void garageDoorTimer_Tick(object sender, EventArgs e)
        {
            // play the animation
            if (0 != (this.displayStyle & DisplayStyle.CloseGarageDoor))
            {
                // garage door moves downwards
                if (++this.currentGarageDoorSprite >= this.garageDoorOverlays.Length - 1)
                {
                    // The sprite array runs from the open picture at index 0 to the last closing
                    // frame at index Length - 1, so closing counts up and is clamped at the end.
                    this.currentGarageDoorSprite = this.garageDoorOverlays.Length - 1;
                    // Stopping here leaves the final frame on screen. A later change of the garage
                    // flag restarts the timer from this index.
                    this.garageDoorTimer.Enabled = false;
                }
            }
            else
            {
                // garage door moves upwards

                if (--this.currentGarageDoorSprite <= 0)
                {
                    // Opening counts back down to index 0, the open picture, and stops there.
                    this.currentGarageDoorSprite = 0;
                    this.garageDoorTimer.Enabled = false;
                }
            }

            // request redrawing of the picture box
            this.Invalidate();
        }
        #endregion

        #region properties
        /// <summary>
        /// <para>
        /// Sets and gets the display style.
        /// </para>
        /// </summary>
        /// <value>
        /// <para>
        /// The display style.
        /// </para>
        /// </value>
        public DisplayStyle DisplayStyle
        {
            get
            {
                return this.displayStyle;
            }
            set
            {
                // renew display only when display style has really changed
                if (this.displayStyle != value)
                {
                    // check if the moving garage door is being set and initiate an
                    // animation, if so
                    if (0 != ((value ^ this.displayStyle) & DisplayStyle.CloseGarageDoor))
                    {
                        // The XOR keeps only the flags that differ, so only a change of the
                        // CloseGarageDoor bit starts the animation. If the timer is already
                        // running, the direction reverses from the current sprite on the next
                        // tick.
                        this.garageDoorTimer.Enabled = true;
                    }
                    
                    // set display style field
                    this.displayStyle = value;
                    
                    // redraw the screen
                    if (false == this.garageDoorTimer.Enabled)
                    {
                        // While the animation runs, every tick invalidates anyway, so other flag
                        // changes show up on the next tick instead of here.
                        this.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the default size of the control.
        /// </summary>
        /// <value>
        /// The default size of the control.
        /// </value>
        protected override Size DefaultSize
        {
            get
            {
                return base.DefaultSize;
            }
        }

        /// <summary>
        /// Gets the preferred size of the control.
        /// </summary>
        /// <param name="proposedSize">The proposed size of the control.</param>
        /// <returns>Size required for the view.</returns>
        public override Size GetPreferredSize(Size proposedSize)
        {
            // The proposed size is ignored. The result is always the native image size of 1419 by
            // 818 plus padding and the non-client border, which gives a scale factor of exactly 1.
            return this.SizeFromClientSize(Size.Empty) + new Size(DefaultImageWidth, DefaultImageHeight) + this.Padding.Size;
        }
        #endregion

        #region overridden methods
        /// <summary>
        /// Executes if the Padding property has changed.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnPaddingChanged(EventArgs e)
        {
            base.OnPaddingChanged(e);
            // Padding changes the scale factor without necessarily resizing the control, so the
            // cached bitmaps are dropped and a repaint is requested here.
            this.InvalidateImages(false);
            this.Invalidate();
        }

        /// <summary>
        /// Executes if the control has been resized.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the 
        /// event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // There is no Invalidate here because the ResizeRedraw style already repaints after a
            // resize. The dropped caches are rebuilt at the new scale during that paint.
            this.InvalidateImages(false);
        }

        /// <summary>
        /// Executes if the control has to be repainted.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.PaintEventArgs"/> 
        /// instance containing the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // get the used graphics instance
            Graphics g = e.Graphics;

            // get scaling factor
            float scaleFactor = this.ImageScaleFactor;

            // calculate virtual size (missing rows or columns are empty)
            int virtualClientLeft 
                = this.ClientRectangle.Left + this.Padding.Left;
            // Only the left and top padding move the picture. The image is anchored at that
            // corner, and any space right of or below it stays in the background colour.
            int virtualClientTop = this.ClientRectangle.Top + this.Padding.Top;

            // clear background
            g.Clear(this.BackColor);

            // define graphics properties
            g.CompositingMode = CompositingMode.SourceOver;
            // HighSpeed is enough because everything drawn here is already scaled. The costly
            // resampling happens once, in ResizeImageToControlBounds.
            g.CompositingQuality = CompositingQuality.HighSpeed;

            // paint empty house
            if (null == this.baseImage)
            {
                // The base image is reloaded from the resources after InvalidateImages(true) has
                // released it.
                this.baseImage = 
                    Resources.brirara_ha_img_00_basis_house;
            }

            if (null == this.baseImageScaled)
            {
                if (null == (this.baseImageScaled = 
                    this.ResizeImageToControlBounds(this.baseImage)))
                {
                    // A null result means a scale factor of 0, when padding leaves no room.
                    // Painting stops after clearing the background, and because the cache stays
                    // null the next paint tries again.
                    return;
                }
            }
            // Each cached bitmap already has its final size, so drawing it unscaled avoids
            // resampling on every paint.
            g.DrawImageUnscaled(
                this.baseImageScaled, virtualClientLeft, virtualClientTop);

            // paint table lamp overlay
            if (0 != (this.displayStyle & DisplayStyle.TableLamp))
            {
                if (null == this.tableLampOverlay)
                {
                    // Unscaled overlays are loaded on first use only, so devices that are never
                    // switched on never load their images.
                    this.tableLampOverlay =
                        Resources.brirara_ha_img_06_esstisch_on_cropped_at_1733x828;
                }

                // The scaled overlay is built once and stays valid until a resize or padding
                // change discards it.
                if (null == this.tableLampOverlayScaled)
                {
                    this.tableLampOverlayScaled
                        = this.ResizeImageToControlBounds(this.tableLampOverlay);
                }
                // Overlay offsets are in pixels of the unscaled base image and are scaled and
                // truncated like the bitmaps. At a scale of 0.5 the table lamp lands at 346, 165
                // from the padded corner.
                g.DrawImageUnscaled(this.tableLampOverlayScaled,
                    virtualClientLeft 
                        + (int)(TableLampOverlayOffsetX * scaleFactor),
                    virtualClientTop 
                        + (int)(TableLampOverlayOffsetY * scaleFactor));
            }

            // paint floor lamp overlay
            if (0 != (this.displayStyle & DisplayStyle.FloorLamp))
            {
                if (null == this.floorLampOverlay)
                {
                    this.floorLampOverlay =
                        Resources.brirara_ha_img_05_stehlampe_on_cropped_at_1260x1119;
                }

                if (null == this.floorLampOverlayScaled)
                {
                    this.floorLampOverlayScaled 
                        = this.ResizeImageToControlBounds(this.floorLampOverlay);
                }
                // Overlays are painted in this fixed order over the base image, and each later one
                // covers earlier ones where they overlap.
                g.DrawImageUnscaled(this.floorLampOverlayScaled,
                    virtualClientLeft 
                        + (int)(FloorLampOverlayOffsetX * scaleFactor),
                    virtualClientTop 
                        + (int)(FloorLampOverlayOffsetY * scaleFactor));
            }
            
            // paint ceiling light overlay.
            if (0 != (this.displayStyle & DisplayStyle.CeilingLamp))
            {
                if (null == this.ceilingLightOverlay)
                {
                    this.ceilingLightOverlay =
                        Resources.brirara_ha_img_07_deckenlicht_on_cropped_at_861x164;
                }

                if (null == this.ceilingLightOverlayScaled)
                {
                    this.ceilingLightOverlayScaled 
                        = this.ResizeImageToControlBounds(this.ceilingLightOverlay);
                }
                g.DrawImageUnscaled(this.ceilingLightOverlayScaled,
                    virtualClientLeft 
                        + (int)(CeilingLightOverlayOffsetX * scaleFactor),
                    virtualClientTop 
                        + (int)(CeilingLightOverlayOffsetY * scaleFactor));
            }

            // paint aircondition overlay
            if (0 != (this.displayStyle & DisplayStyle.Aircondition))
            {
                if (null == this.airconditionOverlay)
                {
                    this.airconditionOverlay =
                        Resources.brirara_ha_img_09_klima_on_cropped_at_2050x721;
                }

                if (null == this.airconditionOverlayScaled)
                {
                    this.airconditionOverlayScaled 
                        = this.ResizeImageToControlBounds(this.airconditionOverlay);
                }
                g.DrawImageUnscaled(this.airconditionOverlayScaled,
                    virtualClientLeft 
                        + (int)(AirconditionOverlayOffsetX * scaleFactor),
                    virtualClientTop 
                        + (int)(AirconditionOverlayOffsetY * scaleFactor));
            }

            // paint radiator overlay
            if (0 != (this.displayStyle & DisplayStyle.Radiator))
            {
                if (null == this.radiatorOverlay)
                {
                    this.radiatorOverlay =
                        Resources.brirara_ha_img_08_heizung_on_cropped_at_1020x883;
                }

                if (null == this.radiatorOverlayScaled)
                {
                    this.radiatorOverlayScaled 
                        = this.ResizeImageToControlBounds(this.radiatorOverlay);
                }
                g.DrawImageUnscaled(this.radiatorOverlayScaled,
                    virtualClientLeft 
                        + (int)(RadiatorOverlayOffsetX * scaleFactor),
                    virtualClientTop 
                        + (int)(RadiatorOverlayOffsetY * scaleFactor));
            }

            // paint the garage door overlay
            if (null == this.garageDoorOverlaysScaled[this.currentGarageDoorSprite])
            {
                // The garage door is painted on every paint regardless of the style flags. Only
                // sprites actually shown are scaled, each once per control size. The scaled array
                // has a fixed 28 entries and must keep the same length as garageDoorOverlays.
                this.garageDoorOverlaysScaled[this.currentGarageDoorSprite]
                    = this.ResizeImageToControlBounds(
                        this.garageDoorOverlays[this.currentGarageDoorSprite]
                    );
            }
            g.DrawImageUnscaled(
                this.garageDoorOverlaysScaled[this.currentGarageDoorSprite],
                virtualClientLeft + (int)(GarageDoorOverlayOffsetX * scaleFactor),
                virtualClientTop + (int)(GarageDoorOverlayOffsetY * scaleFactor)
            );
        }
        #endregion

        #region internal helper methods
        /// <summary>
        /// Gets the image scale factor.
        /// </summary>
        /// <value>
        /// The image scale factor.
        /// </value>
        private float ImageScaleFactor
        {
            get
            {
                int availableWidth 
                    = this.ClientRectangle.Width - this.Padding.Horizontal;
                // Negative space is clamped so the factor never drops below 0, and a factor of 0
                // means there is nothing to draw.
                if (availableWidth < 0)
                {
                    availableWidth = 0;
                }
                int availableHeight 
                    = this.ClientRectangle.Height - this.Padding.Vertical;
                if (availableHeight < 0)
                {
                    availableHeight = 0;
                }
                // Taking the smaller ratio keeps the aspect ratio so the whole picture fits. For
                // example, a 2838 by 818 client area without padding gives min(2.0, 1.0) = 1.0.
                return Math.Min(
                    availableWidth / (float)DefaultImageWidth, 
                    availableHeight / (float)DefaultImageHeight);
            }
        }

        /// <summary>
        /// Resizes an image to match the control bounds.
        /// </summary>
        /// <param name="img">The image to be resized.</param>
        /// <returns>The resizes image.</returns>
        private Image ResizeImageToControlBounds(Image img)
        {
            float scaleFactor = this.ImageScaleFactor;
            // A zero factor yields null instead of a bitmap. OnPaint checks this on the base image
            // and returns before any overlay is scaled.
            if (0 == scaleFactor)
            {
                return null;
            }
            // Sizes are truncated, so an image 1419 pixels wide at a scale of 0.5 becomes 709
            // pixels wide, but kept at 1 pixel or more, since a bitmap cannot be empty.
            Bitmap bmp = new Bitmap(
                Math.Max(1, (int)(img.Width * scaleFactor)), Math.Max(1, (int)(img.Height * scaleFactor)));
            using (Graphics grph = Graphics.FromImage(bmp))
            {
                // SourceCopy writes the resampled pixels, including alpha, straight into the new
                // bitmap instead of blending them with its empty starting content.
                grph.CompositingMode = CompositingMode.SourceCopy;
                // The bicubic filter is affordable because each image is scaled only once per
                // control size.
                grph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                grph.SmoothingMode = SmoothingMode.HighQuality;
                grph.DrawImage(img, 0, 0, bmp.Width, bmp.Height);
            }
            // The caller owns the returned bitmap. The cached copies are disposed in
            // InvalidateImages.
            return bmp;
        }

        /// <summary>
        /// Invalidate all pictures which are being stored.
        /// </summary>
        /// <param name="invalidateAllImages">
        /// If true, all images will be invalidated, including the non-scaled 
        /// default images. Otherwise, only the prepared images are disposed.
        /// </param>
        private void InvalidateImages(bool invalidateAllImages)
        {
            // Only Dispose passes true here. Resize and padding changes keep the unscaled images
            // and drop only the scaled copies.
            if (invalidateAllImages)
            {
                if (null != this.baseImage)
                {
                    this.baseImage.Dispose();
                    this.baseImage = null;
                }
                if (null != this.floorLampOverlay)
                {
                    this.floorLampOverlay.Dispose();
                    this.floorLampOverlay = null;
                }
                if (null != this.tableLampOverlay)
                {
                    this.tableLampOverlay.Dispose();
                    this.tableLampOverlay = null;
                }
                if (null != this.ceilingLightOverlay)
                {
                    this.ceilingLightOverlay.Dispose();
                    this.ceilingLightOverlay = null;
                }
                if (null != this.airconditionOverlay)
                {
                    this.airconditionOverlay.Dispose();
                    this.airconditionOverlay = null;
                }
                if (null != this.radiatorOverlay)
                {
                    this.radiatorOverlay.Dispose();
                    this.radiatorOverlay = null;
                }
                for (int spriteIndex = 0; 
                    spriteIndex < this.garageDoorOverlays.Length; spriteIndex++)
                {
                    if (null != this.garageDoorOverlays[spriteIndex])
                    {
                        this.garageDoorOverlays[spriteIndex].Dispose();
                        this.garageDoorOverlays[spriteIndex] = null;
                    }
                }
            }

            // Each cache is disposed and then set to null. The null makes OnPaint rebuild it at
            // the current scale and keeps a disposed bitmap from being drawn.
            if (null != this.baseImageScaled)
            {
                this.baseImageScaled.Dispose();
                this.baseImageScaled = null;
            }
            if (null != this.floorLampOverlayScaled)
            {
                this.floorLampOverlayScaled.Dispose();
                this.floorLampOverlayScaled = null;
            }
            if (null != this.tableLampOverlayScaled)
            {
                this.tableLampOverlayScaled.Dispose();
                this.tableLampOverlayScaled = null;
            }
            if (null != this.ceilingLightOverlayScaled)
            {
                this.ceilingLightOverlayScaled.Dispose();
                this.ceilingLightOverlayScaled = null;
            }
            if (null != this.airconditionOverlayScaled)
            {
                this.airconditionOverlayScaled.Dispose();
                this.airconditionOverlayScaled = null;
            }
            if (null != this.radiatorOverlayScaled)
            {
                this.radiatorOverlayScaled.Dispose();
                this.radiatorOverlayScaled = null;
            }
            // Clearing every sprite slot forces each garage door frame to be rescaled the next
            // time it is shown.
            for (int spriteIndex = 0;
                    spriteIndex < this.garageDoorOverlaysScaled.Length; spriteIndex++)
            {
                if (null != this.garageDoorOverlaysScaled[spriteIndex])
                {
                    this.garageDoorOverlaysScaled[spriteIndex].Dispose();
                    this.garageDoorOverlaysScaled[spriteIndex] = null;
                }
            }
        }
        #endregion

        #region IDisposable Member 'overrides'
        /// <summary>
        /// Releases the unmanaged resources used by this class, and 
        /// optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// If disposing equals true, the method has been called directly or 
        /// indirectly by a user's code. Managed and unmanaged resources can 
        /// be disposed. If disposing equals false, the method has been 
        /// called by the runtime from inside the finalizer and you should 
        /// not reference other objects. Only unmanaged resources can be 
        /// disposed.
        /// </param>
        protected override void 
        Dispose(bool disposing)
        {
            // Images and the timer are touched only when disposing is true, because during
            // finalization these managed objects may already be gone.
            if (disposing)
            {
                this.InvalidateImages(true);
                // Disposing the timer stops further ticks, so no Invalidate runs on a disposed
                // control.
                this.garageDoorTimer.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
