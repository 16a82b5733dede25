/*
 * Static app-wide state and utilities: UI strings, the cached signed-in user, social login
 * details, the navigation mode, web header names and values, response key names, and endpoint
 * URLs. The file helpers read, write and delete text files in PCLStorage local storage, by default
 * in a "Temp" folder. getuserdetail deserializes the user JSON saved in the "userinfo" file there.
 */
using System;
using System.Threading.Tasks;
using PCLStorage;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;
using Dalvanex.Model;
using Dalvanex.Social;
using Dalvanex.PageStack;
using Dalvanex.ViewPage;

namespace Dalvanex.HelperModel
{
    public class Helper
    {
        // Titles
        public static string AppTitle = "Xamarin Demo";
        public static  string Ok = "Ok";
        public static  string Cancel = "Cancel";
        public static string NetworkError = "Network Error";
        public static string userinfo = "userinfo";
        /// <summary>
        /// Shared user cache. ProfileHeader fills it from the userinfo file when it is null.
        /// </summary>
        public static ModelUserLogin LoguserDetail;
        public static FaceBookUserDetail LoginFacebookUser { get; set; }
        public static GoogleUserDetails LoginGoogleUser { get; set; }
        public enum SocialMedia  { Google, Facebook, Twitter, Instagram };
        /// <summary>
        /// Numbering starts at 1, so CustomUser = 1, FaceBookUser = 2 and GoogleUser = 3.
        /// </summary>
        public enum SignUpTypeEnum { CustomUser = 1, FaceBookUser, GoogleUser };
        public static JournalEntriesViewModel EntryStackList { get; set; }
        /// <summary>
        /// Backing field for NavigationType, Normal until it is set.
        /// </summary>
        private static NavigationMode NavigationType_ = NavigationMode.Normal;

        public static NavigationMode NavigationType
        {
            get
            {
                return NavigationType_;
            }

            set
            {
                NavigationType_ = value;
            }
        }

        #region Save
        /// <summary>
        /// Creates Temp if it is absent, and replaces any file with the same name, so each save
        /// fully overwrites the earlier content.
        /// </summary>
        public async static Task CreateFileAsync(string FileName, string Data)
        {
            IFolder folder = await rootFolder.CreateFolderAsync("Temp", CreationCollisionOption.OpenIfExists);
            IFile file = await folder.CreateFileAsync(FileName, CreationCollisionOption.ReplaceExisting);
            await file.WriteAllTextAsync(Data);
        }
        /// <summary>
        /// Same as the Temp overload, but in the folder named by FolderName.
        /// </summary>
        public async static Task CreateFileAsync(string FolderName, string FileName, string Data)
        {
            IFolder folder = await rootFolder.CreateFolderAsync(FolderName, CreationCollisionOption.OpenIfExists);
            IFile file = await folder.CreateFileAsync(FileName, CreationCollisionOption.ReplaceExisting);
            await file.WriteAllTextAsync(Data);
        }
        #endregion

        #region Get

        /// <summary>
        /// Unlike the save methods, this creates nothing. The folder and the file must already
        /// exist.
        /// </summary>
        public async static Task<string> GetReadFileAsync(string FileName)
        {
            IFolder folder1 = await rootFolder.GetFolderAsync("Temp");
            IFile file = await folder1.GetFileAsync(FileName);
            return await file.ReadAllTextAsync();
        }
        public async static Task<string> GetReadFileAsync(string FolderName, string FileName)
        {
            IFolder folder1 = await rootFolder.GetFolderAsync(FolderName);
            IFile file = await folder1.GetFileAsync(FileName);
            return await file.ReadAllTextAsync();
        }

        #endregion

        #region Delete
        /// <summary>
        /// Like the read methods, this needs the folder and the file to exist already.
        /// </summary>
        public async static Task DeletefileAsync(string Filename)
        {
            IFolder folder = await rootFolder.GetFolderAsync("Temp");
            IFile file = await folder.GetFileAsync(Filename);
            await file.DeleteAsync();
        }
        public async static Task DeletefileAsync(string FolderName, string Filename)
        {
            IFolder folder = await rootFolder.GetFolderAsync(FolderName);
            IFile file = await folder.GetFileAsync(Filename);
            await file.DeleteAsync();
        }
        #endregion

        /// <summary>
        /// Root for every file helper: app-local storage, taken once when the type initializes.
        /// </summary>
        public static IFolder rootFolder = FileSystem.Current.LocalStorage;


        //DemoMobile Web Services Model

        #region WebService
        public static string SecurityKeyHeader = "SecurityKey";
        public static string VersionHeader = "Version";
        public static string AuthorizationHeader = "Authorization";
        public static string EncodeContentType = "application/x-www-form-urlencoded";
        public static bool SuccesStatus = true;
        public static string Token = "Token";


        #endregion
        #region Web Result

        /// <summary>
        /// JSON key names of a web response. WebResult holds the same names as constants.
        /// </summary>
        public static string StatusResponse = "Status";
        public static string StatusCodeResponse = "StatusCode";
        public static string MessageResponse = "Message";
        public static string ResultResponse = "Result";


        #endregion

        #region Key


        public static string SecurityKey = "YOUR_SECURITY_KEY";
        public static string Version = "V1";
        public static string Authorization = "YOUR_AUTHORIZATION_TOKEN";
        #endregion


                /// <summary>
                /// Reads Temp/userinfo and deserializes it into ModelUserLogin, so the file must
                /// exist before this is called.
                /// </summary>
                static public async Task<ModelUserLogin> getuserdetail()
                {
                        return JsonConvert.DeserializeObject<ModelUserLogin>(await GetReadFileAsync(userinfo));
                }
         /// <summary>
         /// Login state depends only on whether the named file exists in Temp, not on what it
         /// contains.
         /// </summary>
         public async static Task<bool> CheckuserLogin(string fileName)
        {
            return await Helper.CheckFileExist(fileName);
        }



        public async static Task<bool> CheckFileExist(string fileName)
        {
            // Creates Temp on first use, so the GetFolderAsync call below finds it even before any
            // file has been saved.
            if (await rootFolder.CheckExistsAsync("Temp") == ExistenceCheckResult.NotFound)
            {
                await rootFolder.CreateFolderAsync("Temp", CreationCollisionOption.ReplaceExisting);
            }
            var _folder = await rootFolder.GetFolderAsync("Temp");
            // Only FileExists counts. A missing entry, or a folder with that name, gives false.
            return await _folder.CheckExistsAsync(fileName) == ExistenceCheckResult.FileExists;
        }
        /// <summary>
        /// The base URL comes from DALVANEX_API_URL, or from the fixed address when that variable
        /// is unset. Static initializers run in textual order, so each endpoint below is built from
        /// this value once. Reassigning Ws_MainUrl later does not change them. The base must end
        /// with "/": "…/api/" + "user/login" gives "…/api/user/login".
        /// </summary>
        public static string Ws_MainUrl = Environment.GetEnvironmentVariable("DALVANEX_API_URL") ?? "http://192.168.1.21:9114/api/";
        public static string WSState_all = Ws_MainUrl + "state/all";
        public static string WS_login = Ws_MainUrl + "user/login";
        public static string WSFb_login = Ws_MainUrl + "facebook/login";
        public static string WSGoogle_login = Ws_MainUrl+ "google/login";
        public static string WS_reset_Password = Ws_MainUrl + "password/reset";
        public static string WS_profile_update = Ws_MainUrl + "profile/update";
        public static string WS_user_logout = Ws_MainUrl + "user/logout";
        public static string WS_userrole = Ws_MainUrl + "userrole";
        public static string WS_userrole_business = Ws_MainUrl + "userrole/business";
        public static string WS_mybusiness = Ws_MainUrl + "mybusiness/asadminormanager";
        public static string WS_mybusiness_Orderby = Ws_MainUrl + "mybusiness";
        public static string WS_Delete_MyBusiness = Ws_MainUrl + "business/delete";
        public static string WS_create_employee = Ws_MainUrl + "employee/create";
        public static string WS_update_employee = Ws_MainUrl + "employee/update";
        public static string WS_delete_employee = Ws_MainUrl + "employee/delete";
        public static string WS_joinbusiness_employee = Ws_MainUrl + "employee/joinbusiness";
        public static string WS_particularemployee_employee = Ws_MainUrl + "employee/particularemployee";
        public static string WS_ByuserIdandbusinessId_employee = Ws_MainUrl + "mybusiness/employee";
        /// <summary>
        /// Same URL as WS_joinbusiness_employee.
        /// </summary>
        public static string WS_Employee_joinbusiness = Ws_MainUrl + "employee/joinbusiness";
        public static string WS_loyalty_scan = Ws_MainUrl + "loyalty/scan";
        public static string WS_loyalty_submit= Ws_MainUrl + "loyalty/submit";
        public static string WS_verify_qrcode = Ws_MainUrl + "employee/verifyqrcode";

        #region LogCreation
        /// <summary>
        /// Every PrintLog overload and PrintDateTime has an empty body, so calls to them have no
        /// effect.
        /// </summary>
        public static  void PrintLog(object Message)
        {
        }
        public  static void PrintLog(object Message, string PageName)
        {
        }
        public static void PrintDateTime()
        {
        }
        public static void PrintLog(object Key, object Value)
        {
        }
        public static void PrintLog(object Message, string PageName, string Heading, object PlaceToCall)
        {
        }
        public static void PrintLog(object Message, string PlaceToCall, string Heading)
        {
        }
        #endregion
    }
}
