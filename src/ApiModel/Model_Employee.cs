namespace Dalvanex.ApiModel
{
    /// <summary>An employee record of a business, as ManageEmployee2 lists it and AddEmployee2 edits it.</summary>
    public class Model_Employee
    {
        public int Id { get; set; }
        public int EmployeeUserId { get; set; }
        public string EmployeeName { get; set; }
        public string BusinessName { get; set; }
        public int BusinessId { get; set; }
        public int RoleId { get; set; }
    }
}
