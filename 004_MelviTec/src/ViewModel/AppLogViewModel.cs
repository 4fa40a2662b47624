/*
 * Supplies the fixed title for the application log screen.
 */
namespace MelviTec.ViewModel
{
    public class AppLogViewModel
    {
        public string Title { get; private set; }

        public AppLogViewModel()
        {
            Title = "Application Log";
        }
    }
}
