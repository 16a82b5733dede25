/*
 * Data holders: a role's name and numeric id, and WebResult's constant key names for web response
 * fields.
 */
namespace Dalvanex.HelperModel
{
    public class Model_UserRole
    {
        public string RoleName { get; set; }
        public int RoleId { get; set; }
    }

    public class WebResult
    {
        public const string Status = "Status";
        public const string StatusCode = "StatusCode";
        public const string Message = "Message";
        public const string Result = "Result";
    }

}
