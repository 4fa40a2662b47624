/*
 * Registers an AndroidX FileProvider under the app's ${applicationId}.fileProvider authority, not
 * exported but able to grant URI permissions, with shareable paths read from the
 * oasis_downloadable_file_provider_path XML resource.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;

namespace MelviTec.DroidXCore
{
    [MetaData("android.support.FILE_PROVIDER_PATHS", Resource = "@xml/oasis_downloadable_file_provider_path")]

    [ContentProvider(new string[] { "${applicationId}.fileProvider" }, Name = "xamarin.essentials.fileProvider", Exported = false, GrantUriPermissions = true)]
    public class OasisFileProvider : FileProvider
    {
        #region Constructors

        public OasisFileProvider()
        {
        }

        #endregion
    }
}
