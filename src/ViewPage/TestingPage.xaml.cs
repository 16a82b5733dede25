/*
 * Loads its XAML-defined layout in the constructor; both tap handlers have empty bodies, so the
 * taps they handle have no effect.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvanex.ViewPage
{
    public partial class TestingPage : ContentPage
    {
        public TestingPage()
        {
            InitializeComponent();

        }


        private void GdScanLoyalty_Tapped(object sender, EventArgs e)
        {

        }

        private void GdBackTap_Tapped(object sender, EventArgs e)
        {

        }
    }
}
