/*
 * A minimal Singleton subclass with a public parameterless constructor.
 */
using Quarolia.Utilities;

namespace Quarolia.TestCodes
{
    public class TestSingleton : Singleton<TestSingleton>
    {
        public TestSingleton()
        {
        }
    }
}
