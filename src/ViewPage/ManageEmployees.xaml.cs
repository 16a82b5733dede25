/*
 * Loads the signed-in user's businesses from the mybusiness endpoint into a list view and opens
 * ManageEmployee2 for the one tapped. The constructor starts getuserdetail, which sets Loguser
 * before GetBusinessList runs, because the request carries Loguser.Token. A successful answer
 * replaces the collection as a whole. A refusal, a failing status or an exception shows an alert
 * and leaves the list as it was.
 */
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Dalvanex.ViewPage
{
    /// <summary>
    /// Lists the businesses the signed-in user is admin or manager of; a tapped one opens its
    /// employees in ManageEmployee2.
    /// </summary>
    public partial class ManageEmployees : ContentPage
    {
        HttpClient client;
        ModelUserLogin Loguser;
        ObservableCollection<Model_Business> BusinessCollection = new ObservableCollection<Model_Business>();

        public ManageEmployees()
        {
            InitializeComponent();
            // Not awaited, so the page shows at once with an empty list that fills when the answer
            // arrives.
            getuserdetail();
        }

        private async void getuserdetail()
        {
            Loguser = await Helper.getuserdetail();
            await GetBusinessList();
        }

        private async Task GetBusinessList()
        {
            // Each call builds a fresh client with the Helper authorization, security-key and
            // version headers and the user's token.
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);
            client.MaxResponseContentBufferSize = 50000000;
            try
            {
                HttpResponseMessage response = await client.GetAsync(new Uri(Helper.WS_mybusiness));
                Helper.PrintLog(Helper.WS_mybusiness, Helper.EncodeContentType);
                if (response.IsSuccessStatusCode)
                {
                    string responsestring = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(responsestring, Helper.WS_mybusiness, "Response");
                    JToken jresult = JToken.Parse(responsestring);
                    Model_Default Default_Res = new Model_Default();
                    Default_Res.Status = (bool)jresult.SelectToken("Status");
                    Default_Res.StatusCode = (int)jresult.SelectToken("StatusCode");
                    Default_Res.Message = (string)jresult.SelectToken("Message");
                    if (Default_Res.Status == Helper.SuccesStatus)
                    {
                        // Result here is a plain array of businesses, unlike the answer
                        // MyBussiness reads, which nests them under Items.
                        BusinessCollection = JsonConvert.DeserializeObject<ObservableCollection<Model_Business>>(jresult.SelectToken("Result").ToString());
                        // ItemsSource is set again because the field now holds a new collection
                        // rather than the one first bound.
                        LstBusiness.ItemsSource = BusinessCollection;
                    }
                    else
                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                }
                else
                {
                    string responsestring = await response.Content.ReadAsStringAsync();
                    Model_Default responseresult = JsonConvert.DeserializeObject<Model_Default>(responsestring);
                    await DisplayAlert(Helper.AppTitle, responseresult.Message, Helper.Ok, Helper.Cancel);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }

        private async void LstBusiness_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is the Model_Business bound to that row; only its Id goes to
            // ManageEmployee2.
            Model_Business SelBusiness = (Model_Business)e.Item;
            await this.Navigation.PushModalAsync(new ManageEmployee2(SelBusiness.Id), false);
        }

        private void GdBackTap_Tapped(object sender, EventArgs e)
        {
            // Pops only when a modal page is on the stack, and the pop is not awaited.
            if (Navigation.ModalStack.Count() > 0)
                Navigation.PopModalAsync(false);
        }
    }
}
