/*
 * Backs the page for a signed-in account that is not yet confirmed. It has two buttons, and each
 * one builds a fresh HttpClient with the same Helper headers and posts a form-encoded body. Resend
 * posts the stored email to the reset endpoint and only shows the server's Message. Refresh posts
 * the email with an empty password to the login endpoint. On success it writes the returned Result
 * to the user info file, then opens Admin when Confirmed is true or stacks a new copy of this page
 * otherwise. Both handlers read the shared Loguser, which the constructor starts loading without
 * waiting.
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
    public partial class Conformation : ContentPage
    {
        /// <summary>
        /// Each button tap replaces this with a new client. No request reuses an earlier instance
        /// or its headers.
        /// </summary>
        HttpClient client;
        /// <summary>
        /// Only Email is read on this page. It is filled by getuserdetail or, when still null, by
        /// whichever handler runs first.
        /// </summary>
        ModelUserLogin Loguser;
        public Conformation()
        {
            InitializeComponent();
            getuserdetail();

        }

        /// <summary>
        /// Runs unawaited from the constructor, so Loguser stays null until the stored details
        /// finish loading. Both button handlers read Loguser.Email and load it themselves when
        /// tapped before then.
        /// </summary>
        async void getuserdetail()
        {
            Loguser = await Helper.getuserdetail();
        }
        async void BtnResend_Click(object sender, EventArgs e)
        {
            // This load, the header setup and the read of Loguser.Email come before the try, so
            // the catch below does not cover them. BtnRefresh_Click instead wraps its whole body.
            if (Loguser == null) Loguser = await Helper.getuserdetail();
            client = new HttpClient();
            // The scheme comes from Helper.AuthorizationHeader and the parameter from
            // Helper.Authorization. The two custom headers added next complete the set that every
            // request in this document sends.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            // The limit is 50,000,000 bytes, about 47.7 MiB. A larger response body throws, and
            // the catch below shows it.
            client.MaxResponseContentBufferSize = 50000000;
            Dictionary<object, object> requestContent = new Dictionary<object, object>()
                                {
                                    { "Email", Loguser.Email },

                                };
            // convert dictionary to string
            string httpBody = string.Join("&", requestContent.Select(nv => nv.Key + "=" + WebUtility.UrlEncode(nv.Value.ToString())));
            var content = new StringContent(httpBody, Encoding.UTF8, Helper.EncodeContentType);
            try
            {
                // The request body is logged only after PostAsync returns, so a request that
                // throws here is never logged.
                HttpResponseMessage response = await client.PostAsync(new Uri(Helper.WS_reset_Password), content);
                Helper.PrintLog(httpBody, Helper.WS_reset_Password, Helper.EncodeContentType);
                // IsSuccessStatusCode is true only for 2xx codes. Any other code goes to the else
                // branch, which still expects a JSON body.
                if (response.IsSuccessStatusCode)
                {
                    var serverresponse = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(serverresponse, Helper.WS_reset_Password, "Response");
                    var jsonResponse = JToken.Parse(serverresponse);
                    Model_Default Default_Res = new Model_Default();
                    // The explicit casts throw if Status or StatusCode is missing from the
                    // response. That exception ends in the catch, which shows it.
                    Default_Res.Status = (bool)jsonResponse.SelectToken("Status");
                    Default_Res.StatusCode = (int)jsonResponse.SelectToken("StatusCode");
                    Default_Res.Message = (string)jsonResponse.SelectToken("Message");
                    // Both outcomes show the server's Message in the same alert, and the page
                    // stays where it is either way.
                    if (Default_Res.Status == Helper.SuccesStatus)
                    {
                        // The alert has accept and cancel buttons, but which one the user taps is
                        // ignored.
                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                    }
                    else
                    {

                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                    }
                }
                else
                {
                    var serverresponse = await response.Content.ReadAsStringAsync();
                    // A non-success body must still be JSON shaped like Model_Default. Anything
                    // else throws into the catch, which shows it.
                    Model_Default Default_Res1 = JsonConvert.DeserializeObject<Model_Default>(serverresponse);
                    await DisplayAlert(Helper.AppTitle, Default_Res1.Message, Helper.Ok, Helper.Cancel);
                }
            }
            catch (Exception ex)
            {
                // Failures show the exception text with a single OK button.
                await DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }

        /// <summary>
        /// Logs in again with the stored email to check whether the account has been confirmed in
        /// the meantime. It navigates away only when the server reports success.
        /// </summary>
        async void BtnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                // This is inside the outer try, so a failure while loading the details is shown by
                // the outer catch.
                if (Loguser == null) Loguser = await Helper.getuserdetail();
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
                client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
                client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
                client.MaxResponseContentBufferSize = 50000000;
                Dictionary<object, object> requestContent = new Dictionary<object, object>()
                                {
                                    { "Email", Loguser.Email },
                                    { "Password", "" }
                                };
                // convert dictionary to string
                string httpBody = string.Join("&", requestContent.Select(nv => nv.Key + "=" + WebUtility.UrlEncode(nv.Value.ToString())));
                var content = new StringContent(httpBody, Encoding.UTF8, Helper.EncodeContentType);
                HttpResponseMessage response = null;
                try
                {
                    response = await client.PostAsync(new Uri(Helper.WS_login), content);
                    Helper.PrintLog(httpBody, Helper.WS_login, Helper.EncodeContentType);
                    if (response.IsSuccessStatusCode)
                    {
                        var serverresponse = await response.Content.ReadAsStringAsync();
                        Helper.PrintLog(serverresponse, Helper.WS_login, "Response");
                        var jsonResponse = JToken.Parse(serverresponse);
                        Model_Default Default_Res = new Model_Default();
                        Default_Res.Status = (bool)jsonResponse.SelectToken("Status");
                        Default_Res.StatusCode = (int)jsonResponse.SelectToken("StatusCode");
                        Default_Res.Message = (string)jsonResponse.SelectToken("Message");
                        if (Default_Res.Status == Helper.SuccesStatus)
                        {

                            // Result is parsed into ModelUserLogin only to read Confirmed. No
                            // Token is added here, unlike in HomePage.
                            var UserResult = JsonConvert.DeserializeObject<ModelUserLogin>(jsonResponse.SelectToken("Result").ToString());
                            // The raw Result text is written as received. The file is saved before
                            // navigating, so a failed save lands in the inner catch and no page is
                            // opened.
                            await Helper.CreateFileAsync(Helper.userinfo, jsonResponse.SelectToken("Result").ToString());
                            if (UserResult.Confirmed)
                            {
                                // The page is pushed modally without animation, and this page
                                // stays beneath it on the modal stack.
                                await this.Navigation.PushModalAsync(new Admin(), false);
                            }
                            else
                            {
                                // When the account is still unconfirmed, another Conformation is
                                // pushed on top. Its constructor loads the user details again from
                                // storage.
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
                        Model_Default Default_Res = JsonConvert.DeserializeObject<Model_Default>(serverresponse);
                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                    }
                }
                catch (Exception exR)
                {

                    // Request or parsing failures end here, and the user sees their message.
                    await DisplayAlert(Helper.AppTitle, exR.Message, Helper.Ok);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Reached by failures outside the inner try, such as a null Loguser when Email is
                // read.
                await DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }
    }
}
