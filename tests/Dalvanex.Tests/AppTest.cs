using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dalvanex.HelperModel;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Phone;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalvanex.Tests
{
    /// <summary>
    /// Each test gets a freshly seeded web-service replacement on one loopback port and an empty
    /// storage folder, and opens the app in the phone stand-in as a user does.
    /// </summary>
    public abstract class AppTest : IAsyncLifetime
    {
        static readonly string ApiUrl;
        static readonly string UserInfoFile;
        WebApplication service;
        protected PhoneHost Phone;

        static AppTest()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ApiUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/api/";
            listener.Stop();
            var storage = Path.Combine(Path.GetTempPath(), "dalvanex-tests-" + Guid.NewGuid().ToString("N"));
            // Read once, when the app's Helper is first used.
            Environment.SetEnvironmentVariable("DALVANEX_API_URL", ApiUrl);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", storage);
            UserInfoFile = Path.Combine(storage, "Dalvanex", "Temp", Helper.userinfo);
        }

        public async Task InitializeAsync()
        {
            await StartService();
            if (File.Exists(UserInfoFile))
                File.Delete(UserInfoFile);
            Environment.SetEnvironmentVariable("DALVANEX_SCAN", null);
        }

        public async Task DisposeAsync()
        {
            Phone?.Stop();
            if (service != null)
                await StopService();
        }

        /// <summary>Starts the service, freshly seeded.</summary>
        protected async Task StartService()
        {
            service = WebApi.Program.Build(new[] { "--urls", ApiUrl.Replace("/api/", "") });
            await service.StartAsync();
        }

        /// <summary>Takes the service off the network, as when the phone has no connection.</summary>
        protected async Task StopService()
        {
            await service.StopAsync();
            await service.DisposeAsync();
            service = null;
        }

        protected static bool LoginStored => File.Exists(UserInfoFile);

        /// <summary>Opens the app, as a new process with nothing in memory, and waits for the page of type T.</summary>
        protected Task<T> Open<T>() where T : Page
        {
            Phone?.Stop();
            Helper.LoguserDetail = null;
            Phone = PhoneHost.Start();
            return Showing<T>();
        }

        /// <summary>Signs in with the service and stores the login as HomePage's sign-in does, then opens the app.</summary>
        protected async Task<T> OpenAs<T>(string email, string password) where T : Page
        {
            var user = await Service(HttpMethod.Post, "user/login", null, "Email=" + email + "&Password=" + password);
            Directory.CreateDirectory(Path.GetDirectoryName(UserInfoFile));
            File.WriteAllText(UserInfoFile, user["Result"].ToString());
            return await Open<T>();
        }

        /// <summary>A request to the service as the app makes it; answers its envelope.</summary>
        protected static async Task<JToken> Service(HttpMethod method, string path, string token, string form = null)
        {
            var request = new HttpRequestMessage(method, ApiUrl + path);
            if (token != null)
                request.Headers.Add(Helper.Token, token);
            if (form != null)
                request.Content = new StringContent(form, System.Text.Encoding.UTF8, Helper.EncodeContentType);
            var response = await new HttpClient().SendAsync(request);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        protected static string StoredToken => (string)JToken.Parse(File.ReadAllText(UserInfoFile))["Token"];

        protected async Task<T> Showing<T>() where T : Page
        {
            await Until(() => Phone.Showing is T);
            return (T)Phone.Showing;
        }

        protected static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition(), "timed out waiting");
        }

        protected async Task AlertShown(string message)
        {
            await Until(() => Alerts.Any(a => a.Contains(message)));
        }

        protected List<string> Alerts
        {
            get { lock (Phone.Alerts) return Phone.Alerts.ToList(); }
        }

        protected static T Find<T>(Element scope, string name) where T : Element
        {
            var found = scope.FindByName<T>(name);
            Assert.NotNull(found);
            return found;
        }

        protected void Tap(View view)
        {
            Phone.Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        }

        protected void Tap(Page page, string name)
        {
            Tap(Find<View>(page, name));
        }

        protected void Click(Page page, string name)
        {
            var button = Find<Button>(page, name);
            Phone.Run(() => ((IButtonController)button).SendClicked());
        }

        /// <summary>Types into an entry and leaves it, as the platform reports focus.</summary>
        protected void Type(Page page, string name, string text)
        {
            var entry = Find<Entry>(page, name);
            Phone.Run(() =>
            {
                ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                entry.Text = text;
                ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
        }

        protected void Pick(Page page, string name, string item)
        {
            var picker = Find<Picker>(page, name);
            Phone.Run(() => picker.SelectedIndex = picker.Items.IndexOf(item));
        }

        /// <summary>The cells of a list's rows, as the platform makes them from its template.</summary>
        protected static List<Cell> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return Enumerable.Range(0, items.Count).Select(i => items[i]).ToList();
        }
    }
}
