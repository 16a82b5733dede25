/*
 * Extends the platform grid with bindable border, background, size and tag settings. It sets row
 * and column spacing to zero and re-raises pinch and tap gestures as its own Pinched and Tapped
 * events, with the grid as sender. The pinch recognizer is attached in the constructor. The tap
 * recognizer is attached only during a later layout pass, once Tapped has a subscriber. A handler
 * added after construction therefore starts receiving taps after the next layout change. The
 * addedTap field is shared between passes and stops repeated layouts from stacking duplicate
 * recognizers.
 */
using System;

using Xamarin.Forms;

namespace Dalvanex.Renderer
{
    public class PrinolorGrid : Grid
    {
        public static BindableProperty BorderColorProperty = BindableProperty.Create<PrinolorGrid, Color>(o => o.BorderColor, Color.Transparent);
        public static BindableProperty InnerBackgroundColorProperty = BindableProperty.Create<PrinolorGrid, Color>(o => o.InnerBackground, Color.Transparent);
        public static BindableProperty BorderWidthProperty = BindableProperty.Create<PrinolorGrid, float>(o => o.BorderWidth, 0);
        public static BindableProperty BorderRadiusProperty = BindableProperty.Create<PrinolorGrid, Thickness>(o => o.BorderRadius, new Thickness(0));
        /// <summary>
        /// Defaults of 100 and 50 are plain stored numbers. Nothing here links them to WidthRequest
        /// or HeightRequest.
        /// </summary>
        public static BindableProperty WidthValueProperty = BindableProperty.Create<PrinolorGrid, int>(o => o.WidthValue, 100);
        public static BindableProperty HeightValueProperty = BindableProperty.Create<PrinolorGrid, int>(o => o.HeightValue, 50);
        /// <summary>
        /// The property is typed object but defaults to an empty string, so an unset Tag reads back
        /// as "" and not null.
        /// </summary>
        public static BindableProperty TagProperty = BindableProperty.Create<PrinolorGrid, object>(o => o.Tag, string.Empty);
        public PrinolorGrid() : base()
        {
            this.RowSpacing = 0;
            this.ColumnSpacing = 0;
            // The tap recognizer is set up here and not in the constructor, because subscribers
            // are normally attached only after the grid has been built.
            this.LayoutChanged += PrinolorGrid_LayoutChanged;
            var pinchGesRecognize = new PinchGestureRecognizer();
            pinchGesRecognize.PinchUpdated += PinchGesRecognize_PinchUpdated;
            this.GestureRecognizers.Add(pinchGesRecognize);
        }

        /// <summary>The recognizer that raises Tapped, once a layout pass has added it.</summary>
        TapGestureRecognizer addedTap;

        void PrinolorGrid_LayoutChanged(object sender, EventArgs e)
        {
            // No recognizer is added while Tapped has no subscribers, and only one is ever added.
            if (Tapped != null)
            {
                // A new recognizer is created before the duplicate check and is simply dropped if
                // the check returns early.
                var tapGesRecognize = new TapGestureRecognizer();
                if (this.GestureRecognizers.Count > 0)
                {
                    foreach (var item in this.GestureRecognizers)
                    {
                        // This is a reference comparison. On the first pass addedTap is null and
                        // none of the entries matches, so one recognizer is added. If addedTap is
                        // later removed from GestureRecognizers, the next pass adds a fresh one.
                        if (item == addedTap)
                        {
                            return;
                        }
                    }
                }
                tapGesRecognize.Tapped += OnGdTapped;
                addedTap = tapGesRecognize;
                this.GestureRecognizers.Add(tapGesRecognize);
            }
        }

        void PrinolorGrid_SizeChanged(object sender, EventArgs e)
        {
        }

        public event EventHandler Tapped;
        public event EventHandler<PinchGestureUpdatedEventArgs> Pinched;

        void OnGdTapped(object sender, EventArgs args)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = Tapped;
            if (handler != null)
            {
                // The grid is passed as sender in place of the recognizer, so subscribers can cast
                // sender back to this control.
                handler(this, args);
            }
        }
        void PinchGesRecognize_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            var handler = Pinched;
            if (handler != null)
            {
                // The pinch event arguments, such as scale and status, pass through unchanged.
                // Only the sender is replaced.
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

        public Thickness BorderRadius
        {
            set { SetValue(BorderRadiusProperty, value); }
            get { return (Thickness)GetValue(BorderRadiusProperty); }
        }

        public int WidthValue
        {
            set { SetValue(WidthValueProperty, value); }
            get { return (int)GetValue(WidthValueProperty); }
        }

        public int HeightValue
        {
            set { SetValue(HeightValueProperty, value); }
            get { return (int)GetValue(HeightValueProperty); }
        }

        public object Tag
        {
            set { SetValue(TagProperty, value); }
            get { return GetValue(TagProperty); }
        }
    }
}
