/*
 * Chooses the app's starting page from the saved login state: a logged-in user whose details show
 * Confirmed lands on Admin, a logged-in unconfirmed user lands on Conformation, and anyone not
 * logged in lands on HomePage.
 */
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Dalvanex.Renderer;
using Dalvanex.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Dalvanex
{
    public class App : Xamarin.Forms.Application
	{
		public App ()
        {
            // The task is not awaited, so the constructor returns before MainPage is set; the page
            // appears only once the login check, and for logged-in users the detail fetch, has
            // completed.
            getdetail();
		}

        ModelUserLogin Loguser;
        private async Task getdetail()
        {
            if (await Helper.CheckuserLogin(Helper.userinfo))
            {
                Loguser = await Helper.getuserdetail();
                if (Loguser.Confirmed)
                {
                    MainPage = new ViewPage.Admin();                } else
                {
                    MainPage = new ViewPage.Conformation();
                }
            }
            else
            {
                MainPage = new ViewPage.HomePage();
            }
        }
		protected override void OnStart ()
		{
			// Handle when your app starts
		}

		protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}
	}
}
