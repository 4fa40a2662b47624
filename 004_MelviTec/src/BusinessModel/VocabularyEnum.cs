namespace MelviTec.BusinessModel
{
    /// <summary>
    /// SCORM time limit actions by their CMI names, with the IDs of Constant.SCORMTimeLimitAction.
    /// </summary>
    public enum TimeLimitActionVocabulary
    {
        ExitWithMessage = Constant.SCORMTimeLimitAction.ExitMessage,
        ExitWithoutMessage = Constant.SCORMTimeLimitAction.ExitNoMessage,
        ContinueWithMessage = Constant.SCORMTimeLimitAction.ContinueMessage,
        ContinueWithoutMessage = Constant.SCORMTimeLimitAction.ContinueNoMessage
    }

    public static class Vocabulary
    {
        /// <summary>
        /// SCORM interaction types by their CMI names, with the IDs of
        /// Constant.SCORMInteractionType (1 to 8).
        /// </summary>
        public enum InteractionType
        {
            TrueOrFalse = Constant.SCORMInteractionType.TrueFalse,
            Choice = Constant.SCORMInteractionType.Choice,
            FillIn = Constant.SCORMInteractionType.FillIn,
            Matching = Constant.SCORMInteractionType.Matching,
            Performance = Constant.SCORMInteractionType.Performance,
            Sequencing = Constant.SCORMInteractionType.Sequencing,
            Likert = Constant.SCORMInteractionType.Likert,
            Numeric = Constant.SCORMInteractionType.Numeric
        }
    }

    /// <summary>
    /// Asset types whose AssetPath the sync keeps as a web address rather than a downloaded file.
    /// A plain external link is a Link asset and a link shown in an HTML frame an HTML asset;
    /// externally streamed video has no asset type in this client's table, so vStreamer is 0,
    /// which no row ID takes.
    /// </summary>
    public enum LearningActivityAssetTypeEnum
    {
        ExternalLinkURL = Constant.LearningActivityAssetType.Link,
        ExternalLinkURLHTMLIframe = Constant.LearningActivityAssetType.HTML,
        vStreamer = 0
    }

    /// <summary>
    /// Asset type of the media files that activity properties refer to. It has no asset type in
    /// this client's table, so it is 0, which no row ID takes.
    /// </summary>
    public enum LearningActivityAssetTypeKey
    {
        LearningActivityPropertyMediaFile = 0
    }
}
