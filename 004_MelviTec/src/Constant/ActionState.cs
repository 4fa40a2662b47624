/*
 * Named states for an assignment's recording, playback and asset download.
 */
namespace MelviTec.Constant
{
	public class ActionState
	{
		public enum AssignmentActionState
		{
			NoRecordAccess, 
			ReadyToRecord, 
			Recording, 
			ReadyToPlay, 
			Playing, 
			DownloadingAsset 
		}
	}
}
