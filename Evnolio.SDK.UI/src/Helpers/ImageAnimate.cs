/*
 * An Image that turns about its centre, one full circle per second and repeating, while it is
 * visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Evnolio.SDK.UI.Helpers
{
    /// <summary>
    /// The loading image: it turns round while it is visible.
    /// </summary>
    public class ImageAnimate : Image
    {
        private readonly RotateTransform rotation = new RotateTransform();

        public ImageAnimate()
        {
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = rotation;
            // Passing null removes the animation, so hiding the image stops the spin and the angle
            // falls back to its base value of 0.
            IsVisibleChanged += (sender, e) => rotation.BeginAnimation(RotateTransform.AngleProperty, IsVisible
                ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever }
                : null);
        }
    }
}
