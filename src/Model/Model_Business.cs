namespace Dalvanex.Model
{
    /// <summary>A business in the lists of ManageEmployees, MyBussiness and AddEmployee2.</summary>
    public class Model_Business
    {
        public int Id { get; set; }
        public string BusinessName { get; set; }
    }
}
