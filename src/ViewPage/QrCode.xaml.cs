/*
 * Shows the QR code text for the signed-in user's join-business record. The constructor starts a
 * load that reads the stored user and then GETs the join-business endpoint, sending the user's
 * token in an extra header. The returned QRCode string goes into LblQrCode, and failure messages
 * and exceptions are shown as alerts. Tapping back closes the page when it was opened modally.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using static Dalvanex.HelperModel.Helper;


namespace Dalvanex.ViewPage
{
    public partial class QrCode : ContentPage
    {               
        HttpClient client;
        /// <summary>
        /// Filled in by getuserdetail before GetJoinBusiness runs, which reads its Token.
        /// </summary>
        ModelUserLogin Loguser;
        public QrCode()
        {
            InitializeComponent();
            // Not awaited, so the page shows first and the label fills in when the response
            // arrives.
            getuserdetail();           
        }


        /// <summary>
        /// The two steps run in this order because the request needs Loguser.Token.
        /// </summary>
        async void getuserdetail()
        {           
            Loguser = await Helper.getuserdetail();
            await GetJoinBusiness();
        }

        async System.Threading.Tasks.Task GetJoinBusiness()
        {
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            // The user's token goes in its own header, named by Helper.Token, on top of the
            // app-wide headers.
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);

            client.MaxResponseContentBufferSize = 50000000;

            try
            {
                string url = Helper.WS_Employee_joinbusiness;

                var response = await client.GetAsync(new Uri(url));
                Helper.PrintLog(url, Helper.EncodeContentType);
                if (response.IsSuccessStatusCode)
                {
                    var Result = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(Result, Helper.WS_ByuserIdandbusinessId_employee, "Response");
                    JToken jToken = JToken.Parse(Result);

                    Model_Default Default_Res = new Model_Default();
                    Default_Res.Status = (bool)jToken.SelectToken("Status");
                    Default_Res.StatusCode = (int)jToken.SelectToken("StatusCode");
                    Default_Res.Message = (string)jToken.SelectToken("Message");

                    if (Default_Res.Status == Helper.SuccesStatus)
                    {
                        Model_JoinBusiness model_JoinBusiness = JsonConvert.DeserializeObject<Model_JoinBusiness>(jToken.SelectToken("Result").ToString());
                        // Only the QRCode field of the result is shown; the rest of the record is
                        // dropped.
                        LblQrCode.Text = model_JoinBusiness.QRCode;
                    }
                    else
                    {
                        await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);

                    }
                }
                else
                {
                    var Result = await response.Content.ReadAsStringAsync();
                    // A non-success body must still be JSON with a Message field; anything else
                    // throws and ends in the catch.
                    var _Model_Default = JsonConvert.DeserializeObject<Model_Default>(Result);
                    await this.DisplayAlert(Helper.AppTitle, _Model_Default.Message, Helper.Ok, Helper.Cancel);
                }

            }
            catch (Exception ex)
            {
                await this.DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }

        void GdBackTap_Tapped(object sender, EventArgs e)
        {
            // Pops only when a modal page is on the stack; the pop runs without animation and is
            // not awaited.
            if (Navigation.ModalStack.Count() > 0)
                Navigation.PopModalAsync(false);
        }
    }
}
