/*
 * Loads the stored user each time the page appears, then asks the user-role service which role
 * that user holds and shows exactly one of three grids: admin, cashier or no role. Both requests
 * send the same auth, security-key, version and user-token headers on a fresh HttpClient kept in
 * the shared client field. The role request needs Loguser.Token, so getuserdetail must finish
 * before getUserRole runs. Tile taps open other pages modally, and logout posts to the logout
 * service, deletes the stored user info and pushes HomePage on success.
 */
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Dalvanex.Renderer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvanex.ViewPage
{
    public partial class Admin : ContentPage
    {
        /// <summary>
        /// Replaced with a new HttpClient on every role or logout request, so headers from one
        /// request never carry into the next.
        /// </summary>
        private HttpClient client;

        /// <summary>
        /// Set by getuserdetail and read by both requests for its Token; logout reloads it if the
        /// role lookup has not set it yet.
        /// </summary>
        ModelUserLogin Loguser;

        public Admin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the page is shown, including on return from the modal pages below, so the
        /// grids are refreshed from the server every time.
        /// </summary>
        protected override void OnAppearing()
        {
            getuserdetail();
        }

        /// <summary>
        /// Chains the two async steps so the role request starts only after Loguser has been
        /// loaded.
        /// </summary>
        async void getuserdetail()
        {
            Loguser = await Helper.getuserdetail();
            getUserRole();
        }

        async void getUserRole()
        {
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);
            // Caps the buffered response at 50,000,000 bytes; a larger body makes GetAsync throw,
            // which the catch below reports.
            client.MaxResponseContentBufferSize = 50000000;
            try
            {
                HttpResponseMessage response;
                response = await client.GetAsync(new Uri(Helper.WS_userrole));
                // Logs the service URL and content type after the response has arrived.
                Helper.PrintLog(Helper.WS_userrole, Helper.EncodeContentType);
                if (response.IsSuccessStatusCode)
                {

                    string result = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(result, Helper.WS_userrole, "Response");
                    var ResultToken = JToken.Parse(result);
                    var Default_Res = new Model_Default();
                    // These casts throw if the field is missing or null. The exception is caught
                    // and shown below, and the grids keep their current visibility.
                    Default_Res.Status = (bool)ResultToken.SelectToken("Status");
                    Default_Res.StatusCode = (int)ResultToken.SelectToken("StatusCode");
                    Default_Res.Message = (string)ResultToken.SelectToken("Message");

                    if (Default_Res.Status == Helper.SuccesStatus)
                    {
                        // Result holds the role object; RoleId 1 shows GdAdmin, 2 shows GdCashier,
                        // and any other value such as 0 or 3 shows GdNorole.
                        var UserRole = JsonConvert.DeserializeObject<Model_UserRole>(ResultToken.SelectToken("Result").ToString());

                        if (UserRole.RoleId == 1)
                        {
                            GdAdmin.IsVisible = true;
                            GdCashier.IsVisible = false;
                            GdNorole.IsVisible = false;
                        }else if (UserRole.RoleId == 2) //cashier
                        {
                            GdAdmin.IsVisible = false;
                            GdCashier.IsVisible = true;
                            GdNorole.IsVisible = false;
                        }else
                        {
                            GdAdmin.IsVisible = false;
                            GdCashier.IsVisible = false;
                            GdNorole.IsVisible = true;
                        }
                    }
                    else
                    {
                        // A response with Status not equal to SuccesStatus shows the server
                        // message and leaves the grids as they were.
                        await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                        return;
                    }
                }
                else
                {
                    // A non-2xx body is read as the same Status/StatusCode/Message envelope, and
                    // only its Message is shown.
                    string result = await response.Content.ReadAsStringAsync();
                    var Default_Res = JsonConvert.DeserializeObject<Model_Default>(result);
                    await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Covers failed requests, JSON parse errors and the casts above; this alert has
                // only an OK button.
                await this.DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }

        /// <summary>
        /// These tap handlers do not await the push, and each opens its page without animation.
        /// </summary>
        private void GdScanLoyalty_Tapped(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new ScanLoyaltyRewards(), false);
        }

        private void GdAddEmployee_Tapped(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new AddEmployee(), false);
        }

        private void GdMangeEmployee_Tapped(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new ManageEmployees(), false);
        }

        private void GdJoinBusiness_Tapped(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new QrCode(), false);
        }

        private void GdMyBusiness_Tapped(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new MyBussiness(), false);
        }

        /// <summary>
        /// Asks for confirmation first; choosing Cancel returns without any request.
        /// </summary>
        private async void GdLogOut_Tapped(object sender, EventArgs e)
        {
           var IsYesNo = await DisplayAlert(Helper.AppTitle, "Are you sure want to Logout?", "Yes", "Cancel");
            if (IsYesNo)
            {
                // Covers a tap that arrives before getuserdetail has finished setting Loguser.
                if (Loguser == null) Loguser = await Helper.getuserdetail();
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
                client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
                client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
                client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);
                client.MaxResponseContentBufferSize = 50000000;
                // The logout POST carries an empty body and only declares the content type.
                var stringContent = new StringContent(string.Empty, Encoding.UTF8, Helper.EncodeContentType);
                HttpResponseMessage response = null;
                try
                {
                  
                    response = await client.PostAsync(new Uri(Helper.WS_user_logout), stringContent);
                    Helper.PrintLog(string.Empty, Helper.WS_user_logout, Helper.EncodeContentType);
                    if (response.IsSuccessStatusCode)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        Helper.PrintLog(result, Helper.WS_user_logout, "Response");
                        var ResultToken = JToken.Parse(result);
                        var Default_Res = new Model_Default();
                        Default_Res.Status = (bool)ResultToken.SelectToken("Status");
                        Default_Res.StatusCode = (int)ResultToken.SelectToken("StatusCode");
                        Default_Res.Message = (string)ResultToken.SelectToken("Message");

                        if (Default_Res.Status == Helper.SuccesStatus)
                        {
                            // On success, removes the stored user file and clears the cached
                            // Helper.LoguserDetail before showing the message and opening HomePage
                            // modally over this page.
                            await Helper.DeletefileAsync(Helper.userinfo);
                            Helper.LoguserDetail = null;
                            await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                            await Navigation.PushModalAsync(new HomePage(), false);
                        }
                        else
                        {
                            await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                            return;
                        }
                    }
                    else
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        var Default_Res = JsonConvert.DeserializeObject<Model_Default>(result);
                        await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    await this.DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
                }
            }

        }
    }
}
