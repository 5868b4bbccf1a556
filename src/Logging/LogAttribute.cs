/*
 * Attribute holding one name string, set through its constructor.
 */
namespace Moonlit.Logging
{
    public class LogAttribute : Attribute
    {
        public LogAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
