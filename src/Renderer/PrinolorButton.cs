/*
 * Extends the standard button with two bindable properties: a Padding thickness that defaults to
 * 15 on every side, and an untyped Tag value that defaults to an empty string.
 */
using System;
using Xamarin.Forms;

namespace Dalvanex.Renderer
{
    public class PrinolorButton : Button
    {
        /// <summary>
        /// Values set in code, styles or bindings all go through this property, so the 15 default
        /// holds only until one of them sets it.
        /// </summary>
        public static BindableProperty PaddingProperty = BindableProperty.Create<PrinolorButton, Thickness>(o => o.Padding, new Thickness(15));



        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>The tag.</value>
        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }
        public static BindableProperty TagProperty = BindableProperty.Create<PrinolorGrid, object>(o => o.Tag, String.Empty);
    }
}
