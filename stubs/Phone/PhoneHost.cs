// Stand-in for the phone, which can't run here: the part of a Xamarin.Forms platform (Android) that
// hosts App. It draws nothing. It gives Xamarin.Forms its platform services, writes each alert to the
// console and answers it as a tap would, shows pages as Android's modal navigation does (Appearing and
// Disappearing), gives the camera's QR scanner (the text in DALVANEX_SCAN) and signs in with the
// phone's Google or Facebook account from accounts.json beside it when a SocialLogin page appears.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dalvanex;
using Dalvanex.HelperModel;
using Dalvanex.Service;
using Dalvanex.Social;
using Dalvanex.ViewPage;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class PhoneHost : INavigation
    {
        static bool platformReady;
        readonly List<Page> modals = new List<Page>();

        public App App { get; private set; }

        /// <summary>How the next alerts are answered: true taps the accept button, false cancel.</summary>
        public bool AlertAnswer { get; set; } = true;

        /// <summary>Each alert shown, as "title: message".</summary>
        public List<string> Alerts { get; } = new List<string>();

        /// <summary>The page on top: the last modal pushed, else MainPage.</summary>
        public Page Showing
        {
            get { lock (modals) return modals.Count > 0 ? modals[modals.Count - 1] : App?.MainPage; }
        }

        /// <summary>Sets up the platform and starts the app, as the phone does when it is opened.</summary>
        public static PhoneHost Start()
        {
            var host = new PhoneHost();
            if (!platformReady)
            {
                Device.PlatformServices = new PlatformServices();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<IQrCodeScanningService, Camera>();
                platformReady = true;
            }
            MessagingCenter.Subscribe<Page, AlertArguments>(host, Page.AlertSignalName, host.ShowAlert);
            host.Run(() =>
            {
                host.App = new App();
                host.App.NavigationProxy.Inner = host;
                host.App.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) host.Show(host.App.MainPage); };
                if (host.App.MainPage != null)
                    host.Show(host.App.MainPage);
            });
            return host;
        }

        /// <summary>Closes the app: its alerts are no longer answered here.</summary>
        public void Stop()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }

        /// <summary>Runs a user's action (a tap, a click, typing) on the app's main thread.</summary>
        public void Run(Action action)
        {
            MainThread.Instance.Send(_ => action(), null);
        }

        void ShowAlert(Page page, AlertArguments alert)
        {
            lock (Alerts)
                Alerts.Add(alert.Title + ": " + alert.Message);
            bool answer = AlertAnswer || alert.Cancel == null;
            Console.WriteLine("ALERT " + alert.Title + ": " + alert.Message + " [" + alert.Accept
                + (alert.Cancel != null ? " / " + alert.Cancel : "") + "] -> " + (answer ? alert.Accept : alert.Cancel));
            alert.SetResult(answer);
        }

        void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            Console.WriteLine("PAGE " + page.GetType().Name);
            page.SendAppearing();
            if (page is SocialLogin socialLogin)
                SignIn(socialLogin);
        }

        /// <summary>The phone's own sign-in page for the account of the page's provider.</summary>
        static void SignIn(SocialLogin page)
        {
            var accounts = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")));
            if (page.SelLoginType == Helper.SocialMedia.Google)
            {
                Helper.LoginGoogleUser = accounts["Google"].ToObject<GoogleUserDetails>();
                page.Login_Complated(Helper.LoginGoogleUser);
            }
            else
            {
                Helper.LoginFacebookUser = accounts["Facebook"].ToObject<FaceBookUserDetail>();
                page.Login_Complated(Helper.LoginFacebookUser);
            }
        }

        public IReadOnlyList<Page> ModalStack
        {
            get { lock (modals) return modals.ToList(); }
        }

        /// <summary>The page showing, as Android's platform answers for a modal page.</summary>
        public IReadOnlyList<Page> NavigationStack
        {
            get { return Showing == null ? new List<Page>() : new List<Page> { Showing }; }
        }

        public Task PushModalAsync(Page page)
        {
            return PushModalAsync(page, true);
        }

        public Task PushModalAsync(Page page, bool animated)
        {
            var hidden = Showing;
            lock (modals)
                modals.Add(page);
            hidden?.SendDisappearing();
            Show(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            return PopModalAsync(true);
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            Page page;
            lock (modals)
            {
                page = modals[modals.Count - 1];
                modals.RemoveAt(modals.Count - 1);
            }
            page.SendDisappearing();
            Console.WriteLine("PAGE " + Showing.GetType().Name);
            Showing.SendAppearing();
            return Task.FromResult(page);
        }

        public Task PushAsync(Page page) { throw new NotSupportedException("The app navigates with modal pages only."); }
        public Task PushAsync(Page page, bool animated) { throw new NotSupportedException("The app navigates with modal pages only."); }
        public Task<Page> PopAsync() { throw new NotSupportedException("The app navigates with modal pages only."); }
        public Task<Page> PopAsync(bool animated) { throw new NotSupportedException("The app navigates with modal pages only."); }
        public Task PopToRootAsync() { throw new NotSupportedException("The app navigates with modal pages only."); }
        public Task PopToRootAsync(bool animated) { throw new NotSupportedException("The app navigates with modal pages only."); }
        public void InsertPageBefore(Page page, Page before) { throw new NotSupportedException("The app navigates with modal pages only."); }
        public void RemovePage(Page page) { throw new NotSupportedException("The app navigates with modal pages only."); }
    }

    /// <summary>
    /// The app's main thread: what it runs, and what the app's awaits continue with, runs on the
    /// thread pool one at a time, as on one thread; an exception that nothing catches is written
    /// out as the phone's crash report.
    /// </summary>
    class MainThread : SynchronizationContext
    {
        public static readonly MainThread Instance = new MainThread();

        public override void Post(SendOrPostCallback callback, object state)
        {
            ThreadPool.QueueUserWorkItem(_ => Send(callback, state));
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            lock (this)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Console.WriteLine("CRASH " + e);
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) { action(); }
        public Ticker CreateTicker() { return new NoTicker(); }
        public Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }
        public string GetHash(string input) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))); }
        public string GetMD5Hash(string input) { return GetHash(input); }
        public Color GetNamedColor(string name) { return Color.Default; }
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { return new HttpClient().GetStreamAsync(uri, cancellationToken); }
        public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException("No isolated storage on this phone."); }
        public void OpenUriAction(Uri uri) { Console.WriteLine("OPEN " + uri); }
        public void QuitApplication() { Console.WriteLine("QUIT"); }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) { return new SizeRequest(Size.Zero); }

        /// <summary>Android's sizes, in device-independent units.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () =>
            {
                do await Task.Delay(interval); while (callback());
            });
        }
    }

    /// <summary>Nothing is drawn, so animations have no frames to tick.</summary>
    class NoTicker : Ticker
    {
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() { return new ResourceDictionary(); }
    }

    /// <summary>The camera's QR scanner: the text of the code it sees, DALVANEX_SCAN; null when none is set, as a cancelled scan gives.</summary>
    class Camera : IQrCodeScanningService
    {
        public Task<string> ScanAsync() { return Task.FromResult(Environment.GetEnvironmentVariable("DALVANEX_SCAN")); }
    }
}
