/*
 * Supplies an image asset screen with the selected asset, the current user, a title taken from the
 * asset's name and a fixed background colour.
 */
namespace MelviTec.ViewModel
{
    public class ImageAssetViewModel
    {
        private const string c_viewBackgroundColor = "#E0E0E0";

        public string Title { get; private set; }
        public BusinessModel.User CurrentUser { get; private set; }
        public MelviTec.BusinessModel.LearningActivityAsset SelectedData { get; private set; }

        public string ViewBackgroundColor { get; private set; }

        /// <summary>
        /// The title is copied from AssetName once at construction.
        /// </summary>
        public ImageAssetViewModel(BusinessModel.LearningActivityAsset aSelectedData, BusinessModel.User aUser)
        {
            this.Title = aSelectedData.AssetName;
            this.SelectedData = aSelectedData;
            this.CurrentUser = aUser;
            this.ViewBackgroundColor = c_viewBackgroundColor;
        }
    }
}
