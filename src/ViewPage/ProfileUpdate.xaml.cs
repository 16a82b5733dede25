/*
 * Lets a signed-in user pick a state, enter a city and send both, with their stored name and
 * email, to a profile-update web service. The constructor hooks up the state picker and starts a
 * load that reads the stored user and fetches the state list. Picking a state writes its name onto
 * that user, and the button handler looks the name up in the fetched list again to get the state
 * id. If the server accepts the update, the returned user is saved, and a confirmed user goes on
 * to the Admin page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Dalvanex.Model;

using Xamarin.Forms;
using Dalvanex.HelperModel;
using Newtonsoft.Json;
using static Dalvanex.HelperModel.Helper;
using Newtonsoft.Json.Linq;


namespace Dalvanex.ViewPage
{
    public partial class ProfileUpdate : ContentPage
    {
        /// <summary>
        /// Replaced by a new client before each request, so the headers added there always start
        /// from an empty set.
        /// </summary>
        HttpClient client;
        /// <summary>
        /// Set by getListState and stays null until that load finishes; both the picker handler and
        /// the submit handler read it.
        /// </summary>
        ModelUserLogin Loguser = null;

        ObservableCollection<string> CityList = new ObservableCollection<string>();
        /// <summary>
        /// Replaced as a whole on a successful load; its Name values are the picker's items, in the
        /// same order.
        /// </summary>
        ObservableCollection<Model_StateList> StateResult = new ObservableCollection<Model_StateList>();

        /// <summary>
        /// Passed in by the caller and sent unchanged as SignUpType when the profile is submitted.
        /// </summary>
        Helper.SignUpTypeEnum UserType;
        public ProfileUpdate(Helper.SignUpTypeEnum SignType)
        {
            InitializeComponent();
            UserType = SignType;
            // Attached before the load starts, so any selection the user makes afterwards is
            // copied onto Loguser.
            StatePicker.SelectedIndexChanged += StatePicker_SelectedIndexChanged;
            // Not awaited: the constructor returns at the first await and the page shows while the
            // load runs; its errors are handled inside getListState.
            getListState();
        }

        /// <summary>
        /// Loads the signed-in user, then fills StatePicker with state names in server order. A
        /// failure is shown, leaving the picker empty and Loguser possibly null.
        /// </summary>
        async void getListState()
        {
            try
            {
                Loguser = await Helper.getuserdetail();

                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
                client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
                client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
                // The buffering limit is in bytes; a response larger than 50,000,000 bytes makes
                // the read fail and ends in a catch.
                client.MaxResponseContentBufferSize = 50000000;

                HttpResponseMessage response = null;
                try
                {
                    response = await client.GetAsync(new Uri(Helper.WSState_all));
                    Helper.PrintLog(Helper.WS_login, Helper.EncodeContentType);

                    if (response.IsSuccessStatusCode)
                    {
                        var Result = await response.Content.ReadAsStringAsync();
                        Helper.PrintLog(Result, Helper.WS_login, "Response");
                        // Status, StatusCode and Message are read from the response wrapper one by
                        // one; a missing Status or StatusCode makes its cast throw, and the inner
                        // catch shows the error.
                        JToken jToken = JToken.Parse(Result);

                        Model_Default Default_Res = new Model_Default();
                        Default_Res.Status = (Boolean)jToken.SelectToken("Status");
                        Default_Res.StatusCode = (int)jToken.SelectToken("StatusCode");
                        Default_Res.Message = (string)jToken.SelectToken("Message");

                        if (Default_Res.Status == Helper.SuccesStatus)
                        {
                            // Result must be an array of states; its order becomes the picker's
                            // order.
                            StateResult = JsonConvert.DeserializeObject<ObservableCollection<Model_StateList>>(jToken.SelectToken("Result").ToString());
                            foreach (Model_StateList state in StateResult)
                            {
                                // Only names go into the picker, so the submit handler has to find
                                // the chosen state again by name.
                                StatePicker.Items.Add(state.Name);
                            }
                        }
                        else
                        {
                            await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                        }
                    }
                    else
                    {
                        // A non-success body must still be JSON with a Message field; anything
                        // else throws and is shown by the catch below.
                        var Result = await response.Content.ReadAsStringAsync();
                        var _Model_Default = JsonConvert.DeserializeObject<Model_Default>(Result);
                        await this.DisplayAlert(Helper.AppTitle, _Model_Default.Message, Helper.Ok, Helper.Cancel);
                    }
                }
                catch (Exception exp)
                {
                    // Catches request and parsing errors; the outer catch also covers
                    // getuserdetail and the client setup.
                    await this.DisplayAlert(Helper.AppTitle, exp.Message, Helper.Ok);
                }
            }
            catch (Exception e)
            {
                await this.DisplayAlert(Helper.AppTitle, e.Message, Helper.Ok);
            }
        }

        void StatePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and that case is ignored.
            if (StatePicker.SelectedIndex >= 0)
            {
                // Loguser must already be loaded here; the submit handler reads this name to find
                // the StateId.
                Loguser.StateName = StatePicker.Items[StatePicker.SelectedIndex];
            }
        }

        async void btnDalvanex_Click(object sender, EventArgs e)
        {
            try
            {
                // A new client, with the same headers as the state-list request.
                client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
                client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
                client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
                client.MaxResponseContentBufferSize = 50000000;

                // FullName joins first and last name with a space, e.g. "Ann" and "Lee" give
                // "Ann Lee". First() throws if no state matches Loguser.StateName, so nothing is
                // sent until a state is picked, and the catch shows why. An empty city field is
                // sent as an empty string.
                var formvalue = new Dictionary<object, object> {
                    {"FullName", Loguser.FirstName+" "+Loguser.LastName},
                    {"Email", Loguser.Email},
                    { "City",TxtCity.Text ?? string.Empty },
                    { "StateId", StateResult.Where(s => s.Name.Equals(Loguser.StateName)).First().Id },
                    {"SignUpType", UserType},
                };

                // Keys are used as written and each value is URL-encoded, e.g. "Ann Lee" becomes
                // FullName=Ann+Lee; UserType goes through ToString, so the enum member's name is
                // sent.
                var httpBody = string.Join("&", formvalue.Select(nv => nv.Key + "=" + WebUtility.UrlEncode(nv.Value.ToString())));
                var body = new StringContent(httpBody, Encoding.UTF8, Helper.EncodeContentType);

                HttpResponseMessage response = null;
                try
                {
                    response = await client.PostAsync(new Uri(Helper.WS_profile_update), body);
                    Helper.PrintLog(httpBody, Helper.WS_profile_update, Helper.EncodeContentType);

                    // The body is read before the status check so both branches can use it.
                    var Result = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        Helper.PrintLog(Result, Helper.WS_profile_update, "Response");
                        JToken jToken = JToken.Parse(Result);

                        Model_Default Default_Res = new Model_Default();
                        Default_Res.Status = (Boolean)jToken.SelectToken("Status");
                        Default_Res.StatusCode = (int)jToken.SelectToken("StatusCode");
                        Default_Res.Message = (string)jToken.SelectToken("Message");

                        if (Default_Res.Status == Helper.SuccesStatus)
                        {
                            // The Result field holds the updated user record.
                            ModelUserLogin UserResult = JsonConvert.DeserializeObject<ModelUserLogin>(jToken.SelectToken("Result").ToString());

                            // The user is saved before Confirmed is checked, so an unconfirmed
                            // user is stored as well.
                            await Helper.CreateFileAsync(Helper.userinfo, JsonConvert.SerializeObject(UserResult));
                            // Only a confirmed user moves on; otherwise the page stays open and no
                            // message is shown.
                            if (UserResult.Confirmed)
                            {
                                await this.Navigation.PushModalAsync(new Admin(), false);

                            }
                        }
                        else
                        {
                            await this.DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                        }
                    }
                    else
                    {

                        var _Model_Default = JsonConvert.DeserializeObject<Model_Default>(Result);
                        await this.DisplayAlert(Helper.AppTitle, _Model_Default.Message, Helper.Ok, Helper.Cancel);
                    }
                }
                catch (Exception exp)
                {
                    await this.DisplayAlert(Helper.AppTitle, exp.Message, Helper.Ok);
                }
            }
            catch (Exception ex)
            {
                // Also catches errors raised while building the form, including First() finding no
                // matching state.
                await this.DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }
    }
}
