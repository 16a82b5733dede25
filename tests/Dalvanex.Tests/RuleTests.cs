/*
 * Checks the guard rules and error paths that the user jobs rely on: a wrong password, a missing
 * join code, the loyalty-scan checks and limits, and a logout the service refuses. Each test
 * drives the app from its starting page. It then asserts on alerts, on the page still showing, and
 * on whether a login is stored.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Dalvanex.ViewPage;
using Xamarin.Forms;
using Xunit;

namespace Dalvanex.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    public class RuleTests : AppTest
    {
        [Fact]
        public async Task WrongPassword_ShowsTheServicesMessageAndStoresNothing()
        {
            var home = await Open<HomePage>();
            Tap(home, "GdEmail");
            Type(home, "Txtusername", "admin@example.com");
            Type(home, "txtpass", "wrong");
            Click(home, "btnDalvanex");
            // The alert shows the service's own message. The app stores no login and stays on the
            // home page.
            await AlertShown("Invalid email or password.");
            Assert.False(LoginStored);
            Assert.IsType<HomePage>(Phone.Showing);
        }

        [Fact]
        public async Task AddEmployee_AsksForACodeWhenNoneIsTyped()
        {
            var admin = await OpenAs<Admin>("admin@example.com", "admin123");
            Tap(admin, "GdAddEmployee");
            var add = await Showing<AddEmployee>();
            Click(add, "BtnGo");
            // With the code entry empty, Go only prompts and the add-employee page stays open.
            await AlertShown("Please Enter Code");
            Assert.IsType<AddEmployee>(Phone.Showing);
        }

        [Fact]
        public async Task ScanLoyalty_WaitsForAVerifiedCodeAndKeepsAtLeastOneCredit()
        {
            var admin = await OpenAs<Admin>("cashier@example.com", "cashier123");
            Tap(admin, "GdCashierScanLoyalty");
            var scan = await Showing<ScanLoyaltyRewards>();
            Tap(scan, "GdPlush");
            Tap(scan, "GdMinus");
            Click(scan, "BtnSubmit");
            // Plus, minus and submit each raise the scan prompt while no code is verified, giving
            // three alerts. Credit stays at 1.
            await Until(() => Alerts.Count(a => a.Contains("Please scan QR code or enter code manually first.")) == 3);
            Assert.Equal("1", Find<Entry>(scan, "TxtCredit").Text);

            Type(scan, "TxtQRCode", "CUST-9999");
            // An unknown code is rejected, so plus prompts again, which is the fourth alert.
            await AlertShown("This loyalty code is not known.");
            Tap(scan, "GdPlush");
            await Until(() => Alerts.Count(a => a.Contains("Please scan QR code")) == 4);

            Type(scan, "TxtQRCode", "CUST-1002");
            await Until(() => Find<Button>(scan, "BtnSubmit").BackgroundColor == Color.FromHex("#FF176A9A"));
            Tap(scan, "GdMinus");
            // Once a code is verified, minus cannot take credit below 1, and plus stays usable.
            Assert.Equal("1", Find<Entry>(scan, "TxtCredit").Text);
            Assert.True(Find<View>(scan, "GdPlush").IsEnabled);

            // A scan cancelled after that leaves no verified code.
            Tap(scan, "GdQrScan");
            // After the cancelled scan, submit prompts again, which is the fifth alert.
            Click(scan, "BtnSubmit");
            await Until(() => Alerts.Count(a => a.Contains("Please scan QR code")) == 5);
        }

        [Fact]
        public async Task ScanLoyalty_DimsPlusAndMinusWhereOneCreditIsAllowed()
        {
            var admin = await OpenAs<Admin>("ben@example.com", "ben123");
            Tap(admin, "GdCashierScanLoyalty");
            var scan = await Showing<ScanLoyaltyRewards>();
            Type(scan, "TxtQRCode", "CUST-1001");
            var plus = Find<View>(scan, "GdPlush");
            // At this account's business only one credit is allowed, so plus is dimmed to half
            // opacity once the code is known. Plus and minus are both disabled.
            await Until(() => plus.Opacity == 0.5);
            Assert.False(plus.IsEnabled);
            Assert.False(Find<View>(scan, "GdMinus").IsEnabled);
            Click(scan, "BtnSubmit");
            await AlertShown("1 credit(s) added for Cathy Customer at Book Nook. Balance: 1 credit(s).");
        }

        [Fact]
        public async Task RefusedLogOut_KeepsTheStoredLogin()
        {
            var admin = await OpenAs<Admin>("admin@example.com", "admin123");
            await Until(() => Find<View>(admin, "GdAdmin").IsVisible);
            // Logs the token out at the service first, so the app's own logout is refused. The
            // stored login and the Admin page must remain.
            await Service(HttpMethod.Post, "user/logout", StoredToken, "");
            Tap(admin, "GdLogOut");
            await AlertShown("Please sign in again.");
            Assert.True(LoginStored);
            Assert.IsType<Admin>(Phone.Showing);
        }
    }
}
