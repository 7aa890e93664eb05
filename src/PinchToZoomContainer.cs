using System;
using Xamarin.Forms;

namespace Quaveno
{
    /// <summary>
    /// Holds one view that a pinch scales, never below its own size, about the point between the
    /// fingers, and that a pan moves as long as it still covers the container.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        double startScale = 1;
        double xOffset, yOffset;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += onPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += onPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        void onPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                case GestureStatus.Started:
                    startScale = Content.Scale;
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;
                case GestureStatus.Running:
                    double oldScale = Content.Scale;
                    double newScale = Math.Max(1, oldScale + (e.Scale - 1) * startScale);
                    // The point under the fingers stays where it is while the scale changes.
                    double originX = e.ScaleOrigin.X * Content.Width;
                    double originY = e.ScaleOrigin.Y * Content.Height;
                    Content.Scale = newScale;
                    moveTo(originX - (originX - Content.TranslationX) * newScale / oldScale,
                        originY - (originY - Content.TranslationY) * newScale / oldScale);
                    break;
                case GestureStatus.Completed:
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }

        void onPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    moveTo(xOffset + e.TotalX, yOffset + e.TotalY);
                    break;
                case GestureStatus.Completed:
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }

        /// <summary>
        /// With the anchor at the top left, the scaled view covers the container while its
        /// translation lies between size * (1 - scale) and 0.
        /// </summary>
        void moveTo(double x, double y)
        {
            Content.TranslationX = Math.Min(0, Math.Max(Content.Width * (1 - Content.Scale), x));
            Content.TranslationY = Math.Min(0, Math.Max(Content.Height * (1 - Content.Scale), y));
        }
    }
}
