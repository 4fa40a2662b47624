/*
 * Shows alert dialogs, a progress dialog and a full-screen loading overlay, and runs their UI work
 * on the main thread through Utility.InvokeOnMainThread. Each public method wraps its work in an
 * action. While IsPerformingNavigation is true, that action is added to the static
 * DefferedAlertActionList instead of running. DisplayDefferedAlertAction later replays the queued
 * actions in the order they were added and then empties the list. The overlay methods rely on
 * CreatePageLoadProcess having already built vwOverlayView and vwLoadingView.
 */
using System;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Support.V7.App;
using Android.Views;
using System.Collections.Generic;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Text.Method;
using Android.Views.InputMethods;
using Android.Animation;
using Android.Runtime;
using Android.Util;

namespace MelviTec.DroidCore
{
    public partial class Implementation_DialogUtility : DialogUtility.IDialogUtility {

        #region Varialbes
        /// <summary>
        /// Holds one progress dialog per instance; ShowProgressDialog reuses it while it is on
        /// screen, and DismissProgressDialog clears it.
        /// </summary>
        ProgressDialog m_progressDialog;
        
        CustomOverlayView vwOverlayView;
        ProgressOverlayView vwLoadingView;
        /// <summary>
        /// Static, so actions queued by any instance wait in one shared list and are replayed
        /// together.
        /// </summary>
        public static List<System.Action> DefferedAlertActionList = new List<System.Action>();
        public static System.Action DefferedAlertAction { get; set; }
        public static bool IsPerformingNavigation { get; set; }
        #endregion

        #region Methods
        public void DismissProgressDialog() {
            Action _dialogAction = () => {
                if (m_progressDialog != null && m_progressDialog.IsShowing) {
                    m_progressDialog.Dismiss();
                } 
                // Cleared even when the dialog was not showing, so the next ShowProgressDialog
                // always builds a fresh dialog for the current activity.
                m_progressDialog = null;    
            };
            if (IsPerformingNavigation)
            {
                DefferedAlertActionList.Add(_dialogAction);
                return;
            }

            Utility.InvokeOnMainThread(() => {
                _dialogAction.Invoke();
            });
        }

        /// <summary>
        /// Static, and it does nothing when the list is empty; otherwise every queued action runs
        /// in one main-thread pass. The list is cleared only after the loop has finished.
        /// </summary>
        public static void DisplayDefferedAlertAction() {

            if (DefferedAlertActionList.Count > 0) {
                Utility.InvokeOnMainThread(() => {
                    foreach (var _step in DefferedAlertActionList) {
                        _step.Invoke();
                    }
                    DefferedAlertActionList.Clear();
                });

            }
        }

        public void ShowAlertDialog(string aTitle, string aMessage, string aOkButton) {
            this.ShowAlertDialog(aTitle, aMessage, aOkButton, null);
        }

        /// <summary>
        /// Every other ShowAlertDialog overload ends up here, with null for the titles and actions
        /// it leaves out.
        /// </summary>
        public void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, string aNegativeButtonTitle, string aNeutralButtonTitle, System.Action aPositiveAction, System.Action aNegativeAction, System.Action aNeutralAction) {
            Action _alertAction = () => {
                Android.Support.V7.App.AlertDialog.Builder _builder = new Android.Support.V7.App.AlertDialog.Builder(AppDelegateBase.CurrentActivity);
                _builder.SetTitle(aTitle);
                _builder.SetMessage(aMessage);

                // A button is added only when its title is non-empty, and a null action makes the
                // button close the dialog without doing anything else.
                if (!String.IsNullOrEmpty(aPositiveButtonTitle)) {
                    _builder.SetPositiveButton(aPositiveButtonTitle, (senderAlert, args) => {
                        aPositiveAction?.Invoke();
                    });
                }

                if (!String.IsNullOrEmpty(aNegativeButtonTitle)) {
                    _builder.SetNegativeButton(aNegativeButtonTitle, (senderAlert, args) => {
                        aNegativeAction?.Invoke();
                    });
                }

                if (!String.IsNullOrEmpty(aNeutralButtonTitle)) {
                    _builder.SetNeutralButton(aNeutralButtonTitle, (senderAlert, args) => {
                        aNeutralAction?.Invoke();
                    });
                }

                
                Dialog _dialog = _builder.Create();
                // Neither the back key nor a touch outside closes the dialog, so it closes only
                // through one of its buttons.
                _dialog.SetCancelable(false);
                _dialog.SetCanceledOnTouchOutside(false);
                _dialog.Show();
            };


            if (IsPerformingNavigation) {
                 DefferedAlertActionList.Add(_alertAction);
                return;
            }
            
            Utility.InvokeOnMainThread(() => {
                _alertAction.Invoke();
            });
        }

        public void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, string aNegativeButtonTitle, System.Action aPositiveAction, System.Action aNegativeAction) {
            this.ShowAlertDialog(aTitle, aMessage, aPositiveButtonTitle, aNegativeButtonTitle, null, aPositiveAction, aNegativeAction, null);
        }
        
        /// <summary>
        /// Only a positive button is shown; the negative and neutral titles are passed as null, so
        /// those buttons are skipped.
        /// </summary>
        public void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, System.Action aPositiveAction) {
            this.ShowAlertDialog(aTitle, aMessage, aPositiveButtonTitle, null, null, aPositiveAction, null, null);
        }

        /// <summary>
        /// The destructive button becomes the positive button and the cancel button becomes the
        /// negative one.
        /// </summary>
        public void ShowAlertDialogWithDestructiveButton(string aTitle, string aMessage, string aDestructiveButtonTitle, string aCancelButtonTitle, System.Action aDestructiveAction, System.Action aCancelAction) {
            this.ShowAlertDialog(aTitle, aMessage, aDestructiveButtonTitle, aCancelButtonTitle, aDestructiveAction, aCancelAction);
        }

        public void ShowProgressDialog(string aTitle, string aMessage) {
            Action _dialogAction = () => {
                // A dialog that is already showing is kept and only gets the new title and
                // message. A missing or hidden dialog is replaced with a new one built on the
                // current activity.
                if (m_progressDialog == null || !m_progressDialog.IsShowing) {
                    m_progressDialog = new ProgressDialog(AppDelegateBase.CurrentActivity);
                } 
                
                m_progressDialog.SetTitle(aTitle);
                m_progressDialog.SetMessage(aMessage);
                m_progressDialog.SetCancelable(false);
                m_progressDialog.SetCanceledOnTouchOutside(false);
                m_progressDialog.Show();
            };
            if (IsPerformingNavigation)
            {
                DefferedAlertActionList.Add(_dialogAction);
                return;
            }

            Utility.InvokeOnMainThread(() => {
                _dialogAction.Invoke();
            });
        }

        /// <summary>
        /// Must run before ShowPageLoadProcess, HidePageLoadProgress or ChangeLoadingText, because
        /// those methods use vwOverlayView and vwLoadingView without checking for null.
        /// </summary>
        public void CreatePageLoadProcess(DialogUtility.LoadingProgressOverlayStyle aLoadingProgressOverlayStyle = DialogUtility.LoadingProgressOverlayStyle.GenericProgressWheelOnly, String aLoadingText = null, String aPathLoadingIcon = null) {
            Action _dialogAction = () => {

                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(AppDelegateBase.CurrentActivity);
                }
                if (vwLoadingView == null)
                {
                    // On the first call the loading view is built with the wheel-with-text style
                    // and aLoadingText as given.
                    vwLoadingView = new ProgressOverlayView(AppDelegateBase.CurrentActivity, DialogUtility.LoadingProgressOverlayStyle.GenericProgressWheelWithText, aLoadingText);
                }
                else if (vwLoadingView != null)
                {
                    // On later calls the text falls back to the localized Loading word. For
                    // example, null or "" shows that word, and "Saving" shows "Saving".
                    String _loadingText = LanguageManager.LocalizedWord.Loading;
                    if (!String.IsNullOrEmpty(aLoadingText))
                    {
                        _loadingText = aLoadingText;
                    }

                    vwLoadingView.ChangeLoadingText(_loadingText);
                }

                // The loading view is sized to fill its parent in both directions, then set as the
                // overlay's island, every time this method runs.
                FrameLayout.LayoutParams _layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,ViewGroup.LayoutParams.MatchParent);
                vwLoadingView.LayoutParameters = _layoutParams;

                vwOverlayView.OverlayIsland = vwLoadingView;
            };
            if (IsPerformingNavigation)
            {
                DefferedAlertActionList.Add(_dialogAction);
                return;
            }

            Utility.InvokeOnMainThread(() => {
                _dialogAction.Invoke();
            });
            
        }

        public void ShowPageLoadProcess() {
            Action _dialogAction = () => {
                // Attached to whichever activity is current when the action runs, which may be
                // later than this call if the action is deferred during navigation.
                vwOverlayView.ShowOverlay(AppDelegateBase.CurrentActivity);
            };
            if (IsPerformingNavigation)
            {
                DefferedAlertActionList.Add(_dialogAction);
                return;
            }

            Utility.InvokeOnMainThread(() => {
                _dialogAction.Invoke();
            });
        }

        public void HidePageLoadProgress() {
            Action _dialogAction = () => {
                vwOverlayView.DismissOverlay();
            };
            if (IsPerformingNavigation)
            {
                DefferedAlertActionList.Add(_dialogAction);
                return;
            }

            Utility.InvokeOnMainThread(() => {
                _dialogAction.Invoke();
            });
        }

        public void ChangeLoadingText(string aNewLoadingText) {
            Action _dialogAction = () => {
                // Changes the text on the existing loading view; because it is queued like the
                // others, during navigation it runs in order after any earlier queued actions.
                vwLoadingView.ChangeLoadingText(aNewLoadingText);
            };
            if (IsPerformingNavigation)
            {
                DefferedAlertActionList.Add(_dialogAction);
                return;
            }

            Utility.InvokeOnMainThread(() => {
                _dialogAction.Invoke();
            });
        }
        #endregion
    }

    
        
}
