/*
 * Declares the app's non-exported FileProvider with authority applicationId plus ".fileProvider".
 * It grants per-URI permissions and shares only the paths listed in the
 * oasis_downloadable_file_provider_path XML resource.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using MelviTec.BusinessModel;

namespace MelviTec.DroidCore
{
    [ContentProvider(
        new[] { "${applicationId}.fileProvider" },
        Exported = false,
        GrantUriPermissions = true,
        Name = "xamarin.essentials.fileProvider")]
    [MetaData("android.support.FILE_PROVIDER_PATHS",
        Resource = "@xml/oasis_downloadable_file_provider_path")]
    public class OasisFileProvider : FileProvider
    {

    }


}
