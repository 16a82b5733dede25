/*
 * Drives the app through each user job, starting each test from the page where a user would begin
 * it. Each test opens a page, signs in where the job needs it, and then works through taps, clicks
 * and typed text. It then waits for the next page or alert to appear. Many tests also call the
 * service directly with the stored token, so they check both what the app shows and what the
 * service holds. Some tests stop and restart the service midway to check that a refused connection
 * surfaces as an alert.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dalvanex.Comman;
using Dalvanex.Renderer;
using Dalvanex.ViewPage;
using Xamarin.Forms;
using Xunit;

namespace Dalvanex.Tests
{
    /// <summary>One test for each job of the app, run from the page where a user starts it.</summary>
    public class JobTests : AppTest
    {
        /// <summary>
        /// Casts the page content to a layout and returns its first profile header child. The cast
        /// throws if the content is not a Layout&lt;View&gt;, and First throws if the page has no
        /// header.
        /// </summary>
        static ProfileHeader Header(ContentPage page)
        {
            return ((Layout<View>)page.Content).Children.OfType<ProfileHeader>().First();
        }

        /// <summary>
        /// The tests wait on this label, because it is filled only after the signed-in user's
        /// profile has loaded.
        /// </summary>
        static Label HeaderName(ContentPage page)
        {
            return Header(page).FindByName<Label>("LblUserName");
        }

        [Fact]
        public async Task Start_OpensThePageForTheStoredLogin()
        {
            // With nothing stored the start shows the home page. A stored login of a confirmed
            // account opens Admin, and one of an unconfirmed account opens the confirmation page.
            await Open<HomePage>();
            await OpenAs<Admin>("admin@example.com", "admin123");
            await OpenAs<Conformation>("unconfirmed@example.com", "unconfirmed123");
        }

        [Fact]
        public async Task EmailSignIn_OpensAdminAndStoresTheLogin()
        {
            var home = await Open<HomePage>();
            Tap(home, "GdEmail");
            // Tapping the email option reveals the hidden email sign-in grid that holds the two
            // entries.
            Assert.True(Find<View>(home, "GdEmailLog").IsVisible);
            Type(home, "Txtusername", "cashier@example.com");
            Type(home, "txtpass", "cashier123");
            // With the service stopped, the click must show the connection error and store
            // nothing. The same filled form is then resubmitted after the restart.
            await StopService();
            Click(home, "btnDalvanex");
            await AlertShown("Connection refused");
            Assert.False(LoginStored);
            await StartService();
            Click(home, "btnDalvanex");
            var admin = await Showing<Admin>();
            Assert.True(LoginStored);
            // Asks the service directly whether the stored token works and which role it carries.
            // Role id 2 is the same id the add-employee test later expects for the Cashier choice.
            var role = await Service(HttpMethod.Get, "userrole", StoredToken);
            Assert.Equal(2, (int)role["Result"]["RoleId"]);
            await Until(() => HeaderName(admin).Text == "Carl Cashier");
        }

        [Fact]
        public async Task ForgotPassword_MailsTheResetAndCloses()
        {
            var home = await Open<HomePage>();
            Click(home, "ForgotPass");
            var page = await Showing<ChangePassword>();
            Type(page, "TxtEmail", "norole@example.com");
            Click(page, "BtnResetPass");
            await AlertShown("A password reset email has been sent to norole@example.com.");
            // After the reset alert the change-password page closes and the user is back on the
            // home page.
            await Showing<HomePage>();
        }

        [Fact]
        public async Task GoogleSignIn_OfAConfirmedUserOpensAdmin()
        {
            var home = await Open<HomePage>();
            // A Google sign-in that cannot reach the service must show the error and leave no
            // stored login.
            await StopService();
            Tap(home, "GdGoogle");
            await AlertShown("Connection refused");
            Assert.False(LoginStored);
            await StartService();
            // The phone's Google account has no picture.
            home = await Open<HomePage>();
            Tap(home, "GdGoogle");
            var admin = await Showing<Admin>();
            await Until(() => HeaderName(admin).Text == "Gina Google");
            // This account has no role, so the header name is followed by the no-role options
            // grid.
            await Until(() => Find<View>(admin, "GdNorole").IsVisible);
        }

        [Fact]
        public async Task FacebookSignIn_OfANewUserCompletesTheProfile()
        {
            var home = await Open<HomePage>();
            Tap(home, "GdFacebook");
            var profile = await Showing<ProfileUpdate>();
            var states = Find<Picker>(profile, "StatePicker");
            // The state picker fills from the service, so the test waits for all four states
            // first. A submit with no state or city then raises one alert and leaves the profile
            // page showing.
            await Until(() => states.Items.Count == 4);
            Click(profile, "btnDalvanex");
            await Until(() => Alerts.Count == 1);
            Assert.IsType<ProfileUpdate>(Phone.Showing);
            Pick(profile, "StatePicker", "New York");
            Type(profile, "TxtCity", "Albany");
            Click(profile, "btnDalvanex");
            var admin = await Showing<Admin>();
            await Until(() => HeaderName(admin).Text == "Frank Facebook");
            // The header joins city and state with a comma and no space, as in city "Albany" plus
            // state "New York".
            await Until(() => Header(admin).FindByName<Label>("LblCityName").Text == "Albany,New York");
        }

        [Fact]
        public async Task Confirmation_ResendsTheLinkAndRefreshOpensAdmin()
        {
            // The confirmation link is read from console output, so the console is redirected to a
            // writer for this test. The synchronized wrapper keeps writes from other threads from
            // interleaving.
            var output = new System.IO.StringWriter();
            var console = Console.Out;
            Console.SetOut(System.IO.TextWriter.Synchronized(output));
            try
            {
                var page = await OpenAs<Conformation>("unconfirmed@example.com", "unconfirmed123");
                Click(page, "BtnResend");
                await AlertShown("A confirmation email has been sent to unconfirmed@example.com.");
                // Takes the first confirm link in the captured output. If none was written, Value
                // is empty and the GET below fails.
                var link = Regex.Match(output.ToString(), @"http://\S+/api/user/confirm/\w+").Value;
                // Fetching the link stands in for the user opening it from the mail.
                var confirmed = await new HttpClient().GetStringAsync(link);
                Assert.Contains("Your account is confirmed.", confirmed);
                // Once the account is confirmed, the refresh button checks again and moves on to
                // Admin.
                Click(page, "BtnRefresh");
                await Showing<Admin>();
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public async Task RoleMenu_ShowsTheOptionsOfTheServicesRole()
        {
            // Each role sees only its own options grid. The admin account is also checked to hide
            // the cashier and no-role grids.
            var admin = await OpenAs<Admin>("admin@example.com", "admin123");
            await Until(() => Find<View>(admin, "GdAdmin").IsVisible);
            Assert.False(Find<View>(admin, "GdCashier").IsVisible || Find<View>(admin, "GdNorole").IsVisible);
            var cashier = await OpenAs<Admin>("cashier@example.com", "cashier123");
            await Until(() => Find<View>(cashier, "GdCashier").IsVisible);
            var norole = await OpenAs<Admin>("norole@example.com", "norole123");
            await Until(() => Find<View>(norole, "GdNorole").IsVisible);
        }

        [Fact]
        public async Task LogOut_EndsTheTokenAndTheNextUserSeesTheirOwnName()
        {
            var admin = await OpenAs<Admin>("admin@example.com", "admin123");
            await Until(() => HeaderName(admin).Text == "Ann Admin");
            // The token is kept before logging out, because logging out clears the stored login.
            var token = StoredToken;
            Tap(admin, "GdLogOut");
            var home = await Showing<HomePage>();
            Assert.False(LoginStored);
            // After logout the service rejects the old token with 401, not just the app forgetting
            // it.
            Assert.Equal(401, (int)(await Service(HttpMethod.Get, "userrole", token))["StatusCode"]);
            Tap(home, "GdEmail");
            Type(home, "Txtusername", "norole@example.com");
            Type(home, "txtpass", "norole123");
            Click(home, "btnDalvanex");
            var next = await Showing<Admin>();
            // The header must show the new user's name, not one left over from the previous
            // sign-in.
            await Until(() => HeaderName(next).Text == "Nora Norole");
        }

        [Fact]
        public async Task LoyaltyCredits_ScannedOrTyped_AreAddedToTheBalance()
        {
            // The scan tap below fills the code entry with this variable's value, as the wait on
            // TxtQRCode shows.
            Environment.SetEnvironmentVariable("DALVANEX_SCAN", "CUST-1001");
            var admin = await OpenAs<Admin>("cashier@example.com", "cashier123");
            Tap(admin, "GdCashierScanLoyalty");
            var scan = await Showing<ScanLoyaltyRewards>();
            Tap(scan, "GdQrScan");
            await Until(() => Find<Entry>(scan, "TxtQRCode").Text == "CUST-1001");
            // Credit starts at 1, and two plus taps raise it to 3.
            Tap(scan, "GdPlush");
            Tap(scan, "GdPlush");
            Assert.Equal("3", Find<Entry>(scan, "TxtCredit").Text);
            Click(scan, "BtnSubmit");
            // A balance of 3 after adding 3 means the customer started this test at zero.
            await AlertShown("3 credit(s) added for Cathy Customer at Corner Coffee. Balance: 3 credit(s).");
            await Showing<Admin>();

            Tap(admin, "GdCashierScanLoyalty");
            scan = await Showing<ScanLoyaltyRewards>();
            Type(scan, "TxtQRCode", "CUST-1001");
            // The submit button turns this color once the typed code has been checked. Submitting
            // before then would meet the unverified-code prompt.
            await Until(() => Find<Button>(scan, "BtnSubmit").BackgroundColor == Color.FromHex("#FF176A9A"));
            Click(scan, "BtnSubmit");
            // Left at its default of 1 credit, the balance goes from 3 to 4.
            await AlertShown("1 credit(s) added for Cathy Customer at Corner Coffee. Balance: 4 credit(s).");
            await Showing<Admin>();

            Tap(admin, "GdCashierScanLoyalty");
            scan = await Showing<ScanLoyaltyRewards>();
            Type(scan, "TxtQRCode", "CUST-1001");
            await Until(() => Find<Button>(scan, "BtnSubmit").BackgroundColor == Color.FromHex("#FF176A9A"));
            // The service is stopped only after the code was verified, so just the submit and what
            // follows it fail.
            await StopService();
            Click(scan, "BtnSubmit");
            // One from the submit, then one from Admin's role menu as the page closes.
            await Until(() => Alerts.Count(a => a.Contains("Connection refused")) == 2);
        }

        [Fact]
        public async Task AddEmployee_VerifiesTheJoinCodeAndSavesTheEmployee()
        {
            var admin = await OpenAs<Admin>("admin@example.com", "admin123");
            // The code is typed and Go tapped as the page opens, before its stored login has loaded.
            Phone.Run(() =>
            {
                // Phone.Showing is read after each step, so the typing and the Go click reach the
                // newly opened add-employee page.
                Tap(admin, "GdAddEmployee");
                Type((Page)Phone.Showing, "TxtQRCode", "JOIN-NORA-1003");
                Click((Page)Phone.Showing, "BtnGo");
            });
            var form = await Showing<AddEmployee2>();
            // The role picker fills from the service, so the test waits for both roles before
            // picking one.
            await Until(() => Find<Picker>(form, "RolePicker").Items.Count == 2);
            Pick(form, "BusinessPicker", "Book Nook");
            Pick(form, "RolePicker", "Cashier");
            Type(form, "TxtEmployeeName", "Nora N");
            Click(form, "BtnSave");
            await AlertShown("Employee added.");
            await Showing<AddEmployee>();
            var employees = await Service(HttpMethod.Get, "mybusiness/employee/2/10/1/name", StoredToken);
            // The saved employee must carry the joining user's id 3 and role id 2, which is the
            // Cashier role picked above.
            Assert.Contains(employees["Result"]["Items"], e => (string)e["EmployeeName"] == "Nora N" && (int)e["EmployeeUserId"] == 3 && (int)e["RoleId"] == 2);
        }

        [Fact]
        public async Task JoinBusiness_ShowsTheUsersOwnJoinCode()
        {
            var admin = await OpenAs<Admin>("norole@example.com", "norole123");
            Tap(admin, "GdJoinBusiness");
            var page = await Showing<QrCode>();
            // The page shows the same join code that the add-employee test types for this user.
            await Until(() => Find<Label>(page, "LblQrCode").Text == "JOIN-NORA-1003");
        }

        [Fact]
        public async Task ManageEmployees_ListsEditsAndDeletesEmployees()
        {
            var admin = await OpenAs<Admin>("admin@example.com", "admin123");
            await Until(() => HeaderName(admin).Text == "Ann Admin");
            Tap(admin, "GdMangeEmployee");
            var businesses = await Showing<ManageEmployees>();
            var list = Find<ListView>(businesses, "LstBusiness");
            await Until(() => Rows(list).Count == 2);
            // Raises a tap on the first business row on the phone's thread, as a user tapping the
            // list would.
            Phone.Run(() => list.NotifyRowTapped(0, null));
            var page = await Showing<ManageEmployee2>();
            await Until(() => Find<Label>(page, "LblUserEmployee").Text == "Ann Admin's Employees:");
            var employees = Find<ListView>(page, "LstEmployee");
            await Until(() => Rows(employees).Count == 2);
            // The second row is the cashier, and its binding context is the employee model that
            // the row shows.
            var carl = (ViewCell)Rows(employees)[1];
            Assert.Equal("Carl Cashier", ((Dalvanex.ApiModel.Model_Employee)carl.BindingContext).EmployeeName);
            // Each employee row holds two action grids. The first opens the edit form and the
            // second deletes the employee.
            var actions = ((Grid)carl.View).Children.OfType<PrinolorGrid>().ToList();

            Tap(actions[0]);
            var edit = await Showing<AddEmployee2>();
            await Until(() => Find<Entry>(edit, "TxtEmployeeName").Text == "Carl Cashier");
            // The edit form must preload the employee's business and role into the pickers, not
            // only the name.
            Assert.Equal("Corner Coffee", Find<Picker>(edit, "BusinessPicker").SelectedItem);
            Assert.Equal("Cashier", Find<Picker>(edit, "RolePicker").SelectedItem);
            Type(edit, "TxtEmployeeName", "Carl C.");
            Click(edit, "BtnSave");
            await AlertShown("Employee updated.");
            await Showing<ManageEmployee2>();
            var answer = await Service(HttpMethod.Get, "mybusiness/employee/1/10/1/name", StoredToken);
            Assert.Contains(answer["Result"]["Items"], e => (string)e["EmployeeName"] == "Carl C.");

            // The action grids captured before the edit are reused. The list drops from 2 rows to
            // 1, and the service agrees.
            Tap(actions[1]);
            await AlertShown("Employee deleted.");
            await Until(() => Rows(employees).Count == 1);
            answer = await Service(HttpMethod.Get, "mybusiness/employee/1/10/1/name", StoredToken);
            Assert.Single(answer["Result"]["Items"]);
            Tap(page, "GdBackTap");
            await Showing<ManageEmployees>();
            await StopService();
            // With the service down the employee page still opens, but loading its list shows the
            // connection alert.
            Phone.Run(() => list.NotifyRowTapped(0, null));
            await Showing<ManageEmployee2>();
            await AlertShown("Connection refused");

            // Bee Bakery has eleven employees, more than one page of ten.
            await StartService();
            // A different admin signs in after the restart to check a list longer than one page.
            admin = await OpenAs<Admin>("bea@example.com", "bea123");
            Tap(admin, "GdMangeEmployee");
            list = Find<ListView>(await Showing<ManageEmployees>(), "LstBusiness");
            await Until(() => Rows(list).Count == 1);
            Phone.Run(() => list.NotifyRowTapped(0, null));
            employees = Find<ListView>(await Showing<ManageEmployee2>(), "LstEmployee");
            // The list reaches 11 rows only if rows beyond the first page are loaded as well.
            await Until(() => Rows(employees).Count == 11);
        }

        [Fact]
        public async Task MyBusinesses_ListsAndDeletesABusiness()
        {
            var admin = await OpenAs<Admin>("admin@example.com", "admin123");
            Tap(admin, "GdMyBusiness");
            var page = await Showing<MyBussiness>();
            var list = Find<ListView>(page, "LstBusiness");
            await Until(() => Rows(list).Count == 2);
            // The first row's binding context is a business model whose name identifies the row.
            var bookNook = (ViewCell)Rows(list)[0];
            Assert.Equal("Book Nook", ((Dalvanex.Model.Model_Business)bookNook.BindingContext).BusinessName);
            // A business row has a single action grid, and tapping it deletes that business.
            Tap(((Grid)bookNook.View).Children.OfType<PrinolorGrid>().Single());
            await AlertShown("Business deleted.");
            await Until(() => Rows(list).Count == 1);
            var answer = await Service(HttpMethod.Get, "mybusiness/10/1/name", StoredToken);
            // After the delete, the service lists exactly one business, the one that was not
            // deleted.
            Assert.Equal("Corner Coffee", (string)answer["Result"]["Items"].Single()["BusinessName"]);
        }
    }
}
