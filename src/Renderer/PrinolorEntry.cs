/*
 * Extends the platform text entry with bindable settings for padding, border colour, width and
 * radius, inner background colour and vertical text alignment. Each setting lives in a static
 * BindableProperty, so it can be set from bindings, styles or markup. The class itself draws
 * nothing with these values; it only stores them.
 */
using Xamarin.Forms;

namespace Dalvanex.Renderer
{
    public class PrinolorEntry : Entry
    {
        /// <summary>
        /// The generic Create takes the property name from the lambda. The default padding is 5 on
        /// every side.
        /// </summary>
        public static BindableProperty PaddingProperty = BindableProperty.Create<PrinolorEntry, Thickness>(o => o.Padding, new Thickness(5));
        public static BindableProperty BorderColorProperty = BindableProperty.Create<PrinolorEntry, Color>(o => o.BorderColor, Color.Transparent);
        /// <summary>
        /// The int literal 0 widens to the float default, so an unset border has zero width.
        /// </summary>
        public static BindableProperty BorderWidthProperty = BindableProperty.Create<PrinolorEntry, float>(o => o.BorderWidth, 0);
        public static BindableProperty InnerBackgroundColorProperty = BindableProperty.Create<PrinolorEntry, Color>(o => o.InnerBackground, Color.Transparent);
        public static BindableProperty BorderRadiusProperty = BindableProperty.Create<PrinolorEntry, float>(o => o.BorderRadius, 0.0f);
        /// <summary>
        /// Text is centred vertically unless this is set.
        /// </summary>
        public static BindableProperty VerticaltextAlignmentProperty = BindableProperty.Create<PrinolorEntry, TextAlignment>(o => o.VerticaltextAlignment, TextAlignment.Center);


        public PrinolorEntry() : base()
        {
            // This default is set in the constructor, so a HeightRequest given in markup or after
            // construction replaces it.
            this.HeightRequest = 30;
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public Color BorderColor
        {
            set { SetValue(BorderColorProperty, value); }
            get { return (Color)GetValue(BorderColorProperty); }
        }

        public float BorderWidth
        {
            set { SetValue(BorderWidthProperty, value); }
            get { return (float)GetValue(BorderWidthProperty); }
        }

        public Color InnerBackground
        {
            set { SetValue(InnerBackgroundColorProperty, value); }
            get { return (Color)GetValue(InnerBackgroundColorProperty); }
        }

        public float BorderRadius
        {
            set { SetValue(BorderRadiusProperty, value); }
            get { return (float)GetValue(BorderRadiusProperty); }
        }

        public TextAlignment VerticaltextAlignment
        {
            set { SetValue(VerticaltextAlignmentProperty, value); }
            get { return (TextAlignment)GetValue(VerticaltextAlignmentProperty); }
        }
    }
}
