using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    /// <summary>
    /// Tracks one document in the activity's main asset list together with its neighbours, so the
    /// modal can page back and forth.
    /// </summary>
    public class DocumentDetailModalViewModel
    {

        /// <summary>
        /// Source View Model
        /// </summary>
        private ActivityDocumentListViewModel m_currentActivityDocumentListViewModel;

        /// <summary>
        /// Current Asset
        /// </summary>
        private LearningActivityAsset m_currentLearningActivityAsset;

        /// <summary>
        /// Previous Asset
        /// </summary>
        private LearningActivityAsset m_previousLearningActivityAsset;

        /// <summary>
        /// Next Asset
        /// </summary>
        private LearningActivityAsset m_nextLearningActivityAsset;

        /// <summary>
        /// The current learning activity asset ID.
        /// </summary>
        private int m_currentLearningActivityAssetID;

        /// <summary>
        /// The m_current learning activity asset index.
        /// </summary>
        private int m_currentLearningActivityAssetIndex;

        #region Properties

        /// <summary>
        /// Gets or sets the index of the current learning activity asset.
        /// </summary>
        /// <value>The index of the current learning activity asset.</value>
        public int CurrentLearningActivityAssetIndex
        {
            get
            {
                return m_currentLearningActivityAssetIndex;
            }
            set
            {
                // Setting the index at once reloads current, previous and next from the list, so
                // the three always follow the index.
                m_currentLearningActivityAssetIndex = value;
                LoadAssetDetailData();
            }
        }

        /// <summary>
        /// Gets the previous learning activity asset.
        /// </summary>
        /// <value>The previous learning activity asset.</value>
        public LearningActivityAsset PreviousLearningActivityAsset
        {
            get
            {
                return m_previousLearningActivityAsset;
            }
        }

        /// <summary>
        /// Gets the next learning activity asset.
        /// </summary>
        /// <value>The next learning activity asset.</value>
        public LearningActivityAsset NextLearningActivityAsset
        {
            get
            {
                return m_nextLearningActivityAsset;
            }
        }

        /// <summary>
        /// Gets the current learning activity asset.
        /// </summary>
        /// <value>The current learning activity asset.</value>
        public LearningActivityAsset CurrentLearningActivityAsset
        {
            get
            {
                return m_currentLearningActivityAsset;
            }
        }

        /// <summary>
        /// Gets the current activity document list view model.
        /// </summary>
        /// <value>The current activity document list view model.</value>
        public ActivityDocumentListViewModel CurrentActivityDocumentListViewModel
        {
            get
            {
                return m_currentActivityDocumentListViewModel;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MelviTec.ViewModel.DocumentDetailModalViewModel"/> class.
        /// </summary>
        /// <param name="aCurrentActivityDocumentListViewModel">A current activity document list view model.</param>
        /// <param name="aCurrentLearningActivityAssetID">A current learning activity asset identifier.</param>
        public DocumentDetailModalViewModel(ActivityDocumentListViewModel aCurrentActivityDocumentListViewModel, int aCurrentLearningActivityAssetID)
        {
            m_currentActivityDocumentListViewModel = aCurrentActivityDocumentListViewModel;
            m_currentLearningActivityAssetID = aCurrentLearningActivityAssetID;
            int tempAssetIndex = 0;
            // Stays -1 if the given ID is not in the list; then current, previous and next all
            // remain null.
            m_currentLearningActivityAssetIndex = -1;
            foreach (LearningActivityAsset asset in m_currentActivityDocumentListViewModel.ActivityMainAssetList)
            {
                if (asset.LearningActivityAssetID == m_currentLearningActivityAssetID)
                {
                    m_currentLearningActivityAsset = asset;
                    m_currentLearningActivityAssetIndex = tempAssetIndex;
                    break;
                }
                ++tempAssetIndex;
            }
            if (m_currentLearningActivityAssetIndex != -1)
            {
                // The first item has no previous neighbour; for example, at index 0 of a 3-item
                // list only next is set, to item 1.
                if (m_currentLearningActivityAssetIndex != 0)
                {
                    m_previousLearningActivityAsset = m_currentActivityDocumentListViewModel.ActivityMainAssetList[m_currentLearningActivityAssetIndex - 1];
                }

                // The last item has no next neighbour; at index 2 of a 3-item list only previous
                // is set, to item 1.
                if (m_currentLearningActivityAssetIndex != (m_currentActivityDocumentListViewModel.ActivityMainAssetList.Count - 1))
                {
                    m_nextLearningActivityAsset = m_currentActivityDocumentListViewModel.ActivityMainAssetList[m_currentLearningActivityAssetIndex + 1];
                }
            }
        }

        /// <summary>
        /// Gets the index of the asset.
        /// </summary>
        /// <returns>The asset index.</returns>
        /// <param name="aLearningActivityAsset">A learning activity asset.</param>
        public int GetAssetIndex(LearningActivityAsset aLearningActivityAsset)
        {
            // Matches by asset ID rather than by reference, and returns -1 when the asset is not
            // in the list.
            return m_currentActivityDocumentListViewModel.ActivityMainAssetList.FindIndex(x => x.LearningActivityAssetID == aLearningActivityAsset.LearningActivityAssetID);
        }

        /// <summary>
        /// Loads the asset detail data.
        /// </summary>
        private void LoadAssetDetailData()
        {
            // An empty list clears all three, whatever index was set.
            if (m_currentActivityDocumentListViewModel.ActivityMainAssetList.Count > 0)
            {
                // Index 0 or below has no previous asset.
                if (m_currentLearningActivityAssetIndex > 0)
                {
                    m_previousLearningActivityAsset = m_currentActivityDocumentListViewModel.ActivityMainAssetList[m_currentLearningActivityAssetIndex - 1];
                }
                else
                {
                    m_previousLearningActivityAsset = null;
                }

                // A negative index clears the current asset; an index at or past Count is not
                // checked here and would make the list indexer throw.
                if (m_currentLearningActivityAssetIndex >= 0)
                {
                    m_currentLearningActivityAsset = m_currentActivityDocumentListViewModel.ActivityMainAssetList[m_currentLearningActivityAssetIndex];
                }
                else
                {
                    m_currentLearningActivityAsset = null;
                }

                // For index Count - 1 or higher there is no next asset; for example, index 4 in a
                // 5-item list leaves next null.
                if (m_currentLearningActivityAssetIndex < (m_currentActivityDocumentListViewModel.ActivityMainAssetList.Count - 1))
                {
                    m_nextLearningActivityAsset = m_currentActivityDocumentListViewModel.ActivityMainAssetList[m_currentLearningActivityAssetIndex + 1];
                }
                else
                {
                    m_nextLearningActivityAsset = null;
                }
            }
            else
            {
                m_previousLearningActivityAsset = null;
                m_currentLearningActivityAsset = null;
                m_nextLearningActivityAsset = null;
            }
        }
    }
}
