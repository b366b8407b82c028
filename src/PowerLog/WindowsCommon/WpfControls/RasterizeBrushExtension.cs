/*
 * XAML markup extension that renders a brush once into a fixed-size bitmap and returns an
 * ImageBrush built on that bitmap. Width and Height set the bitmap size and fall back to shared
 * static defaults when left at 0. A TileBrush with an absolute viewbox rendered at the default
 * size uses its viewbox size instead. Each instance caches its result, and changing OriginalBrush,
 * Width or Height clears the cache so the next ProvideValue renders again.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace WindowsCommon.WpfControls
{
    [MarkupExtensionReturnType(typeof(ImageBrush))]
    public class RasterizeBrushExtension : MarkupExtension
    {
        /// <summary>
        /// Guards the static defaults through their properties. ProvideValue reads the fields
        /// directly without taking this lock.
        /// </summary>
        private static object sync = new object();

        private static int defaultWidth = 640;
        private static int defaultHeight = 334;

        /// <summary>
        /// Gets or sets the default width of the rasterized brushes, if none is specified.
        /// </summary>
        public static int DefaultWidth
        {
            get
            {
                lock (sync)
                {
                    return defaultWidth;
                }
            }
            set
            {
                lock (sync)
                {
                    defaultWidth = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the default height of the rasterized brushes, if none is specified.
        /// </summary>
        public static int DefaultHeight
        {
            get
            {
                lock (sync)
                {
                    return defaultHeight;
                }
            }
            set
            {
                lock (sync)
                {
                    defaultHeight = value;
                }
            }
        }

        /// <summary>
        /// Cached result of the last render. Every setter that changes an input sets it to null.
        /// </summary>
        private Brush originalBrush;
        private ImageBrush rasteredBrush;
        private int width;
        private int height;

        public RasterizeBrushExtension()
        { }

        public RasterizeBrushExtension(Brush originalBrush) : this()
        {
            this.originalBrush = originalBrush;
        }

        /// <summary>
        /// Lets XAML give the brush as the extension's positional argument.
        /// </summary>
        [ConstructorArgument("originalBrush")]
        public Brush OriginalBrush
        {
            get
            {
                return this.originalBrush;
            }
            set
            {
                // This is a reference comparison, so assigning the same brush object keeps the
                // cached result.
                if (this.originalBrush != value)
                {
                    this.rasteredBrush = null;
                    this.originalBrush = value;
                }
            }
        }

        public int Width
        {
            get
            {
                return this.width;
            }
            set
            {
                if (this.width != value)
                {
                    this.rasteredBrush = null;
                    this.width = value;
                }
            }
        }

        public int Height
        {
            get
            {
                return this.height;
            }
            set
            {
                if (this.height != value)
                {
                    this.rasteredBrush = null;
                    this.height = value;
                }
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var renderWidth = this.width == 0 ? defaultWidth : this.width;
            var renderHeight = this.height == 0 ? defaultHeight : this.height;
            // Nothing is rendered when there is no brush or when a fallback default is 0.
            if (this.originalBrush == null || renderWidth == 0 || renderHeight == 0) return null;

            // This applies whenever both sizes equal the defaults, whether they were set that way
            // or fell back to them. Then an absolute-unit TileBrush sizes the bitmap from its
            // viewbox. For example, a viewbox at 10,20 sized 100 by 50 gives a 100 by 50 bitmap.
            if (renderWidth == defaultWidth && renderHeight == defaultHeight && this.originalBrush is TileBrush && ((TileBrush)this.originalBrush).ViewboxUnits == BrushMappingMode.Absolute)
            {
                var tileBrush = this.originalBrush as TileBrush;
                // The int casts drop any fractional part of the viewbox size.
                renderWidth = (int)(tileBrush.Viewbox.Right - tileBrush.Viewbox.Left);
                renderHeight = (int)(tileBrush.Viewbox.Bottom - tileBrush.Viewbox.Top);
            }

            // A cached brush is returned as is, so changing the static defaults later doesn't
            // rebuild it.
            if (this.rasteredBrush == null)
            {
                // At 96 DPI, one bitmap pixel equals one device-independent unit.
                RenderTargetBitmap bmp = new RenderTargetBitmap(renderWidth, renderHeight, 96, 96, PixelFormats.Default);
                Rectangle drawBrush = new Rectangle();
                drawBrush.Width = (double)renderWidth;
                drawBrush.Height = (double)renderHeight;
                drawBrush.Fill = originalBrush;
                // The rectangle is in no visual tree, so Measure and Arrange give it its layout
                // size before Render draws it.
                drawBrush.Measure(new Size(renderWidth, renderHeight));
                drawBrush.Arrange(new Rect(0, 0, renderWidth, renderHeight));
                bmp.Render(drawBrush);
                // Freezing makes the bitmap immutable and usable across threads.
                bmp.Freeze();

                this.rasteredBrush = new ImageBrush(bmp);
                var tileBrush = this.originalBrush as TileBrush;
                // Copies alignment, stretch, tiling and viewbox settings so the image maps like
                // the source TileBrush. Other brush types keep the ImageBrush defaults.
                if (tileBrush != null)
                {
                    this.rasteredBrush.AlignmentX = tileBrush.AlignmentX;
                    this.rasteredBrush.AlignmentY = tileBrush.AlignmentY;
                    this.rasteredBrush.Stretch = tileBrush.Stretch;
                    this.rasteredBrush.TileMode = tileBrush.TileMode;
                    this.rasteredBrush.Viewbox = tileBrush.Viewbox;
                    this.rasteredBrush.ViewboxUnits = tileBrush.ViewboxUnits;
                    this.rasteredBrush.Viewport = tileBrush.Viewport;
                    this.rasteredBrush.ViewportUnits = tileBrush.ViewportUnits;
                }
            }

            return this.rasteredBrush;
        }
    }
}
