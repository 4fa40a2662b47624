/*
 * Builds a card that shows a main text asset (a bold title and body text) above a two-column grid
 * of tappable thumbnails, one per supporting asset. The constructors build the fixed views once;
 * assigning SupportingAssetList then clears and rebuilds the grid, laying each cell out through
 * one ConstraintSet anchored to a 50% vertical guideline. Each cell's thumbnail is a resized
 * bitmap sized from CellWidth and CellHeight, so those two values must be set before the list is
 * assigned. A tap on a cell raises SupportingAssetClicked with that cell's asset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Java.Lang;
using MelviTec.BusinessModel;

namespace MelviTec.DroidXCore
{
    public class CustomTextAssetWithSupportingDocument : LinearLayout
    {
        #region Variables/Properties
        /// <summary>
        /// Cells currently in the grid, in the same order as SupportingAssetList; the layout code
        /// looks up earlier cells by index to anchor later ones.
        /// </summary>
        private List<SupportingPartContainer> m_supportingDocumentViewList;
        public List<SupportingPartContainer> SupportingDocumentViewList
        {
            get 
            { 
                return this.m_supportingDocumentViewList; 
            }
        }

        private Context m_context;
        private List<LearningActivityAsset> m_supportingAssetList;
        public List<LearningActivityAsset> SupportingAssetList 
        {
            get 
            { 
                return this.m_supportingAssetList; 
            } 
            // Assigning rebuilds the whole grid at once, so CellWidth and CellHeight must already
            // hold their final values. An empty list just clears the grid; the rebuild reads
            // Count, so the list must not be null.
            set 
            { 
                this.m_supportingAssetList = value;
                this.ConstructSupportingAssetView();
            }
        }

        /// <summary>
        /// Target pixel size passed to the image resizer for each thumbnail; it does not set the
        /// cell's on-screen size, which comes from the constraints.
        /// </summary>
        private int m_cellWidth;
        public int CellWidth
        {
            get
            {
                return this.m_cellWidth;
            }
            set
            {
                this.m_cellWidth = value;
            }
        }
        private int m_cellHeight;
        public int CellHeight
        {
            get
            {
                return this.m_cellHeight;
            }
            set
            {
                this.m_cellHeight = value;
            }
        }

        private LinearLayout m_rootContainerView;
        public LinearLayout RootContainerView { get { return this.m_rootContainerView; } }
        private TextView m_mainAssetTitleTV;
        public TextView MainAssetTitleTV { get { return this.m_mainAssetTitleTV; } }
        private TextView m_mainAssetContentTV;
        public TextView MainAssetContentTV { get { return this.m_mainAssetContentTV; } }
        private Guideline m_centerGuidelineSupportingDocumentContainer;
        private ConstraintLayout m_supportingDocumentContainer;
        public ConstraintLayout SupportingDocumentContainer { get { return this.m_supportingDocumentContainer; } }
        #endregion

        #region Constructor
        public CustomTextAssetWithSupportingDocument(Context context) : base(context)
        {
            this.ConstructMainAssetView(context);
        }

        public CustomTextAssetWithSupportingDocument(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.ConstructMainAssetView(context);
        }

        public CustomTextAssetWithSupportingDocument(Context context, IAttributeSet attrs, int defStyle): base(context, attrs, defStyle)
        { 
            this.ConstructMainAssetView(context);
        }
        #endregion

        #region View Construction
        /// <summary>
        /// Shared by all three constructors. It builds the fixed part of the view tree: root
        /// bordered container, title, body text, and the ConstraintLayout that holds the grid with
        /// its center guideline. It also creates the cell list, so the list is ready before any
        /// asset list is assigned.
        /// </summary>
        private void ConstructMainAssetView(Context context)
        {
            this.m_supportingDocumentViewList = new List<SupportingPartContainer>();
            m_context = context;

            this.Orientation = Orientation.Vertical;

            #region RootContainerView
            // Inner container carries the rounded blue border, 10dp of inner padding and 5dp of
            // outer margin; the title, body and grid all sit inside it.
            m_rootContainerView = new LinearLayout(this.m_context)
            {
                Id = View.GenerateViewId(),
                Orientation = Orientation.Vertical,
                Background = this.Resources.GetDrawable(Resource.Drawable.border_blue_rounded_corner)
            };
                m_rootContainerView.SetPadding(
                this.m_context.ConvertDpToPixels(10),
                this.m_context.ConvertDpToPixels(10),
                this.m_context.ConvertDpToPixels(10),
                this.m_context.ConvertDpToPixels(10));
                LinearLayout.LayoutParams rootContainerViewLayoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                rootContainerViewLayoutParams.SetMargins(
                    this.m_context.ConvertDpToPixels(5),
                    this.m_context.ConvertDpToPixels(5),
                    this.m_context.ConvertDpToPixels(5),
                    this.m_context.ConvertDpToPixels(5));
                this.m_rootContainerView.LayoutParameters = rootContainerViewLayoutParams;
                this.AddView(this.m_rootContainerView);
            #endregion

            #region Main Asset Content
            this.m_mainAssetTitleTV = new TextView(this.m_context)
            {
                Id = View.GenerateViewId(),
                TextAlignment = TextAlignment.TextStart
            };
                // Title is bold and capped at two lines.
                this.m_mainAssetTitleTV.SetMaxLines(2);
                this.m_mainAssetTitleTV.SetTypeface(this.m_mainAssetTitleTV.Typeface, Android.Graphics.TypefaceStyle.Bold);
                LinearLayout.LayoutParams mainAssetTitleTVLayoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                this.m_mainAssetTitleTV.LayoutParameters = mainAssetTitleTVLayoutParams;
                this.m_rootContainerView.AddView(this.m_mainAssetTitleTV);

            this.m_mainAssetContentTV = new TextView(this.m_context)
            {
                Id = View.GenerateViewId(),
                TextAlignment = TextAlignment.TextStart
            };
                LinearLayout.LayoutParams mainAssetContentTVLayoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                this.m_mainAssetContentTV.LayoutParameters = mainAssetContentTVLayoutParams;
                this.m_rootContainerView.AddView(this.m_mainAssetContentTV);
            #endregion
            #region SupportingDocumentContainer
            // Grid host; cells are added to it and positioned only by the ConstraintSet applied at
            // the end of ConstructSupportingAssetView.
            this.m_supportingDocumentContainer = new ConstraintLayout(m_context)
            {
                Id = View.GenerateViewId()
            };
                LinearLayout.LayoutParams supportingDocumentContainerLayoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                this.m_supportingDocumentContainer.LayoutParameters = supportingDocumentContainerLayoutParams;
                this.m_rootContainerView.AddView(this.m_supportingDocumentContainer);
            #region Center Guide
            // Vertical guideline at 50% of the container width, splitting it into the left and
            // right columns that every cell is constrained against.
            this.m_centerGuidelineSupportingDocumentContainer = new Guideline(this.m_context) 
            {
                Id = View.GenerateViewId()
            };
                ConstraintLayout.LayoutParams guidelineLayoutParams = new ConstraintLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
                {
                    Orientation = ConstraintLayout.LayoutParams.Vertical,
                    GuidePercent = 0.5f
                };
                this.m_centerGuidelineSupportingDocumentContainer.LayoutParameters = guidelineLayoutParams;
                this.m_supportingDocumentContainer.AddView(this.m_centerGuidelineSupportingDocumentContainer);
            #endregion
            #endregion
        }

        /// <summary>
        /// Raised on a cell tap with the LearningActivityAsset that cell was built from; the
        /// handler is checked for null, so no subscriber is needed.
        /// </summary>
        public event EventHandler<SupportingAssetClickedEventArgs> SupportingAssetClicked;

        /// <summary>
        /// Rebuilds the grid from m_supportingAssetList. Old cells are removed first, then each
        /// asset gets a new cell with its thumbnail and title, and all positions are collected in
        /// one ConstraintSet applied after the loop. Cell i goes in column i % 2 and row i / 2. For
        /// example, with four assets: 0 top-left, 1 top-right, 2 under 0, and 3 under 1.
        /// </summary>
        private void ConstructSupportingAssetView()
        {
            ConstraintSet supportingDocumentConstraintSet = new ConstraintSet();

            #region Clean up
            // Detach every previous cell before building new ones, or old and new cells would both
            // stay in the container and overlap.
            foreach(SupportingPartContainer supportingPartContainer in this.m_supportingDocumentViewList)
            {
                this.m_supportingDocumentContainer.RemoveView(supportingPartContainer);
            }
            this.m_supportingDocumentViewList.Clear();
            // Requests a garbage collection right after the old cells and their bitmaps have been
            // released from the view tree and the list.
            System.GC.Collect();
            #endregion

            for (int i = 0; i < this.m_supportingAssetList.Count; i++)
            {
                // Declared inside the loop, so each click lambda captures its own asset rather
                // than the last one.
                LearningActivityAsset _currentAsset = this.m_supportingAssetList[i];

                SupportingPartContainer _supportingPartContainer = new SupportingPartContainer(this.m_context);
                _supportingPartContainer.Click += (sender, e) => 
                {
                    if (this.SupportingAssetClicked != null)
                    {
                        this.SupportingAssetClicked(this, new SupportingAssetClickedEventArgs(_currentAsset));
                    }
                };
                // A fresh id is required because the ConstraintSet connections below are keyed by
                // view id.
                _supportingPartContainer.Id = View.GenerateViewId();
                _supportingPartContainer.SupportingTitleTV.Text = _currentAsset.AssetName;
                System.Console.WriteLine("_supportingPartContainer Width: " + this.CellWidth.ToString());
                System.Console.WriteLine("_supportingPartContainer Height: " + this.CellHeight.ToString());
                Bitmap _resizedCoverImageBitmap = null;
                // A custom icon image is used only if a path is given and the file exists;
                // otherwise the bitmap stays null and the type-based fallback below applies.
                if (!string.IsNullOrEmpty(_currentAsset.IconImageFilePath))
                {
                    string _absoluteIconImagePath = FileUtility.GetAbsoluteFilePath(_currentAsset.IconImageFilePath);

                    if (System.IO.File.Exists(_absoluteIconImagePath))
                    {
                        _resizedCoverImageBitmap = AndroidUtility.GenerateResizedImage(_absoluteIconImagePath, this.CellWidth, this.CellHeight);
                    }
                }
                if (_resizedCoverImageBitmap != null)
                {
                    _supportingPartContainer.SupportingCoverIV.SetScaleType(ImageView.ScaleType.FitCenter);
                    _supportingPartContainer.SupportingCoverIV.SetImageBitmap(_resizedCoverImageBitmap);
                }
                else
                {
                    // No usable icon file: pick a built-in drawable from the asset type, or for
                    // images try the asset's own file.
                    _supportingPartContainer.SupportingCoverIV.SetScaleType(ImageView.ScaleType.FitCenter);
                    // set IV with relevant image based on asset type
                    switch (_currentAsset.LearningActivityAssetTypeID)
                    {
                        case Constant.LearningActivityAssetType.Video:
                            _supportingPartContainer.SupportingCoverIV.SetImageResource(Resource.Drawable.icon_movie);
                            break;
                        case Constant.LearningActivityAssetType.Audio:
                            _supportingPartContainer.SupportingCoverIV.SetImageResource(Resource.Drawable.icon_audio);
                            break;
                        case Constant.LearningActivityAssetType.DownloadableFile:
                            _supportingPartContainer.SupportingCoverIV.SetImageResource(Resource.Drawable.icon_downloadablefile);
                            break;
                        case Constant.LearningActivityAssetType.PDF:
                            _supportingPartContainer.SupportingCoverIV.SetImageResource(Resource.Drawable.icon_pdf);
                            break;
                        // Image assets show their own file as the thumbnail. If that file is also
                        // missing, the view is left blank over its gray background instead of
                        // showing an icon.
                        case Constant.LearningActivityAssetType.Image:
                            Bitmap _resizedPNGImageBitmap = null;
                            if (!string.IsNullOrEmpty(_currentAsset.AssetPath))
                            {
                                string _absoluteThumbnailPath = FileUtility.GetAbsoluteFilePath(_currentAsset.AssetPath);

                                if (File.Exists(_absoluteThumbnailPath))
                                {
                                    _resizedPNGImageBitmap = AndroidUtility.GenerateResizedImage(_absoluteThumbnailPath, this.CellWidth, this.CellHeight);
                                }
                            }
                            if (_resizedPNGImageBitmap != null)
                            {
                                _supportingPartContainer.SupportingCoverIV.SetImageBitmap(_resizedPNGImageBitmap);
                            }
                            break;
                        default:
                            // Any asset type not listed above gets the generic learning icon.
                            _supportingPartContainer.SupportingCoverIV.SetImageResource(Resource.Drawable.icon_learning);
                            break;
                    }
                }
                _supportingPartContainer.Background = this.Resources.GetDrawable(Resource.Drawable.border_blue_rounded_corner);
                _supportingPartContainer.SetPadding(
                    this.m_context.ConvertDpToPixels(10),
                    this.m_context.ConvertDpToPixels(10),
                    this.m_context.ConvertDpToPixels(10),
                    this.m_context.ConvertDpToPixels(10));
                // A size of 0 by 0 means "match constraints", so the cell's width comes from its
                // left and right connections and its height from the dimension ratio.
                _supportingPartContainer.LayoutParameters = new ViewGroup.LayoutParams(0, 0);

                #region Constraint Positioning
                // The "H" side is computed from the width at a width-to-height ratio of 1:0.8. For
                // example, a 200px-wide cell becomes 160px tall.
                supportingDocumentConstraintSet.SetDimensionRatio(_supportingPartContainer.Id, "H, 1:0.8");
                #region Vertical
                // The first two cells (i = 0 and 1) form the top row and attach 5dp below the
                // container's top. Every later cell attaches 5dp below the cell two places back,
                // which is the cell above it in the same column.
                if ((i-2) < 0)
                {
                    supportingDocumentConstraintSet.Connect(_supportingPartContainer.Id, ConstraintSet.Top, m_supportingDocumentContainer.Id, ConstraintSet.Top, this.m_context.ConvertDpToPixels(5));
                }
                else
                {
                    supportingDocumentConstraintSet.Connect(_supportingPartContainer.Id, ConstraintSet.Top, m_supportingDocumentViewList[i-2].Id, ConstraintSet.Bottom, this.m_context.ConvertDpToPixels(5));
                }
                #endregion
                #region Horizontal
                // Even indices fill the left column, from the container's left edge to 5dp short
                // of the guideline. Odd indices fill the right column, from 5dp past the guideline
                // to the container's right edge.
                if (i % 2 == 0)
                {
                    supportingDocumentConstraintSet.Connect(_supportingPartContainer.Id, ConstraintSet.Left, m_supportingDocumentContainer.Id, ConstraintSet.Left, 0);
                    supportingDocumentConstraintSet.Connect(_supportingPartContainer.Id, ConstraintSet.Right, m_centerGuidelineSupportingDocumentContainer.Id, ConstraintSet.Left, this.m_context.ConvertDpToPixels(5));
                }
                else
                {
                    supportingDocumentConstraintSet.Connect(_supportingPartContainer.Id, ConstraintSet.Right, m_supportingDocumentContainer.Id, ConstraintSet.Right, 0);
                    supportingDocumentConstraintSet.Connect(_supportingPartContainer.Id, ConstraintSet.Left, m_centerGuidelineSupportingDocumentContainer.Id, ConstraintSet.Right, this.m_context.ConvertDpToPixels(5));
                    // A right-column cell also aligns its bottom with its left-hand neighbor (i -
                    // 1), which keeps both cells of a row level. Since i is odd here, i - 1 is
                    // always a cell that already exists.
                    supportingDocumentConstraintSet.Connect(_supportingPartContainer.Id, ConstraintSet.Bottom, m_supportingDocumentViewList[i-1].Id, ConstraintSet.Bottom, 0);
                }
                #endregion
                #region Last ConstraintButton's Bottom Anchor to SupportingDocumentContainer's Bottom Anchor
                // Only the last cell is tied to the container's bottom, so the container's height
                // wraps the grid. With an odd count, that last cell sits alone in the left column.
                if (i == (this.m_supportingAssetList.Count - 1))
                {
                    supportingDocumentConstraintSet.Connect(_supportingPartContainer.Id, ConstraintSet.Bottom, this.m_supportingDocumentContainer.Id, ConstraintSet.Bottom, 0);
                }
                #endregion
                #endregion

                // The cell is added to the list before the next iteration, because the i - 1 and i
                // - 2 lookups above depend on it.
                this.m_supportingDocumentViewList.Add(_supportingPartContainer);
                this.m_supportingDocumentContainer.AddView(_supportingPartContainer);
            }
            // The constraints are applied once, after all cells are in the container, so that
            // every id referenced by a connection belongs to a child.
            supportingDocumentConstraintSet.ApplyTo(this.m_supportingDocumentContainer);
        }
        #endregion
        /// <summary>
        /// Carries the asset behind the tapped cell to SupportingAssetClicked subscribers.
        /// </summary>
        public class SupportingAssetClickedEventArgs : EventArgs
        {
            #region Properties
            public LearningActivityAsset AssetClicked { get; set; }
            #endregion

            #region Constructor
            public SupportingAssetClickedEventArgs(LearningActivityAsset assetClicked)
            {
                this.AssetClicked = assetClicked;
            }
            #endregion
        }
        /// <summary>
        /// One grid cell: a cover ImageView stacked over a single-line title. The owner sets the
        /// image and text after construction.
        /// </summary>
        public class SupportingPartContainer: LinearLayout
        {
            #region Variables/Properties
            private ImageView m_supportingCoverIV;
            private TextView m_supportingTitleTV;

            public ImageView SupportingCoverIV { get { return this.m_supportingCoverIV; } }
            public TextView SupportingTitleTV { get { return this.m_supportingTitleTV; } }
            #endregion

            #region Constructor
            public SupportingPartContainer(Context context) : base(context)
            {
                this.Orientation = Orientation.Vertical;

                #region Supporting Image
                // The cover fills the cell's width. With weight 1 it takes whatever height the
                // fixed-ratio cell has left after the title. Its light-gray background shows
                // whenever no image is set.
                this.m_supportingCoverIV = new ImageView(context)
                {
                    Id = View.GenerateViewId()
                };
                    this.m_supportingCoverIV.SetScaleType(ImageView.ScaleType.FitCenter);
                    this.m_supportingCoverIV.SetAdjustViewBounds(true);
                    this.m_supportingCoverIV.SetForegroundGravity(GravityFlags.CenterHorizontal);
                    this.m_supportingCoverIV.SetBackgroundColor(this.Resources.GetColor(Resource.Color.uicolor_lightgray));
                    LinearLayout.LayoutParams supportingCoverIVLayoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent)
                    {
                        Weight = 1
                    };
                    supportingCoverIVLayoutParams.SetMargins(
                        context.ConvertDpToPixels(5),
                        context.ConvertDpToPixels(5),
                        context.ConvertDpToPixels(5),
                        context.ConvertDpToPixels(5));
                    supportingCoverIVLayoutParams.Gravity = GravityFlags.CenterHorizontal;
                    this.m_supportingCoverIV.LayoutParameters = supportingCoverIVLayoutParams;
                    this.AddView(this.m_supportingCoverIV);
                #endregion

                #region Supporting Title
                this.m_supportingTitleTV = new TextView(context)
                {
                    Id = View.GenerateViewId()
                };
                    // Title text is 10 on phones and 20 on other devices.
                    if (Utility.GetUserInterfaceIdiomIsPhone())
                    {
                        this.m_supportingTitleTV.TextSize = 10;
                    }
                    else
                    {
                        this.m_supportingTitleTV.TextSize = 20;
                    }
                    // Long titles are cut to one line and end with an ellipsis, so the title's
                    // height stays constant and the cover gets a predictable share of the cell.
                    this.m_supportingTitleTV.SetMaxLines(1);
                    this.m_supportingTitleTV.Ellipsize = TextUtils.TruncateAt.End;
                    this.m_supportingTitleTV.SetTypeface(this.m_supportingTitleTV.Typeface, Android.Graphics.TypefaceStyle.Bold);
                    LinearLayout.LayoutParams supportingTitleTVLayoutParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
                    {
                        Weight = 0
                    };
                    supportingTitleTVLayoutParams.Gravity = GravityFlags.CenterHorizontal;
                    this.m_supportingTitleTV.LayoutParameters = supportingTitleTVLayoutParams;
                    this.AddView(this.m_supportingTitleTV);
                #endregion
            }
            #endregion
        }
    }
}
