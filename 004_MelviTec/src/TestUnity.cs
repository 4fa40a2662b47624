/*
 * Declares a class with a private property typed by its nested interface.
 */
namespace MelviTec
{
    public class TestUnity
    {

        private ITestUnity InterfaceObj { get; set; }

        public interface ITestUnity
        {
            void Hello();
        }

        public TestUnity() { }

    }
}
