/*
 * Holds the path of the video for the video question modal and gives it a fixed black background
 * colour. Nothing changes after construction.
 */
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class VideoQuestionModalViewModel
    {
        public string VideoPath { get; private set; }

        public VideoQuestionModalViewModel(string aVideoPath)
        {
            this.VideoPath = aVideoPath;
        }

        public string BackgroundColor
        {
            get
            {
                return "#000000";
            }
        }
    }
}
