/*
 * Feeds a list of language entries to an Android list view, where each row shows a title and a
 * flag image loaded from a FlagIcon folder under FileUtility.MainBundleFolder. GetView reuses
 * convertView or inflates the cell layout, wraps the row's two views in a holder, and passes it to
 * updateView, which fills them from the list entry at that position. The constructor stores the
 * caller's list, and Count reads it on each call.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using System.IO;
using Android.Graphics;
using Path = System.IO.Path;

namespace MelviTec.DroidXCore
{
    public class LanguageSelectorAdapter : BaseAdapter
    {
        #region model class
        public class LanguageSelectorItem
        {
            public LanguageSelectorItem(string aTitle, string aURLIcon)
            {
                Title = aTitle;
                URLIcon = aURLIcon;
            }
            public string Title
            {
                get;
                private set;
            }
            public string URLIcon
            {
                get;
                private set;
            }
        }
        #endregion

        #region 标准Countent View
        public class LanguageContentViewHolder : Java.Lang.Object
        {
            public ImageView flagIconIV { get; set; }
            public TextView languageNameTV { get; set; }
        }

        /// <summary>
        /// Count and updateView both read this list, so its length bounds every position the view
        /// asks for.
        /// </summary>
        private List<LanguageSelectorItem> LanguageInfoList;
        #endregion

        #region Constructor
        public LanguageSelectorAdapter(List<LanguageSelectorItem> aLanguageInfoList)
        {
            LanguageInfoList = aLanguageInfoList;
        }
        #endregion
        public override int Count
        {
            get
            {
                return LanguageInfoList.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Rows are not exposed as Java objects; an entry is only reached through
            // LanguageInfoList by position.
            return null;
        }

        public override long GetItemId(int position)
        {
            // The id is the position itself, so row 3 has id 3.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View resultView = convertView;
            if (resultView == null)
            {
                // Passing false for attachToRoot leaves it to the list view to add the returned
                // row.
                resultView = AppDelegateBase.CurrentActivity.LayoutInflater.Inflate(Resource.Layout.LanguageSelectorCell, parent, false);
            }

            // A new holder is built on every call and is not stored on the view.
            var holder = new LanguageContentViewHolder();
            holder.flagIconIV = resultView.FindViewById<ImageView>(Resource.Id.course_chevron_right_iv);
            holder.languageNameTV = resultView.FindViewById<TextView>(Resource.Id.course_title_tv);
            updateView(position, holder);
            return resultView;
        }

        public void updateView(int position, LanguageContentViewHolder holder)
        {
            var languageItem = LanguageInfoList[position];

            holder.languageNameTV.Text = languageItem.Title;

            // For example, an icon name of en.png resolves to MainBundleFolder/FlagIcon/en.png.
            var iconFilePath = Path.Combine(Path.Combine(FileUtility.MainBundleFolder, "FlagIcon"), languageItem.URLIcon);

            // When the file is missing, the ImageView keeps its current image, which on a reused
            // convertView is the flag from an earlier row.
            if (File.Exists(iconFilePath))
            {
                Bitmap bitmap = BitmapFactory.DecodeFile(iconFilePath);
                holder.flagIconIV.SetImageBitmap(bitmap);
            }
        }
    }
}
