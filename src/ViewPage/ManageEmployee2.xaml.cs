/*
 * Lists a business's employees, loading them from a web service page by page, and lets the user
 * open one for editing or delete one. The constructor stores the business Id and starts
 * getuserdetail, which loads the logged-in user, sets the heading and then calls GetEmployeeList.
 * GetEmployeeList fetches pages of ten in turn and appends them all to EmployeeCollection, the
 * list's items source. Edit_tap and Delete_tap find the tapped employee in that same collection;
 * edit passes it to AddEmployee2 as JSON, and delete drops it locally once DeleteEmployee returns
 * true. Every request reads Loguser.Token, so Loguser must be set first.
 */
using Dalvanex.ApiModel;
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Dalvanex.Renderer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvanex.ViewPage
{
    public partial class ManageEmployee2 : ContentPage
    {
        List<string> lststr = new List<string>();
        /// <summary>
        /// Each request method replaces this with a new HttpClient, so it only ever holds the
        /// client of the latest request.
        /// </summary>
        HttpClient client;
        /// <summary>
        /// Set by getuserdetail. Each request method reads its Token before entering its try block,
        /// so it must be set before any request runs.
        /// </summary>
        ModelUserLogin Loguser;

        /// <summary>
        /// Comes from the constructor and becomes the first path segment of the list request.
        /// </summary>
        int BusinessId;

        /// <summary>
        /// Holds every page loaded so far. It is both the items source of LstEmployee and the
        /// lookup used by the tap handlers.
        /// </summary>
        ObservableCollection<Model_Employee> EmployeeCollection = new ObservableCollection<Model_Employee>();
        int pagesize = 10;
        /// <summary>
        /// One-based. GetEmployeeList raises it after each full page and never resets it, so after
        /// loading it holds the last page number requested.
        /// </summary>
        int PageNumber = 1;
        /// <summary>
        /// Sent as the last path segment of the list request.
        /// </summary>
        string orderBy = "name";

        public ManageEmployee2(int BussinessID)
        {
            InitializeComponent();
            BusinessId = BussinessID;
            // getuserdetail is async void and is not awaited, so the constructor returns and the
            // page appears before the user and the list have loaded.
            getuserdetail();
        }

        private async void getuserdetail()
        {
            // Loguser comes from this awaited call, while the heading below reads the names from
            // Helper.LoguserDetail.
            Loguser = await Helper.getuserdetail();
            LblUserEmployee.Text = Helper.LoguserDetail.FirstName + " " + Helper.LoguserDetail.LastName + "'s Employees:";
            // Runs only after Loguser is assigned, because the headers built in GetEmployeeList
            // read Loguser.Token.
            await GetEmployeeList();
        }

        /// <summary>
        /// Loads one page, appends it and calls itself for the next page while pages come back
        /// full. For example, 23 employees take requests for pages 1, 2 and 3, which return 10, 10
        /// and 3 items. Exactly 20 employees take a third request that returns none. An alert on
        /// any page ends the chain, and the earlier pages stay in the list.
        /// </summary>
        private async Task GetEmployeeList()
        {
            client = new HttpClient();
            // A fresh client gets the authorization header plus three custom headers, so headers
            // do not pile up across repeated calls.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);

            // The response buffer is capped at 50,000,000 bytes. A larger reply throws and is
            // shown by the catch.
            client.MaxResponseContentBufferSize = 50000000;

            try
            {
                // The path segments go in a fixed order: business, page size, page number, sort
                // key. For example, business 7 gives ".../7/10/1/name". A full page of 10 is
                // followed by a request for the next page.
                string WS_ByuserIdandbusinessId_employee = Helper.WS_ByuserIdandbusinessId_employee + "/" + BusinessId + "/" + pagesize + "/" + PageNumber + "/" + orderBy;
                HttpResponseMessage response = await client.GetAsync(new Uri(WS_ByuserIdandbusinessId_employee));

                // Logs the base address without the business, page and sort segments.
                Helper.PrintLog(Helper.WS_ByuserIdandbusinessId_employee, Helper.EncodeContentType);

                if (response.IsSuccessStatusCode)
                {
                    string responsestring = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(responsestring, Helper.WS_ByuserIdandbusinessId_employee, "Response");
                    JToken jresult = JToken.Parse(responsestring);
                    Model_Default Default_Res = new Model_Default();
                    // These explicit casts throw if Status or StatusCode is missing or null. The
                    // catch below shows that.
                    Default_Res.Status = (bool)jresult.SelectToken("Status");
                    Default_Res.StatusCode = (int)jresult.SelectToken("StatusCode");
                    Default_Res.Message = (string)jresult.SelectToken("Message");
                    if (Default_Res.Status == true)
                    {
                        JToken jtokenResult = jresult.SelectToken("Result");

                        // Each page's entries are added to the one collection that Edit_tap and
                        // Delete_tap search.
                        var PageItems = JsonConvert.DeserializeObject<ObservableCollection<Model_Employee>>(jtokenResult.SelectToken("Items").ToString());
                        foreach (var Employee in PageItems) EmployeeCollection.Add(Employee);

                        // ItemsSource is pointed at EmployeeCollection so that later Add and Remove
                        // calls on it update the visible list.
                        LstEmployee.ItemsSource = EmployeeCollection;
                        if (PageItems.Count == pagesize)
                        {
                            PageNumber++;
                            await GetEmployeeList();
                        }

                        // Returning here skips the alerts below. A false Status shows the server's
                        // Message instead.
                        return;
                    }
                    else
                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                }
                else
                {
                    string responsestring = await response.Content.ReadAsStringAsync();
                    // An error body is read as Model_Default, and its Message is shown as is. A
                    // body that is not that JSON ends in the catch, which shows the error.
                    Model_Default responseresult = JsonConvert.DeserializeObject<Model_Default>(responsestring);
                    await DisplayAlert(Helper.AppTitle, responseresult.Message, Helper.Ok, Helper.Cancel);
                }
            }
            catch (Exception ex)
            {
                // Exceptions get a one-button alert, while server messages get the OK and Cancel
                // pair.
                await DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
        }

        /// <summary>
        /// Requests one employee by Id. When Status differs from Helper.SuccesStatus, the server's
        /// Message is shown. HTTP errors and exceptions are reported as in GetEmployeeList.
        /// </summary>
        private async Task GetEmployeeDetail(int EmployeeID)
        {
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);

            client.MaxResponseContentBufferSize = 50000000;

            try
            {
                string WS_particularemployee_employee = Helper.WS_particularemployee_employee + "/" + EmployeeID;
                HttpResponseMessage response = await client.GetAsync(new Uri(WS_particularemployee_employee));

                Helper.PrintLog(WS_particularemployee_employee, Helper.EncodeContentType);

                if (response.IsSuccessStatusCode)
                {
                    string responsestring = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(responsestring, WS_particularemployee_employee, "Response");
                    JToken jresult = JToken.Parse(responsestring);
                    Model_Default Default_Res = new Model_Default();
                    Default_Res.Status = (bool)jresult.SelectToken("Status");
                    Default_Res.StatusCode = (int)jresult.SelectToken("StatusCode");
                    Default_Res.Message = (string)jresult.SelectToken("Message");
                    if (Default_Res.Status != Helper.SuccesStatus)
                    {
                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                        return;
                    }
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

        private async Task UpdateEmployee()
        {
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);

            client.MaxResponseContentBufferSize = 50000000;

            var content1 = new Dictionary<object, object>();
            content1.Add("BusinessId", "");
            content1.Add("EmployeeConsumerId", "");
            content1.Add("EmployeeName", "");
            content1.Add("RoleId", "");

            // Each pair becomes key=value with the value URL-encoded by WebUtility.UrlEncode. The
            // pairs are joined with "&" and sent as UTF-8 text with Helper.EncodeContentType as
            // the media type.
            StringContent content = new StringContent(string.Join("&", content1.Select(nv => String.Concat(nv.Key, "=", WebUtility.UrlEncode(nv.Value.ToString())))), Encoding.UTF8, Helper.EncodeContentType);

            try
            {
                HttpResponseMessage response = await client.PostAsync(new Uri(Helper.WS_update_employee), content);

                // Logs an empty string and the address, not the body that was sent.
                Helper.PrintLog(string.Empty, Helper.WS_update_employee, Helper.EncodeContentType);

                if (response.IsSuccessStatusCode)
                {
                    string responsestring = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(responsestring, Helper.WS_update_employee, "Response");
                    JToken jresult = JToken.Parse(responsestring);
                    Model_Default Default_Res = new Model_Default();
                    Default_Res.Status = (bool)jresult.SelectToken("Status");
                    Default_Res.StatusCode = (int)jresult.SelectToken("StatusCode");
                    Default_Res.Message = (string)jresult.SelectToken("Message");
                    // Both branches show the server's Message, so the user sees it whether or not
                    // Status matches Helper.SuccesStatus.
                    if (Default_Res.Status == Helper.SuccesStatus)
                    {
                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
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

        /// <summary>
        /// Returns true only when the HTTP response succeeds and its Status equals
        /// Helper.SuccesStatus. A failed status, an HTTP error or an exception shows an alert and
        /// falls through to false. Delete_tap uses this result to decide whether to remove the row.
        /// </summary>
        private async Task<bool> DeleteEmployee(int EmployeeId)
        {
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);

            client.MaxResponseContentBufferSize = 50000000;

            try
            {

                string url = Helper.WS_delete_employee + "/" + EmployeeId;
                // The employee Id is appended as the last path segment and sent as an HTTP DELETE.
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
                    if (Default_Res.Status == Helper.SuccesStatus)
                    {
                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                        return true;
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
            return false;
        }

        private void GdBackTap_Tapped(object sender, EventArgs e)
        {
            // PopModalAsync is not awaited and runs without animation, so the handler returns
            // before the modal page has closed.
            if (Navigation.NavigationStack.Count() > 0)
            {
                Navigation.PopModalAsync(false);
            }
        }

        private async void Edit_tap(object sender, EventArgs e)
        {
            // Tapped senders must be PrinolorGrid, and the Tag must hold the employee Id as an
            // integer string.
            PrinolorGrid SelGrid = (PrinolorGrid)sender;
            string selEmpl = SelGrid.Tag.ToString();
            // First throws when no loaded employee has this Id, for example when the tap comes
            // before that employee's page has arrived.
            Model_Employee SelEmployee = EmployeeCollection.Where(s => s.Id.Equals(Convert.ToInt32(selEmpl))).First();

            Dictionary<string, string> dicsendEmployee = new Dictionary<string, string>();
            // EmployeeUserId goes under the key EmployeeConsumerId, which is a different field
            // from the Id used for the lookup above.
            dicsendEmployee.Add("EmployeeConsumerId", SelEmployee.EmployeeUserId.ToString());
            dicsendEmployee.Add("Action", "Edit");
            // The employee is serialized to JSON and stored as a string value, so it travels as an
            // escaped string inside the outer JSON built below.
            dicsendEmployee.Add("EditDetail", JsonConvert.SerializeObject(SelEmployee));

            string SendEmployee = JsonConvert.SerializeObject(dicsendEmployee);
            // AddEmployee2 receives the whole dictionary as one JSON string and is pushed modally
            // without animation.
            await this.Navigation.PushModalAsync(new AddEmployee2(SendEmployee), false);
        }

        private async void Delete_tap(object sender, EventArgs e)
        {
            PrinolorGrid SelGrid = (PrinolorGrid)sender;
            string selEmpl = SelGrid.Tag.ToString();
            // Matches by comparing the Id's string form with the Tag text. For example, Id 42
            // matches a Tag of "42" but not one of " 42".
            Model_Employee SelEmployee = EmployeeCollection.Where(s => s.Id.ToString().Equals(SelGrid.Tag.ToString())).FirstOrDefault();

            // DisplayAlert with two buttons returns true only when "Yes" is tapped, so Cancel or
            // dismissing the alert leaves the list untouched.
            bool answer = await DisplayAlert(Helper.AppTitle, "Are you sure want to delete your access for " + SelEmployee.EmployeeName + "'s access for " + SelEmployee.BusinessName + "?", "Yes", "Cancel");
            if (answer)
            {
                // The entry is removed only when DeleteEmployee reports that the server deleted it.
                if (await DeleteEmployee(Convert.ToInt32(selEmpl)))
                    EmployeeCollection.Remove(EmployeeCollection.Where(s => s.Id.Equals(Convert.ToInt32(selEmpl))).First());
            }
        }
    }
}
