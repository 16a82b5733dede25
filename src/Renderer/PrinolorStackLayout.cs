/*
 * Extends the platform stack layout with bindable border and background settings and sets child
 * spacing to zero. It re-raises tap and pinch gestures as its own Tapped and Pinched events, with
 * the layout as sender. Unlike the grid, it attaches both recognizers in the constructor, whether
 * or not anyone subscribes. A tap with no subscriber is therefore received and then ignored.
 */
using System;
using Xamarin.Forms;

namespace Dalvanex.Renderer
{
    public class PrinolorStackLayout : StackLayout
    {
        public static BindableProperty BorderColorProperty = BindableProperty.Create<PrinolorStackLayout, Color>(o => o.BorderColor, Color.Transparent);
        public static BindableProperty InnerBackgroundColorProperty = BindableProperty.Create<PrinolorStackLayout, Color>(o => o.InnerBackground, Color.Transparent);
        public static BindableProperty BorderWidthProperty = BindableProperty.Create<PrinolorStackLayout, float>(o => o.BorderWidth, 0);
        /// <summary>
        /// Here the radius is a single float for all corners, while the grid version uses a
        /// Thickness.
        /// </summary>
        public static BindableProperty BorderRadiusProperty = BindableProperty.Create<PrinolorStackLayout, float>(o => o.BorderRadius, 0);
        public PrinolorStackLayout()
        {
            this.Spacing = 0;
            // The recognizer is attached at once, so Tapped handlers added at any time after
            // construction receive taps with no layout pass needed.
            var tapGesRecognize = new TapGestureRecognizer();
            tapGesRecognize.Tapped += OnGdTapped;
            this.GestureRecognizers.Add(tapGesRecognize);
            var pinchGesRecognize = new PinchGestureRecognizer();
            pinchGesRecognize.PinchUpdated += PinchGesRecognize_PinchUpdated;
            this.GestureRecognizers.Add(pinchGesRecognize);
        }

        void TapGesRecognize_Tapped(object sender, EventArgs e)
        {
        }

        public event EventHandler Tapped;
        public event EventHandler<PinchGestureUpdatedEventArgs> Pinched;

        void OnGdTapped(object sender, EventArgs args)
        {
            // Copying to a local avoids a null call if the last subscriber detaches between the
            // check and the invocation.
            var handler = Tapped;
            if (handler != null)
            {
                handler(this, args);
            }
        }
        void PinchGesRecognize_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            var handler = Pinched;
            if (handler != null)
            {
                // The layout, not the recognizer, is the sender; the pinch arguments pass through
                // unchanged.
                handler(this, e);
            }
        }

        public Color BorderColor
        {
            set { SetValue(BorderColorProperty, value); }
            get { return (Color)GetValue(BorderColorProperty); }
        }

        public Color InnerBackground
        {
            set { SetValue(InnerBackgroundColorProperty, value); }
            get { return (Color)GetValue(InnerBackgroundColorProperty); }
        }

        public float BorderWidth
        {
            set { SetValue(BorderWidthProperty, value); }
            get { return (float)GetValue(BorderWidthProperty); }
        }

        public float BorderRadius
        {
            set { SetValue(BorderRadiusProperty, value); }
            get { return (float)GetValue(BorderRadiusProperty); }
        }
    }
}
