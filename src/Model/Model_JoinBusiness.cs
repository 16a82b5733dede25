/*
 * Holds one string, QRCode, with no other members or checks.
 */
namespace Dalvanex.Model
{
    public class Model_JoinBusiness
    {
        public string QRCode { get; set; }
    }
}
