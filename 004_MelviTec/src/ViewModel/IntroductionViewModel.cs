/*
 * Supplies the introduction screen's background and control overlay colour strings, copied from
 * fixed constants when constructed.
 */
namespace MelviTec.ViewModel
{
    public class IntroductionViewModel
    {
        private const string c_BackgroundColor = "#EDEDED";
        private const string c_ControlOverlayBackgroundColor = "#73FFFFFF";

        public string BackgroundColor { get; private set; }
        public string ControlOverlayBackgroundColor { get; private set; }

        public IntroductionViewModel()
        {
            this.BackgroundColor = c_BackgroundColor;
            this.ControlOverlayBackgroundColor = c_ControlOverlayBackgroundColor;
        }
    }
}
