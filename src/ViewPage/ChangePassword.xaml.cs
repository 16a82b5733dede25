/*
 * Sends a password-reset request for the email typed on the page and reports the server's reply.
 * Clicking the button builds a key=value body joined with "&", posts it to the reset service with
 * the same auth, security-key and version headers as the other pages but no user token, then reads
 * the Status/StatusCode/Message envelope. On success it shows the message and closes this modal
 * page; otherwise it shows the message and stays open.
 */
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Dalvanex.Renderer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvanex.ViewPage
{
    public partial class ChangePassword : ContentPage
    {
        private HttpClient client;
        public ChangePassword()
        {
            InitializeComponent();
        }
        async void BtnResetPass_Click(object sender, EventArgs e)
        {
            // A new client is created on each click, so repeated clicks never add the same headers
            // to one client twice.
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.MaxResponseContentBufferSize = 50000000;
            var postData = new Dictionary<object, object>();
            // A null Text becomes an empty string, so the body then contains "Email=" instead of
            // failing on ToString.
            postData.Add("Email", TxtEmail.Text ?? string.Empty);
            postData.Add("ResetEmailSent", true);
            string httpBody = String.Join("&", postData.Select(nv => nv.Key + "=" + WebUtility.UrlEncode(nv.Value.ToString())));
            var stringContent = new StringContent(httpBody, Encoding.UTF8, Helper.EncodeContentType);
            try
            {
                HttpResponseMessage response = await client.PostAsync(new Uri(Helper.WS_reset_Password), stringContent);
                Helper.PrintLog(httpBody, Helper.WS_reset_Password, Helper.EncodeContentType);
                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(result, Helper.WS_reset_Password, "Response");
                    var ResultToken = JToken.Parse(result);
                    var Default_Res = new Model_Default();
                    Default_Res.Status = (bool)ResultToken.SelectToken("Status");
                    Default_Res.StatusCode = (int)ResultToken.SelectToken("StatusCode");
                    Default_Res.Message = (string)ResultToken.SelectToken("Message");

                    // Only a Status equal to SuccesStatus closes the page; any other value keeps
                    // it open so the email can be corrected.
                    if (Default_Res.Status == Helper.SuccesStatus)
                    {
                        await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok);
                        // Closes this page without animation, and only after the user dismisses
                        // the success alert.
                        await Navigation.PopModalAsync(false);
                    }
                    else
                    {
                        await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                        return;
                    }
                }
                else
                {
                    // A non-2xx body is read as the same envelope, and its Message is shown.
                    string result = await response.Content.ReadAsStringAsync();
                    var Default_Res = JsonConvert.DeserializeObject<Model_Default>(result);
                    await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Network failures, JSON parse errors and failed casts of the envelope fields all
                // end here with an OK-only alert.
                await this.DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }
    }
}
