/*
 * Returns the given name prefixed with "Hello, ".
 */
namespace Sample
{
    public static class Greeter
    {
        public static string Greet(string name)
        {
            return "Hello, " + name;
        }
    }
}
