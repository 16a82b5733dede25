/*
 * Takes the profile data returned by a Google or Facebook sign-in and posts it as a form to a
 * backend login service. The selected media type is set in the constructor, and it decides which
 * profile field is filled and which endpoint is called. Login_Complated must store the profile
 * before WsSocialcall reads it. On success the returned user record is saved to a file, and the
 * page opens either the admin page or a profile update page. Failures are shown to the user as
 * alerts.
 */
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Dalvanex.Social;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace Dalvanex.ViewPage
{
    public partial class SocialLogin : ContentPage
    {
        /// <summary>
        /// A new client is created on every WsSocialcall, so headers from an earlier call are not
        /// reused.
        /// </summary>
        private HttpClient client;
        /// <summary>
        /// Only one of these two profiles is filled, the one that matches SelLoginType; the other
        /// stays null.
        /// </summary>
        private GoogleUserDetails Googleuserprofile;
        private FaceBookUserDetail Fbuserprofile;
        public Helper.SocialMedia SelLoginType { get; set; }
        public SocialLogin(Helper.SocialMedia Mediatype)
        {
            SelLoginType = Mediatype;
            InitializeComponent();
        }
        protected override void OnDisappearing()
        {

        }
        /// <summary>
        /// The cast throws if data is not the profile type that matches SelLoginType. Because this
        /// method is async void, that exception never reaches a caller.
        /// </summary>
        public async void Login_Complated(object data)
        {
            if (SelLoginType == Helper.SocialMedia.Google)
            {
                Googleuserprofile = (GoogleUserDetails)data;
            }
            else
            {
                Fbuserprofile = (FaceBookUserDetail)data;
            }
            // The bool result is discarded; every failure has already been shown as an alert
            // inside WsSocialcall.
            await WsSocialcall();
        }
        public async Task<bool> WsSocialcall()
        {
            try
            {
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
                client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
                client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
                // Caps the buffered response body at 50,000,000 bytes.
                client.MaxResponseContentBufferSize = 50000000;
                Dictionary<object, object> Param = new Dictionary<object, object>();
                if (SelLoginType == Helper.SocialMedia.Facebook)
                {
                    Param.Add("AccessToken", Fbuserprofile.AccessToken);
                }
                else
                {
                    Param.Add("Email", Googleuserprofile.email);
                    Param.Add("FirstName", Googleuserprofile.given_name ?? string.Empty);
                    Param.Add("Gender", Googleuserprofile.Gender != null ? Googleuserprofile.Gender : string.Empty);
                    Param.Add("Id", Googleuserprofile.id);
                    Param.Add("ImageUrl", Googleuserprofile.picture ?? string.Empty);
                    Param.Add("LastName", Googleuserprofile.family_name ?? string.Empty);
                    Param.Add("Name", Googleuserprofile.name ?? string.Empty);

                }
                var httpBody = string.Join("&", Param.Select(nv => nv.Key + "=" + WebUtility.UrlEncode(nv.Value.ToString())));

                StringContent content = new StringContent(httpBody, Encoding.UTF8,
                                           Helper.EncodeContentType);

                HttpResponseMessage response = null;
                try
                {
                    if (SelLoginType == Helper.SocialMedia.Facebook)
                    {
                        response = await client.PostAsync(new Uri(Helper.WSFb_login), content);
                        // The Facebook log masks the token, while the Google log below writes the
                        // full form body.
                        Helper.PrintLog("AccessToken=***", Helper.WSFb_login, Helper.EncodeContentType);
                    }
                    else
                    {
                        response = await client.PostAsync(new Uri(Helper.WSGoogle_login), content);
                        Helper.PrintLog(httpBody, Helper.WSGoogle_login, Helper.EncodeContentType);
                    }

                    // The body is read before the status check so that both the success and the
                    // error branches can use it.
                    string Result = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        if (SelLoginType == Helper.SocialMedia.Facebook)
                        {
                            Helper.PrintLog(Result, Helper.WSFb_login, "Response");
                        }
                        else
                        {
                            Helper.PrintLog(Result, Helper.WSGoogle_login, "Response");
                        }
                        JToken id = JToken.Parse(Result);
                        Model_Default Default_Res = new Model_Default();
                        // These casts throw if a token is missing or has the wrong type; the inner
                        // catch turns that into an alert.
                        Default_Res.Status = (bool)id.SelectToken("Status");
                        Default_Res.StatusCode = (int)id.SelectToken("StatusCode");
                        Default_Res.Message = (string)id.SelectToken("Message");
                        if (Default_Res.Status == Helper.SuccesStatus)
                        {
                            var UserResult = JsonConvert.DeserializeObject<ModelUserLogin>(id.SelectToken("Result").ToString());
                            // The raw Result JSON is written under Helper.userinfo before any
                            // navigation, so the page opened next can read the stored user.
                            await Helper.CreateFileAsync(Helper.userinfo, id.SelectToken("Result").ToString());
                            // Confirmed users go to the admin page. Others go to profile update,
                            // tagged with the sign-up type that matches the media used.
                            if (UserResult.Confirmed)
                            {
                                await Navigation.PushModalAsync(new Admin(), false);
                            }
                            else
                            {
                                if (SelLoginType == Helper.SocialMedia.Facebook)
                                {
                                    await Navigation.PushModalAsync(new ProfileUpdate(Helper.SignUpTypeEnum.FaceBookUser), false);
                                }
                                else
                                {
                                    await Navigation.PushModalAsync(new ProfileUpdate(Helper.SignUpTypeEnum.GoogleUser), false);
                                }
                            }
                        }
                        else
                        {
                            await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                        }

                    }
                    else
                    {
                        // A non-success body that is not valid JSON makes this deserialize throw,
                        // and the inner catch shows that exception's message instead.
                        Model_Default Default_Res = JsonConvert.DeserializeObject<Model_Default>(Result);
                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                    }
                }
                catch (Exception exR)
                {
                    await DisplayAlert(Helper.AppTitle, exR.Message, Helper.Ok);
                    return false;
                }


            }
            catch (Exception ex)
            {
                await DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
                return false;
            }
            // True also covers a server-reported failure that was shown as an alert; only an
            // exception produces false.
            return true;

        }
        protected override async void OnAppearing()
        {

        }
        public void OnSocialAuthComplete()
        {
        }
        protected override bool OnBackButtonPressed()
        {

            // Returning false leaves back-button handling to the platform's default behaviour.
            return false;

        }
    }
}
