/*
 * Pager adapter that builds one full-screen image page for each entry of the parent activity's
 * image list. Each page reads the file's size first and then loads the bitmap, scaling it up to
 * fill the display when it is smaller than the screen along its longer side; a missing file shows
 * a default thumbnail instead. The page view itself is the key object the pager tracks, which is
 * why InstantiateItem adds it, DestroyItem removes it and IsViewFromObject compares by identity.
 */
using System;
using System.Collections.Generic;

using Android.OS;
using Android.Runtime;
using AndroidX.ViewPager.Widget;
using Android.Views;
using Android.Widget;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;
using Android.Graphics;

namespace MelviTec.DroidXCore
{
    public class ImageModalAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private List<ImageModalViewModel.ImageMetadata> mDataset;
        private ImageModalView m_parentActivity;
        public ImageModalAdapter(ImageModalView aParentActivity)
        {
            m_parentActivity = aParentActivity;
            // The parent's ViewModel must be set and its image list loaded before construction;
            // Count and InstantiateItem use the list obtained here.
            mDataset = m_parentActivity.ViewModel.ImageList;
        }
        public override int Count
        {
            get
            {
                return mDataset.Count;
            }
        }

        public override Java.Lang.Object InstantiateItem(View container, int position)
        {
            ScaleImageView imageView = new ScaleImageView(m_parentActivity.BaseContext);
            imageView.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#000000"));

            ImageModalViewModel.ImageMetadata image = mDataset[position];
            string filePath = FileUtility.GetAbsoluteFilePath(image.RelativeFilePath);
            if (System.IO.File.Exists(filePath))
            {
                float resizedImageHeight = 0;
                float resizedImageWidth = 0;
                var imgOptions = new BitmapFactory.Options();
                // Bounds-only decode: fills OutWidth and OutHeight without allocating pixels.
                imgOptions.InJustDecodeBounds = true;                
                BitmapFactory.DecodeFile(filePath, imgOptions);

                bool shouldSizeAdjust;
                // Portrait images are fitted by height, landscape and square ones by width; only
                // images smaller than the display along that side are scaled.
                if (imgOptions.OutHeight > imgOptions.OutWidth)
                {
                    if (imgOptions.OutHeight < AndroidUtility.GetCurrentDisplaySize(m_parentActivity).HeightPixels)
                    {
                        resizedImageHeight = AndroidUtility.GetCurrentDisplaySize(m_parentActivity).HeightPixels - AndroidUtility.ConvertDpToPixels(m_parentActivity, 57); //subtract height of menu
                        // Width keeps the aspect ratio through float division: for a 400x800 image
                        // on a 1920 px high display, where 57 dp comes to 171 px, height is 1749
                        // and width is 1749 / 800 * 400 = 874.5, which is cut to 874 when scaled.
                        resizedImageWidth = resizedImageHeight / imgOptions.OutHeight * imgOptions.OutWidth;
                        shouldSizeAdjust = true;
                    }
                    else
                    {
                        shouldSizeAdjust = false;
                    }
                }
                else
                {
                    if (imgOptions.OutWidth < AndroidUtility.GetCurrentDisplaySize(m_parentActivity).WidthPixels)
                    {
                        resizedImageWidth = AndroidUtility.GetCurrentDisplaySize(m_parentActivity).WidthPixels;
                        // For an 800x600 image on a 1080 px wide display, height becomes 1080 /
                        // 800 * 600 = 810.
                        resizedImageHeight = resizedImageWidth / imgOptions.OutWidth * imgOptions.OutHeight;
                        shouldSizeAdjust = true;
                    }
                    else
                    {
                        shouldSizeAdjust = false;
                    }
                }

                Android.Graphics.Bitmap imageBitmap = null;
                if(shouldSizeAdjust)
                {
                    imageBitmap = BitmapFactory.DecodeFile(filePath);
                    // The full decode is replaced by a resized copy; filter false means no
                    // bilinear filtering is applied while scaling.
                    imageBitmap = Bitmap.CreateScaledBitmap(imageBitmap, (int)resizedImageWidth, (int)resizedImageHeight, false);
                }
                else
                {
                    imageBitmap = Android.Graphics.BitmapFactory.DecodeFile(filePath);
                }

                imageView.SetImageBitmap(imageBitmap);
            }
            else
            {
                imageView.SetImageResource(MelviTec.DroidXCore.Resource.Drawable.defaultactivitycover_thumbnail);
            }
            var viewPager = container.JavaCast<AndroidX.ViewPager.Widget.ViewPager>();
            viewPager.AddView(imageView);
            return imageView;
        }

        public override void DestroyItem(View container, int position, Java.Lang.Object obj)
        {
            var viewPager = container.JavaCast<AndroidX.ViewPager.Widget.ViewPager>();
            viewPager.RemoveView(obj as View);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object obj)
        {
            return view == obj;
        }
    }
}
