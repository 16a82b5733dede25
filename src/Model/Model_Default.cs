namespace Dalvanex.Model
{
    /// <summary>The envelope of every web-service answer.</summary>
    public class Model_Default
    {
        public bool Status { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
    }
}
