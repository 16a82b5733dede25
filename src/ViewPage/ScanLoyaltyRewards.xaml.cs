/*
 * Lets the signed-in user claim loyalty credits for a QR code. A code comes either from the
 * scanner or from the entry when it loses focus. LoyaltyScan posts it to the scan service and, on
 * success, sets QrVerify and unlocks or locks the credit counter according to the reply. Plus and
 * minus change the count only after a verified code. Submit posts the entry's code with
 * NoOfCredit, then closes the modal page. Both requests carry headers from Helper plus the token
 * of the user held in Loguser, and server messages and errors appear as alerts.
 */
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Dalvanex.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvanex.ViewPage
{
    public partial class ScanLoyaltyRewards : ContentPage
    {
        /// <summary>
        /// Replaced by a new instance on every scan and submit, so each request gets its own
        /// headers.
        /// </summary>
        HttpClient client;
        /// <summary>
        /// Source of the Token header. It is filled by the constructor's load, or lazily by
        /// LoyaltyScan if a scan comes first.
        /// </summary>
        ModelUserLogin Loguser;
        /// <summary>
        /// Overwritten from TxtCredit when the page loads, and then by every change of the count.
        /// LoyaltySubmit sends this value, not CreditCurrentVal.
        /// </summary>
        int NoOfCredit = 10;
        /// <summary>
        /// The counter starts at 1 and goes back to 1 when a code that allows one credit is verified.
        /// </summary>
        int CreditCurrentVal = 1;
        /// <summary>
        /// Gates plus, minus and submit. Only a successful scan response sets it true; a rejected,
        /// failed or cancelled check sets it false.
        /// </summary>
        bool QrVerify;
        public ScanLoyaltyRewards()
        {
            InitializeComponent();
            // Hooking Unfocused means that typing a code and leaving the entry verifies it without
            // a separate button.
            TxtQRCode.Unfocused +=TxtQRCode_Unfocused;
            // Fire-and-forget: the constructor returns before Loguser is loaded. A scan before
            // then loads it itself in LoyaltyScan.
            getuserdetail();
        }
        /// <summary>
        /// Besides loading the user, this copies the number shown in TxtCredit into NoOfCredit.
        /// That way submit sends what the page shows even if plus and minus are never tapped.
        /// </summary>
        async void getuserdetail()
        {
            Loguser = await Helper.getuserdetail();
            NoOfCredit = Convert.ToInt32(TxtCredit.Text);
        }
        /// <summary>
        /// Verifies the scanned text before showing it. A rejected code leaves the entry's earlier
        /// text in place. A null result makes the body building in LoyaltyScan throw, which only
        /// clears QrVerify.
        /// </summary>
        async void GdQrScan_Tapped(object sender, EventArgs e)
        {
            string ScanText = await DependencyService.Get<IQrCodeScanningService> ().ScanAsync();
            await LoyaltyScan(ScanText);
            if (QrVerify)
            {
                TxtQRCode.Text = ScanText;
                TxtQRCode.TextColor = Color.Black;
            }
        }
        /// <summary>
        /// Verifies whatever the entry holds each time it loses focus, even if unchanged. An empty
        /// entry is posted as "qrCode=".
        /// </summary>
        async void TxtQRCode_Unfocused(object sender, FocusEventArgs e)
        {
            await LoyaltyScan(TxtQRCode.Text);
        }
        /// <summary>
        /// No upper limit is enforced here. For example, a count of 3 becomes 4, and TxtCredit and
        /// NoOfCredit both show 4.
        /// </summary>
        async void GdPlush_Tapped(object sender, EventArgs e)
        {
            if (QrVerify == true)
            {
                CreditCurrentVal = CreditCurrentVal + 1;
                TxtCredit.Text = Convert.ToString(CreditCurrentVal);
                NoOfCredit = CreditCurrentVal;
            }
            else
            {
                await DisplayAlert(Helper.AppTitle, "Please scan QR code or enter code manually first.", Helper.Ok);
            }
        }

        /// <summary>
        /// Keeps the count at one or more. For example, 4 becomes 3, while at 1 a tap changes
        /// nothing and shows no alert.
        /// </summary>
        async void GdMinus_Tapped(object sender, EventArgs e)
        {
            if (QrVerify == true)
            {
                if (CreditCurrentVal > 1)
                {
                    CreditCurrentVal = CreditCurrentVal - 1;
                    TxtCredit.Text = Convert.ToString(CreditCurrentVal);
                    NoOfCredit = CreditCurrentVal;
                }

            }
            else
            {
                await DisplayAlert(Helper.AppTitle, "Please scan QR code or enter code manually first.", Helper.Ok);
            }
        }
        async void BtnSubmit_Tapped(object sender, EventArgs e)
        {
            if (QrVerify==true)
            {
                await LoyaltySubmit();
                // The page closes even when the claim fails, because LoyaltySubmit shows its own
                // errors and never throws.
                await Navigation.PopModalAsync(false);
            }
            else
            {
                await DisplayAlert(Helper.AppTitle, "Please scan QR code or enter code manually first.", Helper.Ok);
            }
        }
        /// <summary>
        /// Verifies a code with the scan service and sets QrVerify from the outcome. Every failure
        /// path ends with QrVerify false, so a code verified earlier stops counting once a new
        /// check fails.
        /// </summary>
        private async Task LoyaltyScan(string Qrcode)
        {
            try
            {
                // Covers a scan made before the constructor's load finished. If the load yields
                // null, reading Token below throws, and the outer catch clears QrVerify.
                if (Loguser == null) Loguser = await Helper.getuserdetail();
                client = new HttpClient();
                // Sends the Authorization scheme and value, a security key and a version, all from
                // Helper, plus the user token under the header name Helper.Token.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
                client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
                client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
                client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);
                // Caps the buffered response at 50,000,000 bytes. A larger reply makes the request
                // fail, and the inner catch handles it.
                client.MaxResponseContentBufferSize = 50000000;
                var values = new Dictionary<object, object>
                    {
                        {"qrCode",Qrcode}
                     };
                // Builds the body by hand: values are URL-encoded, keys are not, and pairs are
                // joined with &. For example, the code "A B&1" gives qrCode=A+B%261.
                var httpBody = string.Join("&", values.Select(nv => nv.Key + "=" + System.Net.WebUtility.UrlEncode(nv.Value.ToString())));
                var content = new StringContent(httpBody, System.Text.Encoding.UTF8, Helper.EncodeContentType);
                HttpResponseMessage response = null;
                try
                {
                    response = await client.PostAsync(new Uri(Helper.WS_loyalty_scan), content);
                    // Logged only after the post returns, so a request that throws is never
                    // logged.
                    Helper.PrintLog(httpBody, Helper.WS_loyalty_scan, Helper.EncodeContentType);

                    if (response.IsSuccessStatusCode)
                    {
                        var resp = await response.Content.ReadAsStringAsync();

                        Helper.PrintLog(resp, Helper.WS_loyalty_scan, "Response");
                        var ResponseResult = JToken.Parse(resp);
                        Model_Default Default_Res = new Model_Default();
                        // These explicit casts throw if a field is missing or null. The inner
                        // catch then drops the response and clears QrVerify.
                        Default_Res.Status = (bool)ResponseResult.SelectToken("Status");
                        Default_Res.StatusCode = (int)ResponseResult.SelectToken("StatusCode");
                        Default_Res.Message = (string)ResponseResult.SelectToken("Message");

                        if (Default_Res.Status == true)
                        {
                            // If Result is missing, SelectToken returns null and ToString throws,
                            // so the inner catch clears QrVerify.
                            var ScanLayout = JsonConvert.DeserializeObject<Model_Scan_Layout>(ResponseResult.SelectToken("Result").ToString());
                            // When multiple credits are not allowed, plus and minus are disabled
                            // and dimmed, and the count goes back to one.
                            if(ScanLayout.AllowMultipleCredit == true)
                            {
                                // The current count is kept here rather than reset, so a second
                                // verified code continues from the earlier value.
                                GdPlush.IsEnabled = true;
                                GdMinus.IsEnabled = true;
                                GdMinus.Opacity = 1;
                                GdPlush.Opacity = 1;
                            }
                            else
                            {
                                GdPlush.IsEnabled = false;
                                GdMinus.IsEnabled = false;
                                GdMinus.Opacity = 0.5;
                                GdPlush.Opacity = 0.5;
                                CreditCurrentVal = 1;
                                TxtCredit.Text = Convert.ToString(CreditCurrentVal);
                                NoOfCredit = CreditCurrentVal;
                            }
                            BtnSubmit.BackgroundColor= Color.FromHex("#FF176A9A");
                            QrVerify = true;
                        }
                        else
                        {
                            
                            QrVerify = false;
                            // The alert offers OK and Cancel, but the choice is ignored. Either
                            // way the code stays unverified.
                            await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                        }
                    }
                    else
                    {
                        // Cleared before reading the error body, so a body that does not
                        // deserialize still leaves the code unverified once the inner catch takes
                        // the exception.
                        QrVerify = false;
                        var resp = await response.Content.ReadAsStringAsync();
                        var Result = JsonConvert.DeserializeObject<Model_Default>(resp);
                        await DisplayAlert(Helper.AppTitle, Result.Message, Helper.Ok, Helper.Cancel);
                    }
                }
                catch(Exception ex)
                {
                    // Network, size, parsing and cast failures end here silently, with no alert.
                    QrVerify = false;
                }
            }
            catch (Exception ex)
            {
                // Failures before the request, such as a null code or user, also end silently.
                QrVerify = false;
            }
        }
        /// <summary>
        /// Claims NoOfCredit credits for the code now in the entry. It never changes QrVerify and
        /// reports every outcome, exceptions included, as an alert.
        /// </summary>
        private async Task LoyaltySubmit()
        {
            try
            {
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
                client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
                client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
                // There is no lazy load here. Submit needs QrVerify, which only a scan that
                // already read this token can set.
                client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);
                client.MaxResponseContentBufferSize = 50000000;
                var values = new Dictionary<object, object>
                    {
                        {"QRCode",TxtQRCode.Text},
                        { "NumberOfCredit",NoOfCredit}
                     };
                // For example, code ABC with three credits gives QRCode=ABC&NumberOfCredit=3. The
                // int becomes text through ToString before encoding.
                var httpBody = string.Join("&", values.Select(nv => nv.Key + "=" + System.Net.WebUtility.UrlEncode(nv.Value.ToString())));
                var content = new StringContent(httpBody, System.Text.Encoding.UTF8, Helper.EncodeContentType);
                HttpResponseMessage response = null;
                try
                {
                    response = await client.PostAsync(new Uri(Helper.WS_loyalty_submit), content);
                    Helper.PrintLog(httpBody, Helper.WS_loyalty_submit, Helper.EncodeContentType);

                    if (response.IsSuccessStatusCode)
                    {
                        var resp = await response.Content.ReadAsStringAsync();

                        Helper.PrintLog(resp, Helper.WS_loyalty_submit, "Response");
                        var ResponseResult = JToken.Parse(resp);
                        Model_Default Default_Res = new Model_Default();
                        Default_Res.Status = (bool)ResponseResult.SelectToken("Status");
                        Default_Res.StatusCode = (int)ResponseResult.SelectToken("StatusCode");
                        Default_Res.Message = (string)ResponseResult.SelectToken("Message");
                        // Success shows the server message with OK only. Failure adds Cancel,
                        // whose choice is ignored.
                        if (Default_Res.Status == true)
                        {
                            await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok);
                        }
                        else
                        {
                            await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                        }
                    }
                    else
                    {
                        // An error body that does not deserialize makes this throw, and the inner
                        // catch shows the exception text instead.
                        var resp = await response.Content.ReadAsStringAsync();
                        var Result = JsonConvert.DeserializeObject<Model_Default>(resp);
                        await DisplayAlert(Helper.AppTitle, Result.Message, Helper.Ok, Helper.Cancel);
                    }
                }
                catch (Exception ex)
                {
                    // Shows the exception text, for example for a failed request, an oversized
                    // reply or a missing response field.
                    await DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
                }
            }
            catch (Exception ex)
            {
                // Reached by failures before the request, such as null entry text while the body
                // is built.
                await DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }
    }
}
