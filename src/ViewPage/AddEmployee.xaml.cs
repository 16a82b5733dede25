/*
 * Lets a user type or scan an employee QR code and verify it with a web service before adding the
 * employee. The Go button checks that a code is present, and VerifyQrCode then sends it with the
 * logged-in user's token. A successful reply opens AddEmployee2 as a modal page, carrying the
 * returned employee id with Action set to Add, while every failure is shown in an alert. Loguser
 * is shared between the constructor's background load and the verify step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvanex.ViewPage
{
    using Dalvanex.HelperModel;
    using Dalvanex.Model;
    using Dalvanex.Service;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;

    public partial class AddEmployee : ContentPage
    {
        HttpClient client;
        ModelUserLogin Loguser;
        public AddEmployee()
        {
            InitializeComponent();
            // Runs without being awaited, so Loguser stays null until the call finishes; a verify
            // started before then loads it itself.
            getuserdetail();
        }
        private async void getuserdetail()
        {
            Loguser = await Helper.getuserdetail();
        }
        void GdBackTap_Tapped(System.Object sender, System.EventArgs e)
        {
            // Pops only when a modal page is open, and the pop is neither animated nor awaited.
            if (Navigation.ModalStack.Count() > 0)
            {
                Navigation.PopModalAsync(false);
            }
        }
        async void GdQrScan_Tapped(System.Object sender, System.EventArgs e)
        {
            // The scanned text replaces whatever was typed, so the next Go tap verifies the
            // scanned code.
            TxtQRCode.Text = await DependencyService.Get<IQrCodeScanningService>().ScanAsync();
            TxtQRCode.TextColor = Color.Black;
        }
        async Task VerifyQrCode()
        {
            if (Loguser == null) Loguser = await Helper.getuserdetail();
            // A fresh client carrying the auth, security key, version and user token headers is
            // built on every verify.
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);
            // Caps buffered responses at 50,000,000 bytes, and a larger body makes the request
            // fail and end in the catch alert.
            client.MaxResponseContentBufferSize = 50000000;
            try
            {
                // The code is appended as the last path segment: code ABC12 gives the verify
                // address followed by /ABC12.
                var url = Helper.WS_verify_qrcode + "/" + TxtQRCode.Text;
                System.Net.Http.HttpResponseMessage response = await client.GetAsync(new System.Uri(url));
                Helper.PrintLog(url, Helper.EncodeContentType);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();                    
                    Helper.PrintLog(result, url, "Response");
                    JToken results = JToken.Parse(result);
                    Model_Default resultdata = new Model_Default();
                    resultdata.Status = (bool)results.SelectToken("Status");
                    resultdata.StatusCode = (int)results.SelectToken("StatusCode");
                    resultdata.Message = (string)results.SelectToken("Message");
                    // A success status can still reject the code, and Status false shows the
                    // service's Message instead of navigating.
                    if(resultdata.Status)
                    {
                        // Code holds the employee id from the response's Result object, handed on to AddEmployee2.
                        string Code= (string)results.SelectToken("Result").SelectToken("EmployeeConsumerId");
                        var dicsendEmployee = new System.Collections.Generic.Dictionary<string, string> { { "EmployeeConsumerId", Code }, { "Action", "Add" } };
                        await this.Navigation.PushModalAsync(new AddEmployee2(JsonConvert.SerializeObject(dicsendEmployee)), false);
                    }
                    else
                    {
                        await this.DisplayAlert(Helper.AppTitle, resultdata.Message, Helper.Ok, Helper.Cancel);
                    }
                }
                else
                {
                    // Error replies are read with the same Status, StatusCode and Message shape,
                    // and only Message is shown.
                    var data = await response.Content.ReadAsStringAsync();
                    Model_Default dataResponse = JsonConvert.DeserializeObject<Model_Default>(data);
                    await this.DisplayAlert(Helper.AppTitle, dataResponse.Message, Helper.Ok);
                }
            }
            catch (Exception ex)
            {
                // Network failures, unparsable JSON and replies missing the expected fields all
                // end here, showing the exception's message.
                await this.DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }


        async void BtnGo_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(TxtQRCode.Text))
            {
                await VerifyQrCode();
            }
            else
            {
                await this.DisplayAlert(Helper.AppTitle, "Please Enter Code", Helper.Ok);
            }
        }

    }

}
