using System;
using System.Linq;
using Android.Widget;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using MelviTec.BusinessModel;

namespace MelviTec.DroidXCore
{
	[Activity (
		Label = "ScormViewer", 
		Theme = "@style/OasisTheme.Activity",
		ConfigurationChanges=ConfigChanges.Orientation|ConfigChanges.ScreenSize)]
    [Obsolete]
    public class MessageAppModalView : OasisAppCompatActivityBase
    {
        private LinearLayout m_rootLayout;

        //ContainerView
        private ScrollView m_containerScrollView;
        private AndroidX.CardView.Widget.CardView m_containerCardView;
        private LinearLayout m_containerLayout;
        private TextView m_messageTitleTextView;
        private TextView m_messageContentTextView;

        private Button btnOK;

        public MelviTec.ViewModel.MessageAppModalViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {

                SetContentView(Resource.Layout.MessageAppModal);

              
                btnOK = FindViewById<Button>(Resource.Id.okBtn);
                m_messageTitleTextView = FindViewById<TextView>(Resource.Id.messageTitleTV);
                m_messageContentTextView = FindViewById<TextView>(Resource.Id.messageStatusTV);
                m_containerCardView = FindViewById<AndroidX.CardView.Widget.CardView>(Resource.Id.contentCardView);

                btnOK.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BtnOKBackgroundColor));

                btnOK.Click += BtnOK_Click;
                
            }

        }

        void BtnOK_Click (object sender, EventArgs e)
        {
            //When OK is clicked Mark the Mobile App Message as Viewed by the User
            var _currentMobileAppMessage = ViewModel.UnreadMobileAppMessageList[ViewModel.CurrentMessageIndex];

            var _existingUserMobileAppMessage = ViewModel.UserMobileAppMessageList.Where(x => x.MobileAppMessageID == _currentMobileAppMessage.MobileAppMessageID).FirstOrDefault();

            if (_existingUserMobileAppMessage == null)
            {
                _existingUserMobileAppMessage = new UserMobileAppMessage();
                _existingUserMobileAppMessage.MobileAppMessageID = _currentMobileAppMessage.MobileAppMessageID;
                _existingUserMobileAppMessage.UserID = ViewModel.CurrentUser.UserID;
            }

            _existingUserMobileAppMessage.ViewedDate = DateTime.UtcNow;

            _existingUserMobileAppMessage.Save();
            ViewModel.AddCurrentMessgeIndex();

            if (ViewModel.DisplayAllUnreadMessage && (ViewModel.CurrentMessageIndex < ViewModel.UnreadMobileAppMessageList.Count))
            {
                m_containerCardView.Animate().WithLayer().RotationY(90).SetDuration(300).WithEndAction
                    (new Java.Lang.Runnable
                        (

                            () => {
                                this.m_messageContentTextView.Text = this.ViewModel.UnreadMobileAppMessageList[this.ViewModel.CurrentMessageIndex].Message;
                                this.m_containerCardView.RotationY = -90;
                                this.m_containerCardView.Animate().WithLayer().RotationY(0).SetDuration(300).Start();
                            }
                        )
                    ).Start();
            }
            else
            {			
                //When there is no more message to show, dismiss this ViewController
                ViewModel.HandleMessageAppModalDismissed ();
			
                NavigationUtility.DismissCurrentController();
            }


        }

        #region Handle Incoming Bundle Parameters
        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            if (AndroidStateActivity.Instance.DisplayAllUnreadMessage != null)
            {
                var _displayAllUnreadMessage = AndroidStateActivity.Instance.DisplayAllUnreadMessage.Value;
                ViewModel = new ViewModel.MessageAppModalViewModel(_displayAllUnreadMessage);
                AndroidStateActivity.Instance.DisplayAllUnreadMessage = null;
            }
            else if (AndroidStateActivity.Instance.SelectedMobileAppMessage != null)
            {
                ViewModel = new ViewModel.MessageAppModalViewModel(AndroidStateActivity.Instance.SelectedMobileAppMessage);
                AndroidStateActivity.Instance.SelectedMobileAppMessage = null;
            }
            else
            {
                throw new Exception("Failed To Create MessageAppModalViewModel");
            }
        }
        #endregion

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                m_messageTitleTextView.Text = ViewModel.MessageTitle;
                m_messageContentTextView.Text = ViewModel.UnreadMobileAppMessageList[ViewModel.CurrentMessageIndex].Message;
            }
        }

        protected override void OnDestroy()
        {

            base.OnDestroy();
        }
    }
}
