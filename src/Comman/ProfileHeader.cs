/*
 * Header control that shows the signed-in user's full name and "city,state", with a back tap and a
 * home tap. The constructor fills the labels from the shared Helper.LoguserDetail cache, first
 * loading it from the stored user file if nothing is cached yet. BackDisplay shows or hides the
 * back section.
 */
using System;

using Xamarin.Forms;
using Dalvanex.Model;
using System.Diagnostics.Contracts;
using Dalvanex.HelperModel;

namespace Dalvanex.Comman
{
    public partial class ProfileHeader : UserControlView.UserControl
    {
        private ModelUserLogin Loguser;
        public ProfileHeader()
        {
            InitializeComponent();
           
            // getuserdetail is async void, so the constructor returns before the stored file is
            // read and the labels may be filled after the control appears.
            getuserdetail();
        }


        async void getuserdetail()
        {
            if (Helper.LoguserDetail == null)
            {
                Helper.LoguserDetail = await Helper.getuserdetail();
            }
            LblUserName.Text = Helper.LoguserDetail.FirstName + " " + Helper.LoguserDetail.LastName;
            LblCityName.Text = Helper.LoguserDetail.CityName + "," + Helper.LoguserDetail.StateName;
        }

        #region Event Handler


        void GdBackTap_Tapped(object sender, System.EventArgs e)
        {
            // Pops only when a modal page is on the stack, so a back tap with no modal page does
            // nothing.
            if (this.Navigation.ModalStack.Count > 0)
            {
                Navigation.PopModalAsync(false);
            }
        }

        void GdHome_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PushModalAsync(new Dalvanex.ViewPage.Admin(),false);
        }
        #endregion

        #region Property Definition

        /// <summary>Whether the back icon is shown</summary>
        public bool BackDisplay 
        { 
            get { return BackSection.IsVisible; }
            set { BackSection.IsVisible = value; }
        }
        #endregion

        
    }
}
