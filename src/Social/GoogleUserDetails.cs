/*
 * Carries a Google user's access token together with profile data such as email, names, gender,
 * picture and whether the email is verified. It holds no logic.
 */
namespace Dalvanex.Social
{
    public  class GoogleUserDetails
    {
        public string AccessToken { get; set; }
        public string id { get; set; }
        public string email { get; set; }
        public string Gender { get; set; }
        public bool verified_email { get; set; }
        public string name { get; set; }
        public string given_name { get; set; }
        public string family_name { get; set; }
        public string link { get; set; }
        public string picture { get; set; }
    }
}
