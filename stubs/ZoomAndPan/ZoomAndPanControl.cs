// Stand-in for the ZoomAndPan library's ZoomAndPanControl, which no registry here serves: a content control that shows
// its content scaled by ContentScale and moved by the content offsets.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZoomAndPan
{
    public class ZoomAndPanControl : ContentControl
    {
        public static readonly DependencyProperty ContentScaleProperty =
            DependencyProperty.Register("ContentScale", typeof(double), typeof(ZoomAndPanControl), new PropertyMetadata(1.0, Transform_Changed));

        public static readonly DependencyProperty ContentOffsetXProperty =
            DependencyProperty.Register("ContentOffsetX", typeof(double), typeof(ZoomAndPanControl), new PropertyMetadata(0.0, Transform_Changed));

        public static readonly DependencyProperty ContentOffsetYProperty =
            DependencyProperty.Register("ContentOffsetY", typeof(double), typeof(ZoomAndPanControl), new PropertyMetadata(0.0, Transform_Changed));

        private readonly ScaleTransform scale = new ScaleTransform();
        private readonly TranslateTransform offset = new TranslateTransform();

        public ZoomAndPanControl()
        {
            ClipToBounds = true;
        }

        public double ContentScale
        {
            get { return (double)GetValue(ContentScaleProperty); }
            set { SetValue(ContentScaleProperty, value); }
        }

        public double ContentOffsetX
        {
            get { return (double)GetValue(ContentOffsetXProperty); }
            set { SetValue(ContentOffsetXProperty, value); }
        }

        public double ContentOffsetY
        {
            get { return (double)GetValue(ContentOffsetYProperty); }
            set { SetValue(ContentOffsetYProperty, value); }
        }

        /// <summary>
        /// Zooms to the new scale, keeping the content point where it is on the screen.
        /// </summary>
        public void ZoomAboutPoint(double newContentScale, Point contentZoomFocus)
        {
            double ratio = ContentScale / newContentScale;
            ContentOffsetX = contentZoomFocus.X - (contentZoomFocus.X - ContentOffsetX) * ratio;
            ContentOffsetY = contentZoomFocus.Y - (contentZoomFocus.Y - ContentOffsetY) * ratio;
            ContentScale = newContentScale;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent is UIElement element)
            {
                element.RenderTransform = new TransformGroup { Children = { offset, scale } };
            }
        }

        private static void Transform_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ZoomAndPanControl)d;
            control.scale.ScaleX = control.scale.ScaleY = control.ContentScale;
            control.offset.X = -control.ContentOffsetX;
            control.offset.Y = -control.ContentOffsetY;
        }
    }
}
