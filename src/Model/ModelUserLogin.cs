namespace Dalvanex.Model
{
    /// <summary>The signed-in user, as the web service answers it and as the "userinfo" file stores it.</summary>
    public class ModelUserLogin
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string CityName { get; set; }
        public string StateName { get; set; }
        public bool Confirmed { get; set; }
        public string Token { get; set; }
    }
}
