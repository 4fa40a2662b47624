/*
 * Holds what the PDF web view screen shows for one learning asset: the asset's name as title, the
 * asset itself, the viewing user and a fixed light grey background color.
 */
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class PDFWebViewModel
    {
        private const string c_viewBackgroundColor = "#E0E0E0";

        public string Title { get; private set; }
        public User CurrentUser { get; private set; }
        public LearningActivityAsset SelectedData { get; private set; }
        public string ViewBackgroundColor { get; private set; }

        public PDFWebViewModel(LearningActivityAsset aSelectedData, User aUser)
        {
            Title = aSelectedData.AssetName;
            SelectedData = aSelectedData;
            CurrentUser = aUser;
            ViewBackgroundColor = c_viewBackgroundColor;
        }
    }
}
