/*
 * Shows the first page of the user's businesses, ten to a page and ordered by name, and removes
 * one from the list once the service confirms it was deleted. The constructor starts getuserdetail
 * without waiting; it sets Loguser and then calls GetBusinessList, and both requests need
 * Loguser.Token. Delete_tap finds the tapped row's business by the grid's Tag and asks the user.
 * It removes the business only when DeleteBusiness returns true, and it removes it from the same
 * collection the list view is bound to, so the row goes away without a reload.
 */
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Dalvanex.Renderer;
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
    /// Lists the businesses the signed-in user has a role in, first page only, and deletes one
    /// after the user confirms.
    /// </summary>
    public partial class MyBussiness : ContentPage
    {
        /// <summary>
        /// A new HttpClient replaces this on every request, so the field holds only the last one.
        /// </summary>
        HttpClient client;
        ModelUserLogin Loguser;
        ObservableCollection<Model_Business> BusinessCollection = new ObservableCollection<Model_Business>();
        /// <summary>
        /// These three become the last path segments of the list URL and nothing here changes them,
        /// so only page 1 is ever fetched.
        /// </summary>
        int pagesize = 10;
        int PageNumber = 1;
        string orderBy = "name";

        public MyBussiness()
        {
            InitializeComponent();
            getuserdetail();
        }

        private async void getuserdetail()
        {
            Loguser = await Helper.getuserdetail();
            await GetBusinessList();
        }

        private async Task GetBusinessList()
        {
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);
            client.MaxResponseContentBufferSize = 50000000;
            try
            {
                // With the defaults this is WS_mybusiness_Orderby followed by "/10/1/name".
                string url = Helper.WS_mybusiness_Orderby + "/" + pagesize + "/" + PageNumber + "/" + orderBy;
                HttpResponseMessage response = await client.GetAsync(new Uri(url));
                Helper.PrintLog(url, Helper.EncodeContentType);
                if (response.IsSuccessStatusCode)
                {
                    string responsestring = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(responsestring, url, "Response");
                    JToken jresult = JToken.Parse(responsestring);
                    Model_Default Default_Res = new Model_Default();
                    Default_Res.Status = (bool)jresult.SelectToken("Status");
                    Default_Res.StatusCode = (int)jresult.SelectToken("StatusCode");
                    Default_Res.Message = (string)jresult.SelectToken("Message");
                    if (Default_Res.Status == Helper.SuccesStatus)
                    {
                        JToken jtokenResult = jresult.SelectToken("Result");
                        // Result is a page object here; the businesses are its Items array, and
                        // nothing else in it is read.
                        BusinessCollection = JsonConvert.DeserializeObject<ObservableCollection<Model_Business>>(jtokenResult.SelectToken("Items").ToString());
                        // Rebound because the field now holds a new collection; Delete_tap later
                        // removes items from this same instance.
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

        /// <summary>Returns true when the service deleted the business.</summary>
        private async Task<bool> DeleteBusiness(int BusinessId)
        {
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);
            client.MaxResponseContentBufferSize = 50000000;
            try
            {
                string url = Helper.WS_Delete_MyBusiness + "/" + BusinessId;
                // An HTTP DELETE with the id as the last path segment, for example
                // WS_Delete_MyBusiness followed by "/42".
                HttpResponseMessage response = await client.DeleteAsync(new Uri(url));
                Helper.PrintLog(url, Helper.EncodeContentType);
                if (response.IsSuccessStatusCode)
                {
                    string responsestring = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(responsestring, url, "Response");
                    JToken jresult = JToken.Parse(responsestring);
                    Model_Default Default_Res = new Model_Default();
                    Default_Res.Status = (bool)jresult.SelectToken("Status");
                    Default_Res.StatusCode = (int)jresult.SelectToken("StatusCode");
                    Default_Res.Message = (string)jresult.SelectToken("Message");
                    // Message is shown whatever Status is, so the user sees the outcome before the
                    // row is removed or kept.
                    await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                    // True only when Status equals Helper.SuccesStatus.
                    return Default_Res.Status == Helper.SuccesStatus;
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
            // A failing HTTP status or an exception returns false, so the business stays in the
            // list.
            return false;
        }

        private async void Delete_tap(object sender, EventArgs e)
        {
            // The sender is the tapped row's PrinolorGrid, and its Tag must print as the business
            // Id, because the two are compared as text.
            PrinolorGrid SelGrid = (PrinolorGrid)sender;
            // First throws InvalidOperationException when nothing matches, for example Tag "5"
            // with no business of Id 5, and a null Tag throws at ToString.
            Model_Business SelBusiness = BusinessCollection.Where(s => s.Id.ToString().Equals(SelGrid.Tag.ToString())).First();
            bool answer = await DisplayAlert(Helper.AppTitle, "Are you sure want to delete " + SelBusiness.BusinessName + "?", "Yes", "Cancel");
            // && skips the request when the user taps Cancel.
            if (answer && await DeleteBusiness(SelBusiness.Id))
            {
                // Removing from the bound ObservableCollection drops the row from the list view at
                // once.
                BusinessCollection.Remove(SelBusiness);
            }
        }

        private void GdBackTap_Tapped(object sender, EventArgs e)
        {
            // Pops only when a modal page is on the stack, and the pop is not awaited.
            if (Navigation.ModalStack.Count() > 0)
                Navigation.PopModalAsync(false);
        }
    }
}
