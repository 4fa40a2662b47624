using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Net = Android.Net;
using MelviTec.Constant;
using System.Runtime.CompilerServices;

namespace MelviTec.DroidXCore
{
    public static class AndroidUtility
    {
        /// <summary>
        /// Adds dp sizes to the usual pixel metrics. For example, 1080 px at a density of 3.0 gives
        /// 360 dp.
        /// </summary>
        public class OasisDisplayMetrics : DisplayMetrics
        {
            public float WidthInDp
            {
                get
                {
                    return WidthPixels / Density;
                }
            }

            public float HeightInDp
            {
                get
                {
                    return HeightPixels / Density;
                }
            }
        }

        /// <summary>
        /// Two overloads exist because an AppCompatActivity also matches the Activity overload. The
        /// AppCompatActivity one is chosen when both fit. The metrics come from the default display
        /// at the time of the call, so rotation changes them.
        /// </summary>
        public static OasisDisplayMetrics GetCurrentDisplaySize(this AppCompatActivity activity)
        {
            var displaymetrics = new OasisDisplayMetrics();
            activity.WindowManager.DefaultDisplay.GetMetrics(displaymetrics);
            return displaymetrics;
        }

        public static OasisDisplayMetrics GetCurrentDisplaySize(this Activity activity)
        {
            var displaymetrics = new OasisDisplayMetrics();
            activity.WindowManager.DefaultDisplay.GetMetrics(displaymetrics);
            return displaymetrics;
        }

        public static //  Convert one dp to one pixel for any display
            int ConvertDpToPixels(this AppCompatActivity activity, float dp)
        {
            return ConvertDpToPixels(activity.BaseContext, dp);
        }

        public static //  Convert one dp to one pixel for any display
            int ConvertDpToPixels(this View view, float dp)
        {
            return ConvertDpToPixels(view.Context, dp);
        }

        public static //  Convert one sp to one pixel for any display
            int ConvertSpToPixels(this AppCompatActivity activity, float sp)
        {
            return ConvertSpToPixels(activity.BaseContext, sp);
        }

        public static //  Convert one sp to one pixel for any display
            int ConvertSpToPixels(this View view, float sp)
        {
            return ConvertSpToPixels(view.Context, sp);
        }

        /// <summary>
        /// The float result is truncated, not rounded. For example, 10.5 dp at a density of 1.5 is
        /// 15.75 px and becomes 15.
        /// </summary>
        public static //  Convert one dp to one pixel for any display
            int ConvertDpToPixels(this Context context, float dp)
        {
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Sp also scales with the user's font size setting, so the result can differ from the dp
        /// result for the same number.
        /// </summary>
        public static //  Convert one sp to one pixel for any display
            int ConvertSpToPixels(this Context context, float sp)
        {
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Sp, sp, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// The string must start with '#' and have 6 (RGB, fully opaque) or 8 (ARGB, alpha first)
        /// hex digits. For example, "#80FF0000" gives alpha 128 and red 255. A null or empty string
        /// fails on the index before this check, and digits that are not hex make Convert throw a
        /// FormatException.
        /// </summary>
        public static Android.Graphics.Color ParseHexStringToColor(string ARGBString)
        {
            if (ARGBString[0] != '#')
            {
                throw new Exception("Invalid Color format");
            }

            var cString = ARGBString.Substring(1);
            if (cString.Length == 8)
            {
                return Android.Graphics.Color.Argb(
                    Convert.ToInt32(cString.Substring(0, 2), 16),
                    Convert.ToInt32(cString.Substring(2, 2), 16),
                    Convert.ToInt32(cString.Substring(4, 2), 16),
                    Convert.ToInt32(cString.Substring(6, 2), 16)
                );
            }

            if (cString.Length == 6)
            {
                return Android.Graphics.Color.Rgb(
                    Convert.ToInt32(cString.Substring(0, 2), 16),
                    Convert.ToInt32(cString.Substring(2, 2), 16),
                    Convert.ToInt32(cString.Substring(4, 2), 16)
                );
            }

            throw new Exception("Invalid Color format");
        }

        /// <summary>
        /// Checks the length again before handing off, so a bad string fails here with the same
        /// message.
        /// </summary>
        public static int ParseHexStringToIntColor(string ARGBString)
        {
            if (ARGBString[0] != '#')
            {
                throw new Exception("Invalid Color format");
            }

            var cString = ARGBString.Substring(1);
            if (cString.Length == 8 || cString.Length == 6)
            {
                return ParseHexStringToColor(ARGBString).ToArgb();
            }

            throw new Exception("Invalid Color format");
        }

        public static // Note: fromHtmlMode was depricated at 24 (most probably because a parameter can now accept the value directly but most sources did not say why it was depricated)
            //  https://stackoverflow.com/a/53681442
            ISpanned ConvertHTMLtoSpanned(string aHTML, FromHtmlOptions aHtmlOption)
        {
            // Null input gives an empty span instead of an exception.
            string html = aHTML == null ? "" : aHTML;
            // The flags overload of FromHtml exists from API 24 (N). Older devices use the
            // one-argument form, and aHtmlOption is ignored there.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                return Html.FromHtml(html, aHtmlOption);
            }
            else
            {
                return Html.FromHtml(html);
            }
        }

        // Note: https://stackoverflow.com/a/49102340
        private static AutoResetEvent m_uiThreadSyncEvent = new AutoResetEvent(false);
        private static object m_uiThreadSyncLocker = new object();

        /// <summary>
        /// On the main thread the action runs inline, because posting to the UI thread and then
        /// waiting from that same thread would deadlock. A background caller blocks until the UI
        /// thread has run the action.
        /// </summary>
        public static void RunOnUIThreadSynchronous(this Activity activity, System.Action action)
        {
            if (Android.OS.Looper.MainLooper.Thread == Java.Lang.Thread.CurrentThread())
            {
                action();
                return;
            }

            // Only one background caller at a time can post and wait. Without the lock, two
            // waiters could share one auto-reset signal, and one would wake up early.
            lock (m_uiThreadSyncLocker)
            {
                // Set is only called after action returns. If the action throws, the waiting
                // thread is never released.
                activity.RunOnUiThread(() => { action(); m_uiThreadSyncEvent.Set(); });

                m_uiThreadSyncEvent.WaitOne();
            }
        }

        public static // http://stackoverflow.com/a/11975235
            Activity GetActivity(this View view)
        {
            Context context = view.Context;
            // Walks down the ContextWrapper chain, for example through a theme wrapper, until it
            // finds the Activity. It returns null if the view's context is not backed by an
            // Activity.
            while (context is ContextWrapper)
            {
                if (context is Activity)
                {
                    return (Activity)context;
                }
                context = ((ContextWrapper)context).BaseContext;
            }
            return null;
        }

        public static // cffhttps://forums.xamarin.com/discussion/8299/xamarin-xamarin-android-app-lag-load-taking-screenshot-take-a-lot-of-space-ram-and-load-big-file
            Bitmap GenerateResizedImage(string aImagePath, int aTargetWidth, int aTargetHeight)
        {
            // First decode with inJustDecodeBounds=true to check dimensions
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // With InJustDecodeBounds set, only the size is read into OutWidth and OutHeight, and
            // no pixels are loaded.
            BitmapFactory.DecodeFile(aImagePath, options);

            // Calculate inSampleSize
            int resizedWidth = options.OutWidth;
            int resizedHeight = options.OutHeight;
            int sampleSize = 1;

            if (aTargetWidth > 0 && aTargetHeight > 0)
            {
                // Integer division picks the smaller ratio, so neither side ends up smaller than
                // the target. For example, 4000x3000 aimed at 1000x1000 gives min(4, 3) = 3. A
                // target larger than the image gives 0, which the decoder treats as 1.
                sampleSize = Math.Min(resizedWidth / aTargetWidth, resizedHeight / aTargetHeight);
            }

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;
            options.InSampleSize = sampleSize;

            return BitmapFactory.DecodeFile(aImagePath, options);
        }

        public static class BitmapUtility
        {
            public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
            {
                // source: https://developer.android.com/topic/performance/graphics/load-bitmap#java

                // Raw height and width of image
                float height = options.OutHeight;
                float width = options.OutWidth;
                int inSampleSize = 1;

                // Starts from half the image size and keeps doubling while both halves divided by
                // the sample size still reach the request. For example, 4000x3000 at 500x500 gives
                // 2, then 4, then 8: 1500/8 = 187 is below 500, so the loop stops at 8.
                if (height > reqHeight || width > reqWidth)
                {
                    // Calculate ratios of height and width to requested height and width
                    var heightRatio = (int)(height / 2);
                    var widthRatio = (int)(width / 2);

                    // Choose the smallest ratio as inSampleSize value, this will guarantee
                    // a final image with both dimensions larger than or equal to the
                    // requested height and width.
                    while ((heightRatio / inSampleSize) >= reqHeight && (widthRatio / inSampleSize) >= reqWidth)
                    {
                        inSampleSize *= 2;
                    }
                }

                return inSampleSize;
            }

            public static async Task<BitmapFactory.Options> GetBitmapSizeOptionsFromImageAsync(string imagePath)
            {
                // source: https://developer.android.com/topic/performance/graphics/load-bitmap#java

                // First decode with inJustDecodeBounds = true to check dimensions
                var options = new BitmapFactory.Options { InJustDecodeBounds = true };
                // The first decode only reads bounds, so the returned options carry the size and
                // no bitmap.
                await BitmapFactory.DecodeFileAsync(imagePath, options).ConfigureAwait(false);

                return options;
            }
            /// <summary>
            /// First, decodes the bitmap's dimension/size only (rather than the actual image),  
            /// Then sets the scale amount of the image depending on the imageView's target height and width.
            /// Note: This will degrade the quality of the image for the sake of memory/performance saving
            /// </summary>
            /// <returns>A scale-downed image of type Bitmap ready for display</returns>
            /// <param name="imagePath">Image path of the image (autoconverted to a stream)</param>
            /// <param name="targetWidth">Width of the imageview target to display the image</param>
            /// <param name="targetHeight">Height of the imageview target to display the image.</param>
            public static async Task<Bitmap> LoadScaledDownBitmapForDisplayAsync(string imagePath, int targetWidth, int targetHeight)
            {
                // source: https://developer.android.com/topic/performance/graphics/load-bitmap#java

                // Get all size from the image in the form of BitmapFactory.Options and calculat the inSampleSize value
                var options = await GetBitmapSizeOptionsFromImageAsync(imagePath).ConfigureAwait(false);

                // Calculate inSampleSize
                options.InSampleSize = CalculateInSampleSize(options, targetWidth, targetHeight);

                // Decode bitmap with inSampleSize set
                options.InJustDecodeBounds = false;
                return await BitmapFactory.DecodeFileAsync(imagePath, options).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only works for a BitmapDrawable. Any other Drawable type makes the cast throw. The
        /// scaled drawable is built without Resources, so it doesn't take the screen density.
        /// </summary>
        public static Drawable Resize(this Drawable image, int width, int height)
        {
            return new BitmapDrawable(Bitmap.CreateScaledBitmap(((BitmapDrawable)image).Bitmap, width, height, false));
        }

        /// <summary>
        /// Scales by changing the bitmap's Density rather than its pixels. It fits within whichever
        /// of width and height are positive, and keeps the scale at 1 if neither is.
        /// </summary>
        public static Drawable ScaleBitmapToScreenDensity(this Context context, Drawable image, int width, int height)
        {
            Bitmap bitmap = ((BitmapDrawable)image).Bitmap;
            double scaleWidth = -1;
            double scaleHeigth = -1;
            double scaleFinal = 1;

            if (width > 0)
            {
                scaleWidth = ((double)width) / bitmap.Width;
            }
            if (height > 0)
            {
                scaleHeigth = ((double)height) / bitmap.Height;
            }

            if (scaleWidth > 0 && scaleHeigth > 0)
            {
                scaleFinal = Math.Min(scaleWidth, scaleHeigth);
            }
            else if (scaleWidth > 0)
            {
                scaleFinal = scaleWidth;
            }
            else if (scaleHeigth > 0)
            {
                scaleFinal = scaleHeigth;
            }

            // Lowering the density makes the bitmap draw larger. For example, 480 dpi with a scale
            // of 2 gives 240. This changes the Density of the source bitmap that the drawable
            // passed in also uses.
            bitmap.Density = (int)((int)context.Resources.DisplayMetrics.DensityDpi / scaleFinal);
            return new BitmapDrawable(context.Resources, bitmap);
        }

        public static Bitmap GenerateResizedImageResource(Resources aResources, int aResourceID, int aTargetWidth, int aTargetHeight)
        {
            // First decode with inJustDecodeBounds=true to check dimensions
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeResource(aResources, aResourceID, options);

            // Calculate inSampleSize
            int resizedWidth = options.OutWidth;
            int resizedHeight = options.OutHeight;
            int sampleSize = 1;

            if (aTargetWidth > 0 && aTargetHeight > 0)
            {
                sampleSize = Math.Min(resizedWidth / aTargetWidth, resizedHeight / aTargetHeight);
            }

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;
            options.InSampleSize = sampleSize;

            return BitmapFactory.DecodeResource(aResources, aResourceID, options);
        }

        private static int m_idCounter = 0;

        /// <summary>
        /// Thread-safe and starts at 1. Values are unique only within one process run.
        /// </summary>
        public static int GenerateUniqueIdInteger()
        {
            return System.Threading.Interlocked.Increment(ref m_idCounter);
        }

        static Toast m_toast;
        static System.Timers.Timer timer = null;
        /// <summary>
        /// A single Long toast lasts about 3.5 s, so it is shown again every 3.4 s to keep it on
        /// screen until CloseToast is called. A new call replaces the stored toast, and the running
        /// timer picks it up.
        /// </summary>
        public static void ShowToastIndeterminate(Context aActivityContext, string aMessage)
        {
            m_toast = Toast.MakeText(aActivityContext, aMessage, ToastLength.Long);

            if (timer != null)
            {
                timer.Stop();
            }

            Utility.InvokeOnMainThread(new Action(() => m_toast.Show()));

            timer = new System.Timers.Timer(3400);
            timer.AutoReset = true;
            // The timer fires on a thread-pool thread, not the main thread.
            timer.Elapsed += (sender, e) => m_toast.Show();
            timer.Start();
        }

        public static void CloseToast()
        {
            if (m_toast != null)
            {
                Utility.InvokeOnMainThread(new Action(() => m_toast.Cancel()));
            }
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }

        public static void ShowToastLong(Context aActivityContext, string aMessage)
        {
            Utility.InvokeOnMainThread(new Action(() => Toast.MakeText(aActivityContext, aMessage, ToastLength.Long).Show()));
        }

        public static void LaunchMarketToReview()
        {

            Net.Uri uri = Android.Net.Uri.Parse("market://details?id=" + Android.App.Application.Context.PackageName);
            Intent goToMarket = new Intent(Intent.ActionView, uri);

            // NewTask is needed when starting from a context that may not be an activity.
            // NoHistory keeps the store screen out of the back stack.
            goToMarket.AddFlags(ActivityFlags.NewTask);
            goToMarket.AddFlags(ActivityFlags.MultipleTask);
            goToMarket.AddFlags(ActivityFlags.NoHistory);

            // this "to market" intent is used by Android's 'Apps & games' bulletin message

            try
            {
                AppDelegateBase.CurrentActivity.StartActivity(goToMarket);
            }
            catch (ActivityNotFoundException e)
            {
                Console.WriteLine(e.Message + " PlayStore Not Found");
                AppDelegateBase.CurrentActivity.StartActivity(new Intent(Intent.ActionView,
                                                                         Android.Net.Uri.Parse("http://play.google.com" +
                                                                         "/store/apps/details?id=" + Android.App.Application.Context.PackageName)));
            }
        }
    }
}
