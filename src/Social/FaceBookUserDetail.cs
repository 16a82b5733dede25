/*
 * Holds a Facebook user's access token, display name and id.
 */
namespace Dalvanex.Social
{
    public class FaceBookUserDetail
    {
        public string AccessToken { get; set; }
        public string name { get; set; }
        public string id { get; set; }
    }
}
