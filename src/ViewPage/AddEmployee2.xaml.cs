/*
 * Fills a business picker and a role picker from the web service, preselects them and the name
 * when editing, then posts the chosen business, role, name and the sent consumer id as a form to
 * the create or update endpoint. The constructor parses SendEmployee into EmployeeDetail before
 * getuserdetail starts. Every request puts Loguser.Token in a header, so getuserdetail sets
 * Loguser before it sends anything. BusinessList and RoleList are added to their pickers in list
 * order, which is how BtnSave_Click turns the selected indexes back into ids.
 */
using Dalvanex.ApiModel;
using Dalvanex.HelperModel;
using Dalvanex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Dalvanex.ViewPage
{
    /// <summary>
    /// Adds a verified user as an employee of one of the signed-in user's businesses, or edits an
    /// employee. SendEmployee is the JSON that AddEmployee ({EmployeeConsumerId, Action "Add"}) or
    /// ManageEmployee2.Edit_tap ({EmployeeConsumerId, Action "Edit", EditDetail}) builds.
    /// </summary>
    public partial class AddEmployee2 : ContentPage
    {
        /// <summary>
        /// A new HttpClient replaces this on every request, so the field holds only the last one.
        /// </summary>
        HttpClient client;
        ModelUserLogin Loguser;
        /// <summary>
        /// Keys read here are Action, EmployeeConsumerId and, for Edit, EditDetail; a missing key
        /// throws KeyNotFoundException where it is read.
        /// </summary>
        Dictionary<string, string> EmployeeDetail;
        List<Model_Business> BusinessList = new List<Model_Business>();
        List<Model_UserRole> RoleList = new List<Model_UserRole>();

        public AddEmployee2(string SendEmployee)
        {
            InitializeComponent();
            EmployeeDetail = JsonConvert.DeserializeObject<Dictionary<string, string>>(SendEmployee);
            // Not awaited, so the constructor returns at once and the pickers fill as each answer
            // arrives; until then both are empty and Save stops at its check.
            getuserdetail();
        }

        /// <summary>
        /// Nothing in this async void method catches what GetList does not, such as a missing
        /// Action key or EditDetail that is not employee JSON.
        /// </summary>
        private async void getuserdetail()
        {
            Loguser = await Helper.getuserdetail();
            // On refusal or error GetList gives null, and ?? keeps the empty list, so the picker
            // stays empty and the later index lookups cannot go out of range.
            BusinessList = await GetList<Model_Business>(Helper.WS_mybusiness) ?? BusinessList;
            foreach (Model_Business business in BusinessList)
                BusinessPicker.Items.Add(business.BusinessName);
            // The roles are requested only after the business answer has been handled, one request
            // at a time.
            RoleList = await GetList<Model_UserRole>(Helper.WS_userrole_business) ?? RoleList;
            foreach (Model_UserRole role in RoleList)
                RolePicker.Items.Add(role.RoleName);
            // Any other Action, such as Add, leaves both pickers unselected and the name empty.
            if (EmployeeDetail["Action"] == "Edit")
            {
                // EditDetail is the employee serialized once more inside the sent JSON.
                Model_Employee Employee = JsonConvert.DeserializeObject<Model_Employee>(EmployeeDetail["EditDetail"]);
                // FindIndex gives -1 when the employee's business is not in the list, which leaves
                // nothing selected, so Save asks for a choice; for example, BusinessId 7 at list
                // position 2 selects index 2.
                BusinessPicker.SelectedIndex = BusinessList.FindIndex(s => s.Id == Employee.BusinessId);
                // Roles are matched by RoleId in the same way, and -1 again means no selection.
                RolePicker.SelectedIndex = RoleList.FindIndex(s => s.RoleId == Employee.RoleId);
                TxtEmployeeName.Text = Employee.EmployeeName;
            }
        }

        /// <summary>Reads a list from the service's Result; null when the service refuses.</summary>
        private async Task<List<T>> GetList<T>(string url)
        {
            // Each call builds a fresh client with the Helper authorization, security-key and
            // version headers and the user's token; Loguser must already be set.
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);
            // An answer larger than 50,000,000 bytes makes the read fail, and the catch shows that
            // as an alert.
            client.MaxResponseContentBufferSize = 50000000;
            try
            {
                HttpResponseMessage response = await client.GetAsync(new Uri(url));
                Helper.PrintLog(url, Helper.EncodeContentType);
                if (response.IsSuccessStatusCode)
                {
                    string responsestring = await response.Content.ReadAsStringAsync();
                    Helper.PrintLog(responsestring, url, "Response");
                    // Status and StatusCode are cast from their tokens, so an answer missing
                    // either throws and ends in the catch.
                    JToken jresult = JToken.Parse(responsestring);
                    Model_Default Default_Res = new Model_Default();
                    Default_Res.Status = (bool)jresult.SelectToken("Status");
                    Default_Res.StatusCode = (int)jresult.SelectToken("StatusCode");
                    Default_Res.Message = (string)jresult.SelectToken("Message");
                    if (Default_Res.Status == Helper.SuccesStatus)
                        return JsonConvert.DeserializeObject<List<T>>(jresult.SelectToken("Result").ToString());
                    // A refusal shows Message with Ok and Cancel, then falls through to return
                    // null.
                    await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok, Helper.Cancel);
                }
                else
                {
                    string responsestring = await response.Content.ReadAsStringAsync();
                    // A failing HTTP status is read as the same envelope; a body that is not that
                    // JSON ends in the catch.
                    Model_Default responseresult = JsonConvert.DeserializeObject<Model_Default>(responsestring);
                    await DisplayAlert(Helper.AppTitle, responseresult.Message, Helper.Ok, Helper.Cancel);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Helper.AppTitle, ex.Message, Helper.Ok);
            }
            // Reached after every refusal, failed status or exception, and the caller then keeps
            // the list it already had.
            return null;
        }

        async void BtnSave_Click(object sender, EventArgs e)
        {
            // Guards the index lookups below, because SelectedIndex is -1 when nothing is chosen.
            if (BusinessPicker.SelectedIndex < 0 || RolePicker.SelectedIndex < 0 || string.IsNullOrEmpty(TxtEmployeeName.Text))
            {
                await DisplayAlert(Helper.AppTitle, "Please choose a business and a role, and enter the employee's name.", Helper.Ok);
                return;
            }
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helper.AuthorizationHeader, Helper.Authorization);
            client.DefaultRequestHeaders.Add(Helper.SecurityKeyHeader, Helper.SecurityKey);
            client.DefaultRequestHeaders.Add(Helper.VersionHeader, Helper.Version);
            client.DefaultRequestHeaders.Add(Helper.Token, Loguser.Token);
            client.MaxResponseContentBufferSize = 50000000;

            var content1 = new Dictionary<object, object>();
            content1.Add("BusinessId", BusinessList[BusinessPicker.SelectedIndex].Id);
            content1.Add("EmployeeConsumerId", EmployeeDetail["EmployeeConsumerId"]);
            content1.Add("EmployeeName", TxtEmployeeName.Text);
            content1.Add("RoleId", RoleList[RolePicker.SelectedIndex].RoleId);
            // Values are URL-encoded and joined as key=value pairs with &; for example, BusinessId
            // 3, EmployeeConsumerId 12, name "Ann Lee" and RoleId 2 give
            // BusinessId=3&EmployeeConsumerId=12&EmployeeName=Ann+Lee&RoleId=2.
            string httpBody = string.Join("&", content1.Select(nv => nv.Key + "=" + WebUtility.UrlEncode(nv.Value.ToString())));
            StringContent content = new StringContent(httpBody, Encoding.UTF8, Helper.EncodeContentType);
            // Edit goes to the update endpoint and every other Action to create, both with the
            // same form.
            string url = EmployeeDetail["Action"] == "Edit" ? Helper.WS_update_employee : Helper.WS_create_employee;
            try
            {
                HttpResponseMessage response = await client.PostAsync(new Uri(url), content);
                Helper.PrintLog(httpBody, url, Helper.EncodeContentType);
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
                        await DisplayAlert(Helper.AppTitle, Default_Res.Message, Helper.Ok);
                        // The page closes only after the user dismisses the success alert; a
                        // refusal leaves it open for another try.
                        await Navigation.PopModalAsync(false);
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
        /// Pops only when a modal page is on the stack, and the pop is not awaited.
        /// </summary>
        void GdBackTap_Tapped(object sender, EventArgs e)
        {
            if (Navigation.ModalStack.Count() > 0)
                Navigation.PopModalAsync(false);
        }
    }
}
