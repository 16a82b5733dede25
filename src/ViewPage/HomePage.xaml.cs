/*
 * Drives the sign-in page. A tap shows the email/password panel GdEmailLog, and the panel is
 * hidden again whenever the page appears, is closed, or forgot-password is chosen. The login
 * button posts the two fields form-encoded to the login endpoint. On success it copies the
 * response's Token header into the parsed user, saves that user to the user info file, and opens
 * Admin or Conformation depending on Confirmed. The Facebook and Google buttons open SocialLogin
 * with the matching provider, and forgot-password opens ChangePassword, all as unanimated modals.
 */
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Dalvanex.Renderer;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;


namespace Dalvanex.ViewPage
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// A new client is assigned on each login tap, with the same headers and buffer limit as
        /// the Conformation page.
        /// </summary>
        HttpClient client;
        public HomePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The override is empty and does not call the base method.
        /// </summary>
        protected override void OnDisappearing()
        {
        }

        /// <summary>
        /// This runs on every appearance, including a return after a modal page is popped, so the
        /// panel always starts closed.
        /// </summary>
        protected override void OnAppearing()
        {
            GdEmailLog.IsVisible = false;
        }
        /// <summary>
        /// The base method is called but its result is discarded. Returning false leaves the back
        /// press to the platform's default handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return false;
        }
        void GdEmail_Tapped(object sender, EventArgs e)
        {

            GdEmailLog.IsVisible = true;
        }
        async void btnDalvanex_Click(object sender, EventArgs e)
        {
            try
            {
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
                client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
                client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
                client.MaxResponseContentBufferSize = 50000000;
                // An entry left empty (null Text) is sent as an empty string, and the server's
                // Message reports the result.
                Dictionary<object, object> requestContent = new Dictionary<object, object>()
                                {
                                    { "Email", Txtusername.Text ?? string.Empty },
                                    { "Password", txtpass.Text ?? string.Empty }
                                };
                // convert dictionary to string
                string httpBody = string.Join("&", requestContent.Select(nv => nv.Key + "=" + WebUtility.UrlEncode(nv.Value.ToString())));
                var content = new StringContent(httpBody, Encoding.UTF8, Helper.EncodeContentType);
                 HttpResponseMessage response = null;
                try
                {
                    response = await client.PostAsync(new Uri(Helper.WS_login), content);
                    // Only the encoded email goes to the log, so the password does not appear in
                    // the logged string.
                    Helper.PrintLog("Email=" + WebUtility.UrlEncode(Txtusername.Text), Helper.WS_login, Helper.EncodeContentType);
                    if (response.IsSuccessStatusCode)
                    {
                        var serverresponse = await response.Content.ReadAsStringAsync();
                        Helper.PrintLog(serverresponse, Helper.WS_login, "Response");
                        var jsonResponse = JToken.Parse(serverresponse);
                        Model_Default Default_Res = new Model_Default();
                        Default_Res.Status = (bool)jsonResponse.SelectToken("Status");
                        Default_Res.StatusCode = (int)jsonResponse.SelectToken("StatusCode");
                        Default_Res.Message = (string)jsonResponse.SelectToken("Message");
                        // A 2xx reply whose Status is not the success value falls to the alert
                        // below and stays on this page.
                        if (Default_Res.Status == Helper.SuccesStatus)
                        {
                             var UserResult = JsonConvert.DeserializeObject<ModelUserLogin>(jsonResponse.SelectToken("Result").ToString());
                            // GetValues throws if the response has no Token header. The inner
                            // catch then shows that, and nothing is saved.
                            UserResult.Token=response.Headers.GetValues("Token").FirstOrDefault();

                            // The re-serialized object is saved, so the file holds
                            // ModelUserLogin's own JSON shape with Token included, not the raw
                            // Result text.
                            await Helper.CreateFileAsync(Helper.userinfo, JsonConvert.SerializeObject(UserResult));
                            // The panel is closed before navigating, although OnAppearing also
                            // closes it when the user comes back.
                            GdEmailLog.IsVisible = false;
                            // Confirmed decides the next page: Admin when true, otherwise the
                            // confirmation page.
                            if(UserResult.Confirmed)
                            {
                                await this.Navigation.PushModalAsync(new Admin(), false);
                            }
                            else
                            {
                                await this.Navigation.PushModalAsync(new Conformation(), false);

                            }
                          
                          
                        }
                        else
                        {
                            await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);

                        }
                    }
                    else
                    {
                        var serverresponse = await response.Content.ReadAsStringAsync();
                        // Error replies must deserialize to Model_Default. Otherwise the inner
                        // catch shows the parsing exception instead of a server message.
                        Model_Default Default_Res = JsonConvert.DeserializeObject<Model_Default>(serverresponse);
                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                    }
                }
                catch (Exception exR)
                {
                    await DisplayAlert(Helper.AppTitle, exR.Message, Helper.Ok);
                    return;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }

        void PopClose_Click(object sender, EventArgs e)
        {
            GdEmailLog.IsVisible = false;
        }

        void GdFacebook_Click(object sender, EventArgs e)
        {
            // PushModalAsync is not awaited, so this handler returns at once and any error from
            // the navigation is not seen here.
            this.Navigation.PushModalAsync(new SocialLogin(Helper.SocialMedia.Facebook), false);
        }

        void GdGoogle_Click(object sender, EventArgs e)
        {
            this.Navigation.PushModalAsync(new SocialLogin(Helper.SocialMedia.Google), false);
        }

        void ForgotPass_Click(object sender, EventArgs e)
        {
            // The panel is closed first so it is already hidden when the user returns from
            // ChangePassword.
            GdEmailLog.IsVisible = false;
            this.Navigation.PushModalAsync(new ChangePassword(), false);
        }

    }
}
