/*
 * Holds one flag, AllowMultipleCredit, which is false unless it is set.
 */
namespace Dalvanex.Model
{
    public class Model_Scan_Layout
    {
        public bool AllowMultipleCredit { get; set; }
    }
}
