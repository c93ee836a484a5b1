/*
 * Adds pinch and pan recognizers to the image. Pinching multiplies Scale and never lets it drop
 * below 1. Panning moves the translation, and only while Scale is above 1.
 */
using System;
using Xamarin.Forms;

namespace MobileClient.Controls
{
    /// <summary>
    /// An image that pinches to zoom, never below its own size, and pans while zoomed.
    /// </summary>
    public class ZoomImage : Image
    {
        /// <summary>
        /// These hold the translation at the start of a pan. TotalX and TotalY are offsets from the
        /// gesture's start, so they are added to these values and not to the current translation.
        /// </summary>
        double _panStartX;
        double _panStartY;

        public ZoomImage()
        {
            var pinchGestureRecognizer = new PinchGestureRecognizer();
            pinchGestureRecognizer.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGestureRecognizer);

            var panGestureRecognizer = new PanGestureRecognizer();
            panGestureRecognizer.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGestureRecognizer);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            // Only Running updates change the scale.
            if (e.Status != GestureStatus.Running)
                return;

            // Each update's scale is relative to the previous one.
            Scale = Math.Max(1, Scale * e.Scale);
            // Back at full size the image is recentred, so no offset from an earlier pan remains.
            // For example, Scale 2 with a pinch update of 0.4 gives 0.8, which is clamped to 1 and
            // also resets the translation.
            if (Scale == 1)
            {
                TranslationX = 0;
                TranslationY = 0;
            }
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _panStartX = TranslationX;
                    _panStartY = TranslationY;
                    break;
                // At Scale 1 a pan changes nothing, but Started still records the start point.
                case GestureStatus.Running when Scale > 1:
                    TranslationX = _panStartX + e.TotalX;
                    TranslationY = _panStartY + e.TotalY;
                    break;
            }
        }
    }
}
