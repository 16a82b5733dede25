/*
 * Holds an integer Id and a string Name, with nothing else.
 */
namespace Dalvanex.Model
{
    public class Model_StateList
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
