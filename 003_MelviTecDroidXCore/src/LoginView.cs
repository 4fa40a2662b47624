/*
 * Android login screen that styles its fields and buttons from AppConfig.LoginTheme, positions
 * them with ConstraintSets driven by configured guideline fractions, and hands credentials to
 * LoginViewModel. OnCreate finds and colours the views, builds the layout, and chooses between the
 * username/password form and the single sign-on button from ViewModel.DoSingleSignOnLogin. The
 * create-account block appears only when AppConfig.SignUpURL is set. A language selector card
 * toggles a list built from LanguageManager.Instance.AvailableLanguages; picking an entry switches
 * the language, saves its code to AppSettings and relabels the screen through SetText. OnResume
 * subscribes to the view-model events that keep the screen awake or toggle the forgot-password
 * link, and OnDestroy removes them, while touches, focus changes and the keyboard Done action hide
 * the soft keyboard or start a login.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.AppCompat.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using MelviTec.ViewModel;
using App=Android.App;
using Android.Graphics;
using Path = System.IO.Path;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// ConfigurationChanges lists orientation and screen size, so rotating does not recreate the
    /// activity and OnCreate runs once. AdjustPan makes the window pan rather than resize when the
    /// keyboard opens. OnCreate replaces the splash theme named here with the login theme.
    /// </summary>
    [Activity (Label = "LoginActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode=SoftInput.AdjustPan, Theme="@style/OasisTheme.Splash")]
    public class LoginView : AppCompatActivity, TextView.IOnEditorActionListener, View.IOnFocusChangeListener
    {
        /// <summary>
        /// Hex colour used as the tint for both the username and password icons, separate from the
        /// LoginTheme colours applied to their backgrounds.
        /// </summary>
        private string m_iconColorFilter = "#D9D9D9";

        /// <summary>
        /// Created in OnCreate. OnResume, the click handlers and UpdateForgotPasswordVisibility all
        /// read it, so it must be set before the activity resumes.
        /// </summary>
        public LoginViewModel ViewModel { get; private set; }

        LinearLayout loginForm_AllLayout;
        AndroidX.CardView.Widget.CardView loginForm_LinearLayout;
        ImageView splashscreen_lefticon;
        ImageView splashscreen_bottomicon;

        ImageView loginForm_usernameIconIV;
        ImageView loginForm_passwordIconIV;
        EditText loginForm_ETUsername;
        EditText loginForm_ETPassword;
        Button loginForm_BtnLogin;
        Button loginForm_SSOBtnLogin;
        TextView loginForm_TVForgotPassword;

        AndroidX.CardView.Widget.CardView language_SelectorLayout;
        ImageView flag_iconIV;
        ImageView expand_iconIV;
        TextView language_nameTV;

        AndroidX.CardView.Widget.CardView language_ListContainer;
        ListView language_ListLV;
        /// <summary>
        /// Holds items built from LanguageManager.Instance.AvailableLanguages in the same order, so
        /// a list position can be used as an index into that collection.
        /// </summary>
        LanguageSelectorAdapter languageList_Adapter;

        /// <summary>
        /// Despite its name, OnCreate sets this guideline to horizontal orientation, so it fixes
        /// the vertical position of the language selector.
        /// </summary>
        Guideline languageSelector_VerticalGuideline;
        /// <summary>
        /// Despite its name, OnCreate sets this one to vertical orientation, so it fixes the left
        /// edge of the language selector.
        /// </summary>
        Guideline languageSelector_HorizontalGuideline;

        LinearLayout createAccountDividerLayout;
        TextView or_TextView;
        Button createAccount_Btn;

        ConstraintLayout root_constraintLayout;
        /// <summary>
        /// Horizontal guideline placed at the LoginButtonBottomToBottomScreen fraction of screen
        /// height; it anchors the login form and the single sign-on button.
        /// </summary>
        Guideline loginButton_Guideline;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The login theme is set after base.OnCreate but before SetContentView, so the
            // inflated layout picks it up instead of the splash theme from the Activity attribute.
            SetTheme(Resource.Style.OasisTheme_Splash_Login);

            SetContentView (Resource.Layout.LoginFormConstraint);

            // Only phone idioms are locked to portrait. Other devices keep free rotation, which
            // the ConfigurationChanges setting handles without recreating the activity.
            if (Utility.GetUserInterfaceIdiomIsPhone())
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }
                
            loginForm_LinearLayout = FindViewById<AndroidX.CardView.Widget.CardView>(Resource.Id.loginForm_LinearLayout);
            loginForm_AllLayout = FindViewById<LinearLayout>(Resource.Id.loginForm_AllLayout);

            splashscreen_lefticon = FindViewById<ImageView>(Resource.Id.clientIconIV);
            splashscreen_bottomicon = FindViewById<ImageView>(Resource.Id.clientIconBottomIV);

            // Login information view
            loginForm_usernameIconIV = FindViewById<ImageView>(Resource.Id.loginForm_IVUsernameIcon);
            loginForm_usernameIconIV.SetColorFilter(AndroidUtility.ParseHexStringToColor(m_iconColorFilter));
            loginForm_usernameIconIV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginInfoPromptBackgroundColor));

            loginForm_passwordIconIV = FindViewById<ImageView>(Resource.Id.loginForm_IVPasswordIcon);
            loginForm_passwordIconIV.SetColorFilter(AndroidUtility.ParseHexStringToColor(m_iconColorFilter));
            loginForm_passwordIconIV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginInfoPromptBackgroundColor));

            loginForm_ETUsername = FindViewById<EditText>(Resource.Id.loginForm_ETUsername);
            // Both text fields report focus changes to OnFocusChange, which either closes the
            // language list or hides the keyboard.
            loginForm_ETUsername.OnFocusChangeListener = this;
            loginForm_ETUsername.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginIslandBackgroundColor));

            loginForm_ETPassword = FindViewById<EditText>(Resource.Id.loginForm_ETPassword);
            loginForm_ETPassword.OnFocusChangeListener = this;
            loginForm_ETPassword.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginIslandBackgroundColor));
            
            loginForm_BtnLogin = FindViewById<Button>(Resource.Id.loginForm_BtnLogin);
            loginForm_BtnLogin.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginButtonBackgroundColor));
            // A button login passes through PreventViewDim and then ProcessLogin. The keyboard
            // Done action reaches ProcessLogin directly.
            loginForm_BtnLogin.Click += LoginForm_BtnLogin_Click;

            loginForm_TVForgotPassword = FindViewById<TextView>(Resource.Id.loginForm_TVForgotPassword);
            loginForm_TVForgotPassword.SetTextColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.ForgotPasswordTextColor));
            loginForm_TVForgotPassword.Click += LoginForm_TVForgotPassword_Click;
            
            loginForm_SSOBtnLogin = FindViewById<Button>(Resource.Id.loginForm_SSOBtnLogin);
            loginForm_SSOBtnLogin.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.LoginButtonBackgroundColor));

            language_SelectorLayout = FindViewById<AndroidX.CardView.Widget.CardView>(Resource.Id.language_selector_button);
            flag_iconIV = FindViewById<ImageView>(Resource.Id.flag_icon_iv);
            expand_iconIV = FindViewById<ImageView>(Resource.Id.expand_icon_iv);
            language_nameTV = FindViewById<TextView>(Resource.Id.language_name_tv);

            language_ListContainer = FindViewById<AndroidX.CardView.Widget.CardView>(Resource.Id.language_listview_container);
            language_ListLV = FindViewById<ListView>(Resource.Id.language_listview);

            createAccountDividerLayout = FindViewById<LinearLayout>(Resource.Id.createAccountDivider);
            or_TextView = FindViewById<TextView>(Resource.Id.or_tv);
            or_TextView.SetTextColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.ForgotPasswordTextColor));
            createAccount_Btn = FindViewById<Button>(Resource.Id.loginForm_CreateAccountBtn);
            createAccount_Btn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.CreateAccountButtonBackgroundColor));
            createAccount_Btn.SetTextColor(AndroidUtility.ParseHexStringToColor(AppConfig.LoginTheme.CreateAccountTextColor));
            createAccount_Btn.Click += LoginForm_CreateAccount_Click;

            // Created after the views are found. Its DoSingleSignOnLogin flag, read twice below,
            // decides both the layout anchoring and which login controls are shown.
            ViewModel = new LoginViewModel();


            // For when user taps virtual keyboard Done
            loginForm_ETPassword.SetOnEditorActionListener(this);

            // When user taps the single sign-on login button
            loginForm_SSOBtnLogin.Click += LoginForm_SSOBtnLogin_Click;

            root_constraintLayout = FindViewById<ConstraintLayout>(Resource.Id.root_constraint_layout);

            loginButton_Guideline = FindViewById<Guideline>(Resource.Id.login_button_guideline);
            ConstraintLayout.LayoutParams loginbutton_guidelineLayoutParams = (ConstraintLayout.LayoutParams)loginButton_Guideline.LayoutParameters;
            // GuidePercent is a fraction of parent height measured from the top, so 0.3 puts the
            // guideline 30% of the way down.
            loginbutton_guidelineLayoutParams.Orientation = (int)Orientation.Horizontal;
            loginbutton_guidelineLayoutParams.GuidePercent = AppConfig.LoginTheme.LoginButtonBottomToBottomScreen;
            loginButton_Guideline.LayoutParameters = loginbutton_guidelineLayoutParams;


            // Starts empty, so only the constraints added below are applied. The form, single
            // sign-on button, divider and create-account button are each 280 dp wide and centred
            // by joining their left and right edges to the root.
            ConstraintSet loginForm_ConstraintSet = new ConstraintSet();
            // main login layout
            loginForm_ConstraintSet.ConstrainMaxHeight(loginForm_AllLayout.Id, AndroidUtility.ConvertDpToPixels(this, 280.0f));
            loginForm_ConstraintSet.ConstrainWidth(loginForm_AllLayout.Id, AndroidUtility.ConvertDpToPixels(this, 280.0f));
            loginForm_ConstraintSet.Connect(loginForm_AllLayout.Id, ConstraintSet.Left, root_constraintLayout.Id, ConstraintSet.Left, 0);
            loginForm_ConstraintSet.Connect(loginForm_AllLayout.Id, ConstraintSet.Right, root_constraintLayout.Id, ConstraintSet.Right, 0);            
            // SSO Button
            loginForm_ConstraintSet.ConstrainWidth(loginForm_SSOBtnLogin.Id, AndroidUtility.ConvertDpToPixels(this, 280.0f));
            loginForm_ConstraintSet.Connect(loginForm_SSOBtnLogin.Id, ConstraintSet.Left, root_constraintLayout.Id, ConstraintSet.Left, 0);
            loginForm_ConstraintSet.Connect(loginForm_SSOBtnLogin.Id, ConstraintSet.Right, root_constraintLayout.Id, ConstraintSet.Right, 0);
            // With the guideline in the upper half, the top edges sit on it and the controls grow
            // downward, e.g. 0.3 places the top 30% down. Otherwise the bottom edges sit on it and
            // the controls grow upward, e.g. 0.8 ends them 80% down. Exactly 0.5 gets the same
            // bottom-edge constraints.
            if (AppConfig.LoginTheme.LoginButtonBottomToBottomScreen < 0.5f)
            {
                loginForm_ConstraintSet.Connect(loginForm_SSOBtnLogin.Id, ConstraintSet.Top, loginButton_Guideline.Id, ConstraintSet.Top, 0);
                loginForm_ConstraintSet.Connect(loginForm_AllLayout.Id, ConstraintSet.Top, loginButton_Guideline.Id, ConstraintSet.Top, 0);
            }
            else if (AppConfig.LoginTheme.LoginButtonBottomToBottomScreen > 0.5f)
            {
                loginForm_ConstraintSet.Connect(loginForm_SSOBtnLogin.Id, ConstraintSet.Bottom, loginButton_Guideline.Id, ConstraintSet.Bottom, 0);
                loginForm_ConstraintSet.Connect(loginForm_AllLayout.Id, ConstraintSet.Bottom, loginButton_Guideline.Id, ConstraintSet.Bottom, 0);
            }
            else// == 0.5f
            {
                loginForm_ConstraintSet.Connect(loginForm_SSOBtnLogin.Id, ConstraintSet.Bottom, loginButton_Guideline.Id, ConstraintSet.Bottom, 0);
                loginForm_ConstraintSet.Connect(loginForm_AllLayout.Id, ConstraintSet.Bottom, loginButton_Guideline.Id, ConstraintSet.Bottom, 0);
            }

            // Create Account Divider
            loginForm_ConstraintSet.ConstrainWidth(createAccountDividerLayout.Id, AndroidUtility.ConvertDpToPixels(this, 280.0f));
            loginForm_ConstraintSet.Connect(createAccountDividerLayout.Id, ConstraintSet.Left, root_constraintLayout.Id, ConstraintSet.Left, 0);
            loginForm_ConstraintSet.Connect(createAccountDividerLayout.Id, ConstraintSet.Right, root_constraintLayout.Id, ConstraintSet.Right, 0);
            // Create Account Button
            loginForm_ConstraintSet.ConstrainWidth(createAccount_Btn.Id, AndroidUtility.ConvertDpToPixels(this, 280.0f));
            loginForm_ConstraintSet.Connect(createAccount_Btn.Id, ConstraintSet.Left, root_constraintLayout.Id, ConstraintSet.Left, 0);
            loginForm_ConstraintSet.Connect(createAccount_Btn.Id, ConstraintSet.Right, root_constraintLayout.Id, ConstraintSet.Right, 0);

            // The divider hangs 10 dp below whichever control is shown (the SSO button or the
            // username/password block), and the create-account button sits 10 dp below the
            // divider.
            if (ViewModel.DoSingleSignOnLogin)
            {
                loginForm_ConstraintSet.Connect(createAccountDividerLayout.Id, ConstraintSet.Top, loginForm_SSOBtnLogin.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10.0f));
            }
            else//Else show Username and Password Fields
            {
                loginForm_ConstraintSet.Connect(createAccountDividerLayout.Id, ConstraintSet.Top, loginForm_AllLayout.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10.0f));
            }
            loginForm_ConstraintSet.Connect(createAccount_Btn.Id, ConstraintSet.Top, createAccountDividerLayout.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10.0f));
 
            loginForm_ConstraintSet.ApplyTo(root_constraintLayout);

            // Uses the same flag as the layout choice above. The hidden control is set to Gone, so
            // it takes no space.
            if (this.ViewModel.DoSingleSignOnLogin)
            {
                loginForm_AllLayout.Visibility = ViewStates.Gone;
                loginForm_SSOBtnLogin.Visibility = ViewStates.Visible;
            }
            else
            {
                loginForm_AllLayout.Visibility = ViewStates.Visible;
                loginForm_SSOBtnLogin.Visibility = ViewStates.Gone;
            }

            // A null, empty or whitespace-only sign-up URL hides both the divider and the button,
            // so LoginForm_CreateAccount_Click only runs with a non-blank URL.
            if (string.IsNullOrEmpty(AppConfig.SignUpURL) || string.IsNullOrWhiteSpace(AppConfig.SignUpURL))
            {
                createAccountDividerLayout.Visibility = ViewStates.Gone;
                createAccount_Btn.Visibility = ViewStates.Gone;
            }
            else
            {
                createAccountDividerLayout.Visibility = ViewStates.Visible;
                createAccount_Btn.Visibility = ViewStates.Visible;
            }



            // Available language setup
            string language_flag_path = Path.Combine(Path.Combine(FileUtility.MainBundleFolder, "FlagIcon"), LanguageManager.Instance.SelectedLanguage.LanguageCode + ".png");
            if (File.Exists(language_flag_path))
            {
                Bitmap languge_flag_bitmap = BitmapFactory.DecodeFile(language_flag_path);
                flag_iconIV.SetImageBitmap(languge_flag_bitmap);
            }

            // The chevron starts at 270 degrees. Each open and close of the list adds or subtracts
            // 180, so it alternates between 270 and 450.
            expand_iconIV.Rotation = 270.0f;
            var language_expand_drawablechild = Resources.GetDrawable(Resource.Drawable.icon_chevron_left, null);
            // Mutate gives this drawable its own state, so changes to it do not spread to other
            // users of the same resource.
            language_expand_drawablechild = language_expand_drawablechild.Mutate();
            expand_iconIV.SetImageDrawable(language_expand_drawablechild);

            language_nameTV.Text = LanguageManager.Instance.SelectedLanguage.LanguageName;

            var languageItemList = new List<LanguageSelectorAdapter.LanguageSelectorItem>();
            foreach (var language_info in LanguageManager.Instance.AvailableLanguages)
            {
                // Each item carries only the language name and the flag file name (the code plus
                // ".png"), in AvailableLanguages order.
                languageItemList.Add(new LanguageSelectorAdapter.LanguageSelectorItem(language_info.LanguageName, language_info.LanguageCode + ".png"));
            }

            languageList_Adapter = new LanguageSelectorAdapter(languageItemList);
            language_ListLV.Adapter = languageList_Adapter;

            // Guidelines
            languageSelector_VerticalGuideline = FindViewById<Guideline>(Resource.Id.language_selector_verticalguideline);
            ConstraintLayout.LayoutParams verticalGuidelineLayoutParams = (ConstraintLayout.LayoutParams)languageSelector_VerticalGuideline.LayoutParameters;
            verticalGuidelineLayoutParams.Orientation = (int)Orientation.Horizontal;
            // Fraction of screen height for the selector's bottom edge; for example, 0.9 puts it
            // 90% of the way down.
            verticalGuidelineLayoutParams.GuidePercent = AppConfig.LoginTheme.LanguageConstraintVerticalScreen;
            languageSelector_VerticalGuideline.LayoutParameters = verticalGuidelineLayoutParams;

            languageSelector_HorizontalGuideline = FindViewById<Guideline>(Resource.Id.language_selector_horizontalguideline);
            ConstraintLayout.LayoutParams horizontalGuidelineLayoutParams = (ConstraintLayout.LayoutParams)languageSelector_HorizontalGuideline.LayoutParameters;
            horizontalGuidelineLayoutParams.Orientation = (int)Orientation.Vertical;
            // Fraction of screen width for the selector's left edge.
            horizontalGuidelineLayoutParams.GuidePercent = AppConfig.LoginTheme.LanguageConstraintHorizontalScreen;
            languageSelector_HorizontalGuideline.LayoutParameters = horizontalGuidelineLayoutParams;

            // A second empty set that names only the selector card and its list, applied to the
            // same root after the form's set.
            ConstraintSet constraintSet = new ConstraintSet();
            constraintSet.ConstrainWidth(language_SelectorLayout.Id, AndroidUtility.ConvertDpToPixels(this, 150.0f));
            constraintSet.Connect(language_SelectorLayout.Id, ConstraintSet.Bottom, languageSelector_VerticalGuideline.Id, ConstraintSet.Bottom, 0);
            constraintSet.Connect(language_SelectorLayout.Id, ConstraintSet.Left, languageSelector_HorizontalGuideline.Id, ConstraintSet.Left, 0);

            constraintSet.ConstrainWidth(language_ListContainer.Id, AndroidUtility.ConvertDpToPixels(this, 150.0f));
            constraintSet.Connect(language_ListContainer.Id, ConstraintSet.Left, language_SelectorLayout.Id, ConstraintSet.Left, 0);
            // A selector in the lower half (above 0.5) opens its list 10 dp above itself;
            // otherwise the list opens 10 dp below it. Both the card and the list are 150 dp wide
            // and left-aligned.
            if (AppConfig.LoginTheme.LanguageConstraintVerticalScreen > 0.5f)
            {
                constraintSet.Connect(language_ListContainer.Id, ConstraintSet.Bottom, language_SelectorLayout.Id, ConstraintSet.Top, AndroidUtility.ConvertDpToPixels(this, 10.0f));
            }
            else
            {
                constraintSet.Connect(language_ListContainer.Id, ConstraintSet.Top, language_SelectorLayout.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 10.0f));
            }
            constraintSet.ApplyTo(root_constraintLayout);

            if (AppConfig.DoMultiLanguage)
            {
                language_SelectorLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                language_SelectorLayout.Visibility = ViewStates.Gone;
            }

            // Both handlers are detached again in OnDestroy.
            language_SelectorLayout.Click += Language_SelectorLayout_Click;
            language_ListLV.ItemClick += Language_ListLV_ItemClick;

            // The list starts closed, matching the chevron's starting 270-degree rotation.
            language_ListContainer.Visibility = ViewStates.Gone;

            // Applies the localized labels for the current language. The same call refreshes them
            // after a language is picked.
            SetText();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // These handlers are static events on the view-model types, so every subscription must
            // be removed again or the activity stays reachable from them. Removing before adding
            // keeps exactly one subscription however often the screen resumes.
            MelviTec.ViewModel.LoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            MelviTec.ViewModel.LoginViewModel.PreventViewDimChanged += HandlePreventViewDimStatusChanged;
            MelviTec.ViewModel.SSOLoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            MelviTec.ViewModel.SSOLoginViewModel.PreventViewDimChanged += HandlePreventViewDimStatusChanged;
            this.ViewModel.PasswordRecoveryUrlChanged -= HandlePasswordRecoveryUrlChanged;
            this.ViewModel.PasswordRecoveryUrlChanged += HandlePasswordRecoveryUrlChanged;

            UpdateForgotPasswordVisibility();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribing removes one matching subscription, the single one OnResume keeps.
            MelviTec.ViewModel.LoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            MelviTec.ViewModel.SSOLoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            this.ViewModel.PasswordRecoveryUrlChanged -= HandlePasswordRecoveryUrlChanged;

            // The view click handlers are detached as well, matching the single subscriptions made
            // in OnCreate.
            language_SelectorLayout.Click -= Language_SelectorLayout_Click;
            language_ListLV.ItemClick -= Language_ListLV_ItemClick;

            UpdateForgotPasswordVisibility();
        }

        /// <summary>
        /// e.Position indexes AvailableLanguages directly, which relies on the adapter having been
        /// built from that collection in the same order.
        /// </summary>
        void Language_ListLV_ItemClick(object sender, ListView.ItemClickEventArgs e)
        {
            Console.WriteLine("LanguageListView: " + e.Position.ToString() + " For Language Name: " + LanguageManager.Instance.AvailableLanguages[e.Position].LanguageName);

            language_ListContainer.Visibility = ViewStates.Gone;
            // Closing the list turns the chevron back by 180 degrees, undoing the turn made when
            // it opened.
            expand_iconIV.Rotation = expand_iconIV.Rotation - 180.0f;

            LanguageManager.Instance.SetLanguage(LanguageManager.Instance.AvailableLanguages[e.Position].Language);
            // The chosen language code is stored in AppSettings only after LanguageManager has
            // switched, so the stored value is the new selection.
            AppSettings.SelectedLanguage = LanguageManager.Instance.SelectedLanguage.LanguageCode;

            string languge_flag_path = Path.Combine(Path.Combine(FileUtility.MainBundleFolder, "FlagIcon"), LanguageManager.Instance.SelectedLanguage.LanguageCode + ".png");
            // If no flag file exists for the new code, the previous language's flag stays on
            // screen.
            if (File.Exists(languge_flag_path))
            {
                Bitmap languge_flag_bitmap = BitmapFactory.DecodeFile(languge_flag_path);
                flag_iconIV.SetImageBitmap(languge_flag_bitmap);
            }

            language_nameTV.Text = LanguageManager.Instance.SelectedLanguage.LanguageName;
            SetText();
        }

        void Language_SelectorLayout_Click(object sender, EventArgs e)
        {
            // Acts as a toggle: any state other than Visible opens the list. The chevron turns
            // with each change, so its rotation tracks whether the list is open.
            if (language_ListContainer.Visibility != ViewStates.Visible)
            {
                language_ListContainer.Visibility = ViewStates.Visible;
                expand_iconIV.Rotation = expand_iconIV.Rotation + 180.0f;
            }
            else
            {
                language_ListContainer.Visibility = ViewStates.Gone;
                expand_iconIV.Rotation = expand_iconIV.Rotation - 180.0f;
            }
        }

        /// <summary>
        /// Re-reads every label from LanguageManager, so it must run after SetLanguage to show the
        /// new language. Both login buttons share the Login text, and the forgot-password and OR
        /// labels are upper-cased.
        /// </summary>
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

        /// <summary>
        /// True sets the window's KeepScreenOn flag so the display does not dim; false clears it.
        /// The change runs inside Utility.InvokeOnMainThread, and each call is logged with its
        /// value.
        /// </summary>
        private void PreventViewDim(bool aPreventDim)
        {
            Utility.InvokeOnMainThread(()=>
                                       {
                                           if (aPreventDim)
                                           {
                                               this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                                           }
                                           else
                                           {
                                               this.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                                           }

                                           Console.WriteLine(string.Format("#LoginView PreventViewDim: {0}", aPreventDim));
                                       });

        }

        private void UpdateForgotPasswordVisibility()
        {
            // A null, empty or whitespace URL hides the link. OnResume and the
            // PasswordRecoveryUrlChanged handler both call this, so the link follows the
            // view-model.
            if (string.IsNullOrWhiteSpace(this.ViewModel.PasswordRecoveryUrl))
                loginForm_TVForgotPassword.Visibility = ViewStates.Gone;
            else
                loginForm_TVForgotPassword.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The two overloads differ only in their event-args type. Each static
        /// PreventViewDimChanged event binds to the one matching its delegate, and both forward
        /// PreventDim.
        /// </summary>
        void HandlePreventViewDimStatusChanged (object sender, LoginViewModel.PreventViewDimChangedEventArgs e)
        {
            PreventViewDim(e.PreventDim);
        }

        void HandlePreventViewDimStatusChanged (object sender, SSOLoginViewModel.PreventViewDimChangedEventArgs e)
        {
            PreventViewDim(e.PreventDim);
        }

        /// <summary>
        /// Raised when the view-model's recovery URL changes; it re-evaluates whether the link is
        /// shown.
        /// </summary>
        void HandlePasswordRecoveryUrlChanged (object sender, EventArgs e)
        {
            UpdateForgotPasswordVisibility();
        }

        void LoginForm_BtnLogin_Click(object sender, EventArgs e)
        {
            // The screen is kept on before the login starts. ProcessLogin then sets and clears the
            // same flag around its await.
            PreventViewDim(true);
            ProcessLogin();
        }

        void LoginForm_SSOBtnLogin_Click(object sender, EventArgs e)
        {
            // The flag set here stays until something clears it, such as a PreventViewDimChanged
            // event carrying PreventDim false.
            PreventViewDim(true);
            NavigationUtility.PresentSSOLoginScreen();
        }

        void LoginForm_TVForgotPassword_Click(object sender, EventArgs e)
        {
            // Trailing slashes and backslashes are trimmed before the query is appended. For
            // example, a URL ending in "recover//" becomes "recover?MobileApp=1&Language="
            // followed by the selected language code.
            var url = ViewModel.PasswordRecoveryUrl.TrimEnd("\\/".ToCharArray()) + "?MobileApp=1&Language=" + LanguageManager.Instance.SelectedLanguage.LanguageCode;
            // Opens the built URL in NavigationUtility's generic web view under the localized
            // RecoverPassword title, passing true.
            NavigationUtility.NavigateToGenericWebView(LanguageManager.LocalizedWord.RecoverPassword, url, true);
        }

        void LoginForm_CreateAccount_Click(object sender, EventArgs e)
        {
            // Uses the same trimming and query as the forgot-password link, built from
            // AppConfig.SignUpURL, which is non-blank whenever this button is visible.
            var url = AppConfig.SignUpURL.TrimEnd("\\/".ToCharArray()) + "?MobileApp=1&Language=" + LanguageManager.Instance.SelectedLanguage.LanguageCode;
            NavigationUtility.NavigateToGenericWebView(LanguageManager.LocalizedWord.CreateAccount, url, true);
        }

        /// <summary>
        /// Registered only on the password field. The Done action starts a login and returns true
        /// to consume the action; any other action returns false so default handling continues.
        /// </summary>
        public bool OnEditorAction (TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            if (actionId == ImeAction.Done)
            {
                ProcessLogin();
                return true;
            }

            return false;
        }

        public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
        {
            // Orientation and screen-size changes arrive here instead of recreating the activity,
            // and only the base handling runs.
            base.OnConfigurationChanged (newConfig);
        }

        /// <summary>
        /// Declared async void, so callers continue without waiting. The text fields are read
        /// first, before the keyboard is hidden and the screen flag is set.
        /// </summary>
        async void ProcessLogin()
        {
            var username = (loginForm_ETUsername.Text);
            var password = (loginForm_ETPassword.Text);

            InputMethodManager imm = GetSystemService(Context.InputMethodService) as InputMethodManager;
            // Hides the keyboard using the form layout's window token before the view-model call.
            imm.HideSoftInputFromWindow(loginForm_AllLayout.WindowToken, 0);

            this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            await ViewModel.ProcessLogin(username, password);
            // Runs only after ViewModel.ProcessLogin completes, so the screen stays awake for the
            // whole login.
            this.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Each time state is saved, the progress dialog is dismissed through DialogUtility
            // after the base class has written the bundle.
            DialogUtility.DismissProgressDialog();
        }

        private int m_countVersionClick = 0;
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // Only the initial Down of a gesture is inspected, not moves or lifts.
            if (ev.Action == MotionEventActions.Down )
            {    
                View v = CurrentFocus;
                Console.WriteLine("Current Focus: " + CurrentFocus);

                // Compares runtime types with the username field, so any focused view of the same
                // class qualifies, such as the password field. Its focus is cleared and the
                // keyboard hidden.
                if (v != null && v.GetType() == loginForm_ETUsername.GetType())
                {
                    Console.WriteLine("Current Focus: EditText");
                    v.ClearFocus();
                    InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(loginForm_AllLayout.WindowToken, 0);
                }
                else
                {
                    Console.WriteLine("Current Focus: Other Type");
                }
            }

            // The event is always passed on, so the tap still reaches its target after the
            // keyboard is dismissed.
            return base.DispatchTouchEvent ( ev );
        }

        /// <summary>
        /// Handles focus for both text fields. The type check at the top only logs.
        /// </summary>
        public void OnFocusChange(View v, bool hasFocus)
        {
            if (v != null && v.GetType() == loginForm_ETUsername.GetType())
            {
                Console.WriteLine("OnFocusChange: EditText");
            }

            // Gaining focus closes an open language list and turns the chevron back. Losing focus
            // hides the soft keyboard.
            if (hasFocus)
            {
                if (language_ListContainer.Visibility == ViewStates.Visible)
                {
                    language_ListContainer.Visibility = ViewStates.Gone;
                    expand_iconIV.Rotation = expand_iconIV.Rotation - 180.0f;
                }
            }
            else
            {
                InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(loginForm_AllLayout.WindowToken, 0);
            }

        }

    }
}
