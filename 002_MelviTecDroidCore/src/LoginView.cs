using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MelviTec.DroidCore;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    [Activity(Label = "LoginActivity", Theme = "@style/OasisTheme.Splash", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class LoginView : Android.Support.V7.App.AppCompatActivity, TextView.IOnEditorActionListener
    {
        string m_iconColorFilter = "#D9D9D9";
        LinearLayout loginForm_AllLayout;
        Android.Support.V7.Widget.CardView loginForm_LinearLayout;
        ImageView splashscreen_lefticon, splashscreen_bottomicon;
        ImageView loginForm_usernameIconIV, loginForm_passwordIconIV;
        EditText loginForm_ETUsername, loginForm_ETPassword;
        Button loginForm_BtnLogin, loginForm_SSOBtnLogin;
        TextView loginForm_TVForgotPassword;
        Android.Support.V7.Widget.CardView language_SelectorLayout;
        ImageView flag_iconIV, expand_iconIV;
        TextView language_nameTV;
        Android.Support.V7.Widget.CardView language_ListContainer;
        ListView language_ListLV;
        LanguageSelectorAdapter languageList_Adapter;
        Guideline languageSelector_VerticalGuideline, languageSelector_HorizontalGuideline;
        LinearLayout createAccountDividerLayout;
        TextView or_TextView;
        Button createAccount_Btn;
        LoginViewModel _loginViewModel;
        ConstraintLayout root_constraintLayout;
        Guideline loginButton_Guideline;
        int m_countVersionClick = 0;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTheme(Resource.Style.OasisTheme_Splash_Login);
            SetContentView(Resource.Layout.LoginFormConstraint);

            if (Utility.GetUserInterfaceIdiomIsPhone())
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            loginForm_LinearLayout = FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.loginForm_LinearLayout);
            loginForm_AllLayout = FindViewById<LinearLayout>(Resource.Id.loginForm_AllLayout);
            splashscreen_lefticon = FindViewById<ImageView>(Resource.Id.clientIconIV);
            splashscreen_bottomicon = FindViewById<ImageView>(Resource.Id.clientIconBottomIV);
            loginForm_usernameIconIV = FindViewById<ImageView>(Resource.Id.loginForm_IVUsernameIcon);
            loginForm_usernameIconIV.SetColorFilter(AndroidUtility.ParseHexStringToColor(m_iconColorFilter));
            loginForm_usernameIconIV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginInfoPromptBackgroundColor));
            loginForm_passwordIconIV = FindViewById<ImageView>(Resource.Id.loginForm_IVPasswordIcon);
            loginForm_passwordIconIV.SetColorFilter(AndroidUtility.ParseHexStringToColor(m_iconColorFilter));
            loginForm_passwordIconIV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginInfoPromptBackgroundColor));
            loginForm_ETUsername = FindViewById<EditText>(Resource.Id.loginForm_ETUsername);
            loginForm_ETUsername.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginIslandBackgroundColor));
            loginForm_ETPassword = FindViewById<EditText>(Resource.Id.loginForm_ETPassword);
            loginForm_ETPassword.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginIslandBackgroundColor));
            loginForm_BtnLogin = FindViewById<Button>(Resource.Id.loginForm_BtnLogin);
            loginForm_BtnLogin.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginButtonBackgroundColor));
            loginForm_TVForgotPassword = FindViewById<TextView>(Resource.Id.loginForm_TVForgotPassword);
            loginForm_TVForgotPassword.SetTextColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.ForgotPasswordTextColor));
            loginForm_SSOBtnLogin = FindViewById<Button>(Resource.Id.loginForm_SSOBtnLogin);
            loginForm_SSOBtnLogin.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginButtonBackgroundColor));

            language_SelectorLayout = FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.language_selector_button);
            flag_iconIV = FindViewById<ImageView>(Resource.Id.flag_icon_iv);
            expand_iconIV = FindViewById<ImageView>(Resource.Id.expand_icon_iv);
            language_nameTV = FindViewById<TextView>(Resource.Id.language_name_tv);

            language_ListContainer = FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.language_listview_container);
            language_ListLV = FindViewById<ListView>(Resource.Id.language_listview);

            createAccountDividerLayout = FindViewById<LinearLayout>(Resource.Id.createAccountDivider);
            or_TextView = FindViewById<TextView>(Resource.Id.or_tv);
            or_TextView.SetTextColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.ForgotPasswordTextColor));
            createAccount_Btn = FindViewById<Button>(Resource.Id.loginForm_CreateAccountBtn);
            createAccount_Btn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.CreateAccountButtonBackgroundColor));
            createAccount_Btn.SetTextColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.CreateAccountTextColor));

            if(string.IsNullOrEmpty(AppConfig.PasswordRecoveryURL) || string.IsNullOrWhiteSpace(AppConfig.PasswordRecoveryURL))
            {
                loginForm_TVForgotPassword.Visibility = ViewStates.Gone;
            }
            else{
                loginForm_TVForgotPassword.Visibility = ViewStates.Visible;
            }

            if(string.IsNullOrEmpty(AppConfig.SignUpURL) || string.IsNullOrWhiteSpace(AppConfig.SignUpURL))
            {
                createAccountDividerLayout.Visibility = ViewStates.Gone;
                createAccount_Btn.Visibility = ViewStates.Gone;
            }
            else{
                createAccountDividerLayout.Visibility = ViewStates.Visible;
                createAccount_Btn.Visibility = ViewStates.Visible;
            }

            // Set event to button login.
            loginForm_BtnLogin.Click -= LoginForm_BtnLogin_Click;
            loginForm_BtnLogin.Click += LoginForm_BtnLogin_Click;

            // Set event to textView Forgot Password.
            loginForm_TVForgotPassword.Click -= LoginForm_TVForgotPassword_Click;
            loginForm_TVForgotPassword.Click += LoginForm_TVForgotPassword_Click;

            createAccount_Btn.Click -= LoginForm_CreateAccount_Click;
            createAccount_Btn.Click += LoginForm_CreateAccount_Click;

            _loginViewModel = new LoginViewModel();

            // Set event to login on loginForm_ETPassword editText.
            loginForm_ETPassword.SetOnEditorActionListener(this);

            splashscreen_lefticon.Click -= versionText_Clicked;
            splashscreen_lefticon.Click += versionText_Clicked;

            loginForm_SSOBtnLogin.Click -= LoginForm_SSOBtnLogin_Click;
            loginForm_SSOBtnLogin.Click += LoginForm_SSOBtnLogin_Click;

            root_constraintLayout = FindViewById<ConstraintLayout>(Resource.Id.root_constraint_layout);
            loginButton_Guideline = FindViewById<Guideline>(Resource.Id.login_button_guideline);
            ConstraintLayout.LayoutParams loginBtn_Guideline_LayoutParam = (ConstraintLayout.LayoutParams)loginButton_Guideline.LayoutParameters;
            loginBtn_Guideline_LayoutParam.Orientation = ConstraintLayout.LayoutParams.Horizontal;
            loginBtn_Guideline_LayoutParam.GuidePercent = AppConfig.LoginTheme.LoginButtonBottomToBottomScreen;
            loginButton_Guideline.LayoutParameters = loginBtn_Guideline_LayoutParam;

            ConstraintSet constraintSet = new ConstraintSet();
            constraintSet.ConstrainMaxHeight(loginForm_AllLayout.Id, AndroidUtility.ConvertDpToPixels(this, 280f));
            constraintSet.ConstrainWidth(loginForm_AllLayout.Id, AndroidUtility.ConvertDpToPixels(this, 280f));
            constraintSet.Connect(loginForm_AllLayout.Id, ConstraintSet.Left, root_constraintLayout.Id, ConstraintSet.Left, 0);
            constraintSet.Connect(loginForm_AllLayout.Id, ConstraintSet.Right, root_constraintLayout.Id, ConstraintSet.Right, 0);
            constraintSet.ConstrainWidth(loginForm_SSOBtnLogin.Id, AndroidUtility.ConvertDpToPixels(this, 280f));
            constraintSet.Connect(loginForm_SSOBtnLogin.Id, ConstraintSet.Left, root_constraintLayout.Id, ConstraintSet.Left, 0);
            constraintSet.Connect(loginForm_SSOBtnLogin.Id, ConstraintSet.Right, root_constraintLayout.Id, ConstraintSet.Right, 0);

            if(AppConfig.LoginTheme.LoginButtonBottomToBottomScreen < 0.5f)
            {
                constraintSet.Connect(loginForm_SSOBtnLogin.Id, ConstraintSet.Top, loginButton_Guideline.Id, ConstraintSet.Top, 0);
                constraintSet.Connect(loginForm_AllLayout.Id, ConstraintSet.Top, loginButton_Guideline.Id, ConstraintSet.Top, 0);
            }
            else if(AppConfig.LoginTheme.LoginButtonBottomToBottomScreen > 0.5f)
            {
                constraintSet.Connect(loginForm_SSOBtnLogin.Id, ConstraintSet.Bottom, loginButton_Guideline.Id, ConstraintSet.Bottom, 0);
                constraintSet.Connect(loginForm_AllLayout.Id, ConstraintSet.Bottom, loginButton_Guideline.Id, ConstraintSet.Bottom, 0);
            }
            else{
                constraintSet.Connect(loginForm_SSOBtnLogin.Id, ConstraintSet.Bottom, loginButton_Guideline.Id, ConstraintSet.Bottom, 0);
                constraintSet.Connect(loginForm_AllLayout.Id, ConstraintSet.Bottom, loginButton_Guideline.Id, ConstraintSet.Bottom, 0);
            }

            constraintSet.ConstrainWidth(createAccountDividerLayout.Id, AndroidUtility.ConvertDpToPixels(this, 280f));
            constraintSet.Connect(createAccountDividerLayout.Id, ConstraintSet.Left, root_constraintLayout.Id, ConstraintSet.Left, 0);
            constraintSet.Connect(createAccountDividerLayout.Id, ConstraintSet.Right, root_constraintLayout.Id, ConstraintSet.Right, 0);
            constraintSet.ConstrainWidth(createAccount_Btn.Id, AndroidUtility.ConvertDpToPixels(this, 280f));
            constraintSet.Connect(createAccount_Btn.Id, ConstraintSet.Left, root_constraintLayout.Id, ConstraintSet.Left, 0);
            constraintSet.Connect(createAccount_Btn.Id, ConstraintSet.Right, root_constraintLayout.Id, ConstraintSet.Right, 0);

            if(_loginViewModel.DoSingleSignOnLogin)
            {
                constraintSet.Connect(createAccountDividerLayout.Id, ConstraintSet.Top, loginForm_SSOBtnLogin.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10f));
            }
            else{
                constraintSet.Connect(createAccountDividerLayout.Id, ConstraintSet.Top, loginForm_AllLayout.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10f));
            }
            constraintSet.Connect(createAccount_Btn.Id, ConstraintSet.Top, createAccountDividerLayout.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10f));

            constraintSet.ApplyTo(root_constraintLayout);

            if(_loginViewModel.DoSingleSignOnLogin)
            {
                loginForm_AllLayout.Visibility = ViewStates.Gone;
                loginForm_SSOBtnLogin.Visibility = ViewStates.Visible;
            }
            else
            {
                loginForm_AllLayout.Visibility = ViewStates.Visible;
                loginForm_SSOBtnLogin.Visibility = ViewStates.Gone;
            }

            string imageBundlePath = System.IO.Path.Combine(System.IO.Path.Combine(FileUtility.MainBundleFolder, "FlagIcon"), $"{LanguageManager.Instance.SelectedLanguage.LanguageCode}.png");
            if (File.Exists(imageBundlePath) == true)
            {
                Bitmap imageBundle = BitmapFactory.DecodeFile(imageBundlePath);
                flag_iconIV.SetImageBitmap(imageBundle);
            }
            expand_iconIV.Rotation = 270;
            Drawable expandIconDrawable = this.Resources.GetDrawable(Resource.Drawable.icon_chevron_left, null);
            expandIconDrawable = expandIconDrawable.Mutate();
            expand_iconIV.SetImageDrawable(expandIconDrawable);
            language_nameTV.Text = LanguageManager.Instance.SelectedLanguage.LanguageName;

            List<LanguageSelectorAdapter.LanguageSelectorItem> languageList = new List<LanguageSelectorAdapter.LanguageSelectorItem>();
            foreach (var languageInfo in LanguageManager.Instance.AvailableLanguages)
            {
                languageList.Add(new LanguageSelectorAdapter.LanguageSelectorItem($"{languageInfo.LanguageName}", $"{languageInfo.LanguageCode}.png"));
            }

            languageList_Adapter = new LanguageSelectorAdapter(languageList);
            language_ListLV.Adapter = languageList_Adapter;

            languageSelector_VerticalGuideline = FindViewById<Guideline>(Resource.Id.language_selector_verticalguideline);
            ConstraintLayout.LayoutParams langSelectVert_Guideline_LayoutParam = (ConstraintLayout.LayoutParams)languageSelector_VerticalGuideline.LayoutParameters;
            langSelectVert_Guideline_LayoutParam.Orientation = ConstraintLayout.LayoutParams.Horizontal;
            langSelectVert_Guideline_LayoutParam.GuidePercent = AppConfig.LoginTheme.LanguageConstraintVerticalScreen;
            languageSelector_VerticalGuideline.LayoutParameters = langSelectVert_Guideline_LayoutParam;

            languageSelector_HorizontalGuideline = FindViewById<Guideline>(Resource.Id.language_selector_horizontalguideline);
            ConstraintLayout.LayoutParams langSelectHori_Guideline_LayoutParam = (ConstraintLayout.LayoutParams)languageSelector_HorizontalGuideline.LayoutParameters;
            langSelectHori_Guideline_LayoutParam.Orientation = ConstraintLayout.LayoutParams.Vertical;
            langSelectHori_Guideline_LayoutParam.GuidePercent = AppConfig.LoginTheme.LanguageConstraintHorizontalScreen;
            languageSelector_HorizontalGuideline.LayoutParameters = langSelectHori_Guideline_LayoutParam;

            ConstraintSet constSet = new ConstraintSet();
            constSet.ConstrainWidth(language_SelectorLayout.Id, AndroidUtility.ConvertDpToPixels(this, 150f));
            constSet.Connect(language_SelectorLayout.Id, ConstraintSet.Bottom, languageSelector_VerticalGuideline.Id, ConstraintSet.Bottom, 0);
            constSet.Connect(language_SelectorLayout.Id, ConstraintSet.Left, languageSelector_HorizontalGuideline.Id, ConstraintSet.Left, 0);

            constSet.ConstrainWidth(language_ListContainer.Id, AndroidUtility.ConvertDpToPixels(this, 150f));
            constSet.Connect(language_ListContainer.Id, ConstraintSet.Left, language_SelectorLayout.Id, ConstraintSet.Left, 0);
            if(AppConfig.LoginTheme.LanguageConstraintVerticalScreen > 0.5f)
            {
                constSet.Connect(language_ListContainer.Id, ConstraintSet.Bottom, language_SelectorLayout.Id, ConstraintSet.Top, AndroidUtility.ConvertDpToPixels(this, 10f));
            }
            else
            {
                constSet.Connect(language_ListContainer.Id, ConstraintSet.Top, language_SelectorLayout.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10f));
            }
            constSet.ApplyTo(root_constraintLayout);

            if(AppConfig.DoMultiLanguage)
            {
                language_SelectorLayout.Visibility = ViewStates.Visible;
            }
            else{
                language_SelectorLayout.Visibility = ViewStates.Gone;
            }
            language_SelectorLayout.Click -= Language_SelectorLayout_Click;
            language_SelectorLayout.Click += Language_SelectorLayout_Click;
            language_ListLV.ItemClick -= Language_ListLV_ItemClick;
            language_ListLV.ItemClick += Language_ListLV_ItemClick;
            language_ListContainer.Visibility = ViewStates.Gone;

            SetText();
        }
        private void Language_ListLV_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            System.Console.WriteLine($"LanguageListView: {e.Position.ToString()} For Language Name: {LanguageManager.Instance.AvailableLanguages[e.Position].LanguageName}");
            language_ListContainer.Visibility = ViewStates.Gone;
            expand_iconIV.Rotation -= 180f;

            LanguageManager.Instance.SetLanguage(LanguageManager.Instance.AvailableLanguages[e.Position].Language);
            AppSettings.SelectedLanguage = LanguageManager.Instance.SelectedLanguage.LanguageCode;
            string imageBundlePath = System.IO.Path.Combine(System.IO.Path.Combine(FileUtility.MainBundleFolder, "FlagIcon"), $"{LanguageManager.Instance.SelectedLanguage.LanguageCode}.png");
            if (File.Exists(imageBundlePath) == true)
            {
                Bitmap imageBundle = BitmapFactory.DecodeFile(imageBundlePath);
                flag_iconIV.SetImageBitmap(imageBundle);
            }
            language_nameTV.Text = LanguageManager.Instance.SelectedLanguage.LanguageName;
            SetText();
        }

        private void Language_SelectorLayout_Click(object sender, EventArgs e)
        {
            if(language_ListContainer.Visibility != ViewStates.Visible){
                language_ListContainer.Visibility = ViewStates.Visible;
                expand_iconIV.Rotation += 180f;
            }
            else{
                language_ListContainer.Visibility = ViewStates.Gone;
                expand_iconIV.Rotation -= 180f;
            }
        }

        private void SetText()
        {
            loginForm_ETUsername.Hint = LanguageManager.LocalizedWord.Username;
            loginForm_ETPassword.Hint = LanguageManager.LocalizedWord.Password;
            loginForm_BtnLogin.SetText(LanguageManager.LocalizedButton.Login, TextView.BufferType.Normal);
            loginForm_SSOBtnLogin.SetText(LanguageManager.LocalizedButton.Login, TextView.BufferType.Normal);
            loginForm_TVForgotPassword.SetText(LanguageManager.LocalizedWord.ForgotPassword.ToUpper(), TextView.BufferType.Normal);

            or_TextView.SetText(LanguageManager.LocalizedWord.OR.ToUpper(), TextView.BufferType.Normal);
            createAccount_Btn.SetText(LanguageManager.LocalizedWord.CreateAccount, TextView.BufferType.Normal);

        }

        protected override void OnResume()
        {
            base.OnResume();
            LoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            LoginViewModel.PreventViewDimChanged += HandlePreventViewDimStatusChanged;
            SSOLoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            SSOLoginViewModel.PreventViewDimChanged += HandlePreventViewDimStatusChanged;
            System.Console.WriteLine("#LoginView ViewWillAppear HandlePreventViewDimStatusChanged - HandlePreventViewDimStatusChanged");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            SSOLoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            language_SelectorLayout.Click -= Language_SelectorLayout_Click;
            language_ListLV.ItemClick -= Language_ListLV_ItemClick;
            System.Console.WriteLine("#LoginView ViewWillDisappear HandlePreventViewDimStatusChanged - HandlePreventViewDimStatusChanged");
        }

        private void PreventViewDim(bool aPreventDim)
        {
            Utility.InvokeOnMainThread(() => {
                if(aPreventDim)
                {
                    Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                }else
                {
                    Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                }
                System.Console.WriteLine($"#LoginView PreventViewDim: {aPreventDim}");
            });
        }

        private void HandlePreventViewDimStatusChanged(object sender, LoginViewModel.PreventViewDimChangedEventArgs e)
        {
            PreventViewDim(e.PreventDim);
            System.Console.WriteLine($"#LoginView HandlePreventViewDimStatusChanged PreventDim: {e.PreventDim}");
        }

        private void HandlePreventViewDimStatusChanged(object sender, SSOLoginViewModel.PreventViewDimChangedEventArgs e)
        {
            PreventViewDim(e.PreventDim);
            System.Console.WriteLine($"#LoginView HandlePreventViewDimStatusChanged PreventDim: {e.PreventDim}");
        }

        private void LoginForm_BtnLogin_Click(object sender, EventArgs e)
        {
            PreventViewDim(true);
            ProcessLogin();

        }

        private void LoginForm_SSOBtnLogin_Click(object sender, EventArgs e)
        {
            PreventViewDim(true);
            NavigationUtility.PresentSSOLoginScreen();
        }

        private void LoginForm_TVForgotPassword_Click(object sender, EventArgs e)
        {
            string navigationURL = $"{AppConfig.PasswordRecoveryURL.TrimEnd(new char[] { '\\', '/' })}?MobileApp=1&Language={LanguageManager.Instance.SelectedLanguage.LanguageCode}";
            NavigationUtility.NavigateToGenericWebView(LanguageManager.LocalizedWord.RecoverPassword, navigationURL, true);
        }

        private void LoginForm_CreateAccount_Click(object sender, EventArgs e)
        {
            string navigationURL = $"{AppConfig.SignUpURL.TrimEnd(new char[] { '\\', '/' })}?MobileApp=1&Language={LanguageManager.Instance.SelectedLanguage.LanguageCode}";
            NavigationUtility.NavigateToGenericWebView(LanguageManager.LocalizedWord.CreateAccount, navigationURL, true);
        }

        // Event of Editext password Password when pressing key enter login.
        public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            if (actionId == ImeAction.Done)
            {
                ProcessLogin();
                return true;
            }

            return false;
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        // This method used to do login process.
        private async void ProcessLogin()
        {
            string aUsername = loginForm_ETUsername.Text, aPassword = loginForm_ETPassword.Text;
            Android.Views.InputMethods.InputMethodManager inputManager = this.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager; 
            inputManager.HideSoftInputFromWindow(loginForm_AllLayout.WindowToken, HideSoftInputFlags.None);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            await _loginViewModel.ProcessLogin(aUsername, aPassword);
            Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            DialogUtility.DismissProgressDialog();
        }

        // Opens the extract zip screen when the splash screen image is clicked three times and the username is "OASIS!", for development only.
        private void versionText_Clicked(object sender, EventArgs e)
        {
            m_countVersionClick++;
#if DEBUG
            if (m_countVersionClick == 3 && loginForm_ETUsername.Text.Trim().ToUpper() == "OASIS!")
            {
                Intent intent = new Intent(AppDelegateBase.CurrentActivity, typeof(ExtractZip));
                AppDelegateBase.CurrentActivity.StartActivity(intent);
            }
#endif
        }
    }
}
