using System;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Media;
using Android.OS;
using Android.Gms.Common;
using Android.Runtime;
using Android.Util;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Widget;
using System.Timers;

namespace MelviTec.DroidCore
{
	public static class AndroidUtility
	{
		/// <summary>
		/// Extension to the DisplayMetrics class to provide additional helpful properties
		/// </summary>
		public class OasisDisplayMetrics : DisplayMetrics
		{
			public float WidthInDp
			{
				get
				{
					// Density is pixels per dp, so 1080 px at density 3.0 gives 360 dp.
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

		public static OasisDisplayMetrics GetCurrentDisplaySize(this AppCompatActivity activity)
		{
			OasisDisplayMetrics metrics = new OasisDisplayMetrics();
			activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
			return metrics;
		}

		public static OasisDisplayMetrics GetCurrentDisplaySize(this Activity activity)
		{
			OasisDisplayMetrics metrics = new OasisDisplayMetrics();
			activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
			return metrics;
		}

		public static int ConvertDpToPixels(this AppCompatActivity activity, float dp)
		{
			return ConvertDpToPixels(activity.BaseContext, dp);
		}

		public static int ConvertDpToPixels(this View view, float dp)
		{
			return ConvertDpToPixels(view.Context, dp);
		}

		public static int ConvertSpToPixels(this AppCompatActivity activity, float sp)
		{
			return ConvertSpToPixels(activity.BaseContext, sp);
		}

		public static int ConvertSpToPixels(this View view, float sp)
		{
			return ConvertSpToPixels(view.Context, sp);
		}

		//convert a value in dips to the number of device display pixels for the 
		//supplied contexet's Resources' DisplayMetrics
		public static int ConvertDpToPixels(this Android.Content.Context context, float dp)
		{
			// The result is cast to int, so fractions are dropped: 10 dp at density 1.5 gives 15,
			// and 1 dp at 0.75 gives 0.
			return (int)TypedValue.ApplyDimension(
				ComplexUnitType.Dip,
				dp,
				context.Resources.DisplayMetrics);
		}

		//convert a value in scaleble pixels to the number of device display pixels for 
		//the supplied contexet's Resources' DisplayMetrics
		public static int ConvertSpToPixels(this Android.Content.Context context, float sp)
		{
			return (int)TypedValue.ApplyDimension(
				ComplexUnitType.Sp,
				sp,
				context.Resources.DisplayMetrics);
		}

		/// <summary>
		/// Accepts only "#AARRGGBB" or "#RRGGBB". A non-hex digit throws FormatException, and an
		/// empty string throws on the index.
		/// </summary>
		public static Android.Graphics.Color ParseHexStringToColor(string ARGBString)
		{
			// Make sure the string passed in is a valid Android Color format
			if (ARGBString[0] != '#')
			{
				throw new Exception("Invalid Color format");
			}

			string argb = ARGBString.Substring(1); // Remove the '#' char

			if (argb.Length == 8)
			{
				return Color.Argb(
					Convert.ToInt32(argb.Substring(0, 2), 16), // Alpha
					Convert.ToInt32(argb.Substring(2, 2), 16), // Red
					Convert.ToInt32(argb.Substring(4, 2), 16), // Green
					Convert.ToInt32(argb.Substring(6, 2), 16)  // Blue
				);
			}
			else if (argb.Length == 6)
			{
				return Color.Rgb(
					Convert.ToInt32(argb.Substring(0, 2), 16), // Red
					Convert.ToInt32(argb.Substring(2, 2), 16), // Green
					Convert.ToInt32(argb.Substring(4, 2), 16)  // Blue
				);
			}
			else
			{
				throw new Exception("Invalid Color format");
			}
		}

		public static int ParseHexStringToIntColor(string ARGBString)
		{
			// Make sure the string passed in is a valid Android Color format
			if (ARGBString[0] != '#')
			{
				throw new Exception("Invalid Color format");
			}

			string argb = ARGBString.Substring(1); // Remove the '#' char

			if ((argb.Length == 8) || (argb.Length == 6))
			{
				// Both length checks are repeated here only to throw before parsing; all the real
				// parsing is done in ParseHexStringToColor.
				return ParseHexStringToColor(ARGBString).ToArgb();
			}
			else
			{
				throw new Exception("Invalid Color format");
			}
		}

		public static ISpanned ConvertHTMLtoSpanned(string aHTML, [GeneratedEnum] FromHtmlOptions aHtmlOption)
		{
			if (aHTML == null)
			{
				aHTML = "";
			}

			// The overload that takes flags exists only from API 24 (N); older devices use the
			// single-argument form and ignore aHtmlOption.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.N)
			{
				return Html.FromHtml(aHTML, aHtmlOption);
			}
			else
			{
				return Html.FromHtml(aHTML);
			}
		}

		private static AutoResetEvent m_uiThreadSyncEvent = new AutoResetEvent(false);
		private static object m_uiThreadSyncLocker = new object();

		public static void RunOnUIThreadSynchronous(this Activity activity, Action action)
		{
			// When already on the main thread the action runs inline, because posting it and then
			// waiting would deadlock.
			if (Looper.MainLooper.Thread == Java.Lang.Thread.CurrentThread())
			{
				action();
			}
			else
			{
				// The lock lets only one caller at a time use the shared event, so each Set wakes
				// the thread that posted that action.
				lock (m_uiThreadSyncLocker)
				{
					activity.RunOnUiThread(() =>
					{
						// If the action throws, Set is never reached and the caller stays blocked
						// on WaitOne.
						action();
						//action flag to return the control back to caller thread
						m_uiThreadSyncEvent.Set();
					});
					//wait till UI thread processing the action
					m_uiThreadSyncEvent.WaitOne();
				}
			}
		}

		public static Activity GetActivity(this View view)
		{
			var context = view.Context;
			// Unwraps ContextWrapper layers until an Activity is found; returns null when the
			// chain ends without one.
			while (context is ContextWrapper)
			{
				if (context is Activity)
					return (Activity)context;

				context = ((ContextWrapper)context).BaseContext;
			}

			return null;
		}

		// To avoid converting an image in memory with a size larger than what we need when we are reading files in, as the full-size image
		// could take several megabytes of memory and cause an out of memory error before we have a chance to resize it.
		public static Android.Graphics.Bitmap GenerateResizedImage(string aImagePath, int aTargetWidth, int aTargetHeight)
		{
			Android.Graphics.BitmapFactory.Options lOptions = new Android.Graphics.BitmapFactory.Options();

			//inJustDecodeBounds = true <-- will not load the bitmap into memory
			lOptions.InJustDecodeBounds = true;

			// This first decode only fills OutWidth and OutHeight and returns no bitmap.
			Android.Graphics.BitmapFactory.DecodeFile(aImagePath, lOptions);

			// Raw height and width of image
			int lDecodedHeight = lOptions.OutWidth;
			int lDecodedWidth = lOptions.OutHeight;

			int lScaleFactor = 1;

			if ((aTargetWidth > 0) && (aTargetHeight > 0))
			{
				// Find the correct scale value. It should be the power of 2.
				lScaleFactor = Math.Min(lDecodedHeight / aTargetWidth, lDecodedWidth / aTargetHeight);
			}

			// Decode the image file into a Bitmap sized to fill the View
			lOptions.InJustDecodeBounds = false;
			// The decoder uses sample sizes rounded down to a power of two, so 3 behaves as 2.
			lOptions.InSampleSize = lScaleFactor;

			return Android.Graphics.BitmapFactory.DecodeFile(aImagePath, lOptions);
		}

		// To avoid converting an image in memory with a size larger than what we need when we are reading files in, as the full-size image
		// could take several megabytes of memory and cause an out of memory error before we have a chance to resize it.
		public static Android.Graphics.Bitmap GenerateResizedImageResource(Android.Content.Res.Resources aResources, int aResourceID, int aTargetWidth, int aTargetHeight)
		{
			Android.Graphics.BitmapFactory.Options lOptions = new Android.Graphics.BitmapFactory.Options();

			//inJustDecodeBounds = true <-- will not load the bitmap into memory
			lOptions.InJustDecodeBounds = true;

			Android.Graphics.BitmapFactory.DecodeResource(aResources, aResourceID, lOptions);

			// Raw height and width of image
			int lDecodedHeight = lOptions.OutWidth;
			int lDecodedWidth = lOptions.OutHeight;

			int lScaleFactor = 1;

			if ((aTargetWidth > 0) && (aTargetHeight > 0))
			{
				// Find the correct scale value. It should be the power of 2.
				lScaleFactor = Math.Min(lDecodedHeight / aTargetWidth, lDecodedWidth / aTargetHeight);
			}

			// Decode the image file into a Bitmap sized to fill the View
			lOptions.InJustDecodeBounds = false;
			lOptions.InSampleSize = lScaleFactor;

			return Android.Graphics.BitmapFactory.DecodeResource(aResources, aResourceID, lOptions);
		}

		public static Drawable Resize(this Drawable image, int width, int height)
		{
			// The cast throws if the drawable is not a BitmapDrawable.
			Bitmap b = ((BitmapDrawable)image).Bitmap;
			Bitmap bitmapResized = Bitmap.CreateScaledBitmap(b, width, height, false);
			return new BitmapDrawable(bitmapResized);
		}

		public static Drawable ScaleBitmapToScreenDensity(this Context context, Drawable image, int width, int height)
		{
			Bitmap b = ((BitmapDrawable)image).Bitmap;

			// Scale the Drawable
			// The width and height scale factors would be calculated separately if we need to preserve aspect ratio when neither the width,
			// nor height is specified as -1 (meaning we need to adjust the un-normalized width or height to preserve the image aspect ratio)
			double widthScaleFactor = -1;
			double heightScaleFactor = -1;

			double aspectRatioScaleFactor = 1.0;

			if (width > 0)
			{
				widthScaleFactor = (double)width / (double)b.Width;
			}

			if (height > 0)
			{
				heightScaleFactor = (double)height / (double)b.Height;
			}

			// If both width and height have been specified, the aspect ratio scale factor is the minimum of the two scale factors to ensure that
			// the image is un-stretched and contained within the specified width, height dimensions. Otherwise, it is the specific scale factor
			// which has been specified.
			if ((widthScaleFactor > 0) && (heightScaleFactor > 0))
			{
				aspectRatioScaleFactor = Math.Min(widthScaleFactor, heightScaleFactor);
			}
			else if (widthScaleFactor > 0)
			{
				aspectRatioScaleFactor = widthScaleFactor;
			}
			else if (heightScaleFactor > 0)
			{
				aspectRatioScaleFactor = heightScaleFactor;
			}

			// Lowering the bitmap density makes it draw larger. At 480 dpi with factor 2.0, the
			// density becomes 240 and the image draws at twice its size.
			b.Density = (int)((int)context.Resources.DisplayMetrics.DensityDpi / aspectRatioScaleFactor);

			return new BitmapDrawable(context.Resources, b);
		}


		//A single counter will be shared by all the threads
		private static int m_idCounter = 0;

		//Generate a unique number(System wide) - .NET
		public static int GenerateUniqueIdInteger()
		{
			//returns an Id no matter how many concurrent threads are running.
			var id = Interlocked.Increment(ref m_idCounter);

			return id;
		}


		public static class BitmapUtility
		{
			public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
			{
				// Raw height and width of image
				float height = options.OutHeight;
				float width = options.OutWidth;

				var inSampleSize = 1;

				if (height > reqHeight || width > reqWidth)
				{
					// Calculate ratios of height and width to requested height and width
					var heightRatio = (int)(height / 2);
					var widthRatio = (int)(width / 2);

					// Choose the smallest ratio as inSampleSize value, this will guarantee
					// a final image with both dimensions larger than or equal to the
					// requested height and width.
					while (heightRatio / inSampleSize >= reqHeight
					       && widthRatio / inSampleSize >= reqWidth)
					{
						inSampleSize *= 2;
					}
				}

				return inSampleSize;
			}

			public static async Task<BitmapFactory.Options> GetBitmapSizeOptionsFromImageAsync(string imagePath)
			{
				BitmapFactory.Options decodingOptions = new BitmapFactory.Options
				{
					InJustDecodeBounds = true
				};

				// Only the bounds are decoded here; the options object carries OutWidth and
				// OutHeight back to the caller.
				await BitmapFactory.DecodeFileAsync(imagePath, decodingOptions).ConfigureAwait(false);

				return decodingOptions;
			}

			public static async Task<Bitmap> LoadScaledDownBitmapForDisplayAsync(string imagePath, int targetWidth, int targetHeight)
			{
				var decodingOptions = await GetBitmapSizeOptionsFromImageAsync(imagePath).ConfigureAwait(false);
				decodingOptions.InSampleSize = CalculateInSampleSize(decodingOptions, targetWidth, targetHeight);
				decodingOptions.InJustDecodeBounds = false;

				return await BitmapFactory.DecodeFileAsync(imagePath, decodingOptions).ConfigureAwait(false);
			}
		}

		public static void ShowToastIndeterminate(Context aActivityContext, String aMessage)
		{
			// One shared toast and timer: a new call replaces the previous message, and only the
			// newest toast keeps being reshown.
			m_toast = Toast.MakeText(aActivityContext, aMessage, ToastLength.Long);
			if (timer != null)
			{
				timer.Stop();
			}
			Utility.InvokeOnMainThread(() => { m_toast.Show(); });
			// The toast is shown again every 3400 ms, a little under the long-toast duration, so
			// it appears to stay up until CloseToast is called.
			timer = new System.Timers.Timer(3400);
			timer.AutoReset = true;
			// Elapsed fires on a thread-pool thread, and Show is called there directly, not
			// through InvokeOnMainThread.
			timer.Elapsed += delegate (object sender, ElapsedEventArgs e) { m_toast.Show(); };
			timer.Start();
		}

		private static Toast m_toast;

		public static void CloseToast()
		{
			if (m_toast != null)
			{
				Utility.InvokeOnMainThread(() => { m_toast.Cancel(); });
			}
			if (timer != null)
			{
				timer.Stop();
				timer = null;
			}
		}
		private static System.Timers.Timer timer;

		public static void ShowToastLong(Context aActivityContext, String aMessage)
		{
			Utility.InvokeOnMainThread(() => { Toast.MakeText(aActivityContext, aMessage, ToastLength.Long).Show(); });
		}

		public static void LaunchMarketToReview()
		{
			// The market scheme opens the store app. When no activity handles it, the catch falls
			// back to the web listing.
			Android.Net.Uri uri = Android.Net.Uri.Parse("market://details?id=" + Android.App.Application.Context.PackageName);
			Intent goMarket = new Intent(Intent.ActionView, uri);

			// https://developer.android.com/guide/components/activities/recents.html#Behavior
			goMarket.AddFlags(ActivityFlags.NewDocument);
			goMarket.AddFlags(ActivityFlags.MultipleTask);
			goMarket.AddFlags(ActivityFlags.NoHistory);

			try
			{
				AppDelegateBase.CurrentActivity.StartActivity(goMarket);
			}
			catch (ActivityNotFoundException e)
			{
				Console.WriteLine(e.Message + " PlayStore Not Found");
				AppDelegateBase.CurrentActivity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + Android.App.Application.Context.PackageName)));
			}
		}
	}
}
