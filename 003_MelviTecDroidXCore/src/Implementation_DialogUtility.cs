/*
 * Android side of the shared dialog interface. It provides alert dialogs, a progress dialog, and a
 * full-screen loading overlay made of a CustomOverlayView hosting a ProgressOverlayView. Most
 * methods wrap their UI work in an action. While the static IsPerformingNavigation flag is set,
 * that action is appended to the static DefferedAlertActionList; otherwise it is posted to the
 * main thread. DisplayDefferedAlertAction later replays the queue in call order. Dialogs are built
 * on AppDelegateBase.CurrentActivity at the moment the action runs, not when the method is called.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Widget;
using static MelviTec.DialogUtility;
using MelviTec.ViewModel;
using AndroidX.AppCompat.App;
using Android.Views;

namespace MelviTec.DroidXCore
{
	public class Implementation_DialogUtility : IDialogUtility
	{
		/// <summary>
		/// At most one progress dialog is tracked at a time.
		/// </summary>
		ProgressDialog m_progressDialog;
		CustomOverlayView vwOverlayView;
		ProgressOverlayView vwLoadingView;

		/// <summary>
		/// Gets or sets DefferedAlertAction
		/// </summary>
		public static Action DefferedAlertAction { get; set; }

		/// <summary>
		/// Shared by every instance; filled while navigating and emptied by
		/// DisplayDefferedAlertAction.
		/// </summary>
		public static List<Action> DefferedAlertActionList = new List<Action>();

		//Set DefferedAlertAction execution flag after pagenavigation
		public static bool IsPerformingNavigation
		{
			get;
			set;
		}
		public void DismissProgressDialog()
		{
			Action _dialogAction = () =>
			{
				if (m_progressDialog != null && m_progressDialog.IsShowing)
				{
					m_progressDialog.Dismiss();
				}

				// The field is cleared even if the dialog was not showing, so the next show builds
				// a fresh dialog.
				m_progressDialog = null;
			};

			if(IsPerformingNavigation)
			{
				DefferedAlertActionList.Add(_dialogAction);
			}else
			{
				Utility.InvokeOnMainThread(() =>
				{
					_dialogAction();
				});
			}
		}

		/// <summary>
		/// Insertion order matters: a show queued before a hide during the same navigation ends
		/// hidden. The list is cleared only after every queued action has run.
		/// </summary>
		public static void DisplayDefferedAlertAction()
		{
			if (DefferedAlertActionList.Count == 0)
			{
				return;
			}

			Utility.InvokeOnMainThread(() =>
			{
				foreach (var action in DefferedAlertActionList) // Loop through List with foreach.
				{
					action();
				}
				DefferedAlertActionList.Clear();

			});
		}

		public void ShowAlertDialog(string aTitle, string aMessage, string aOkButton)
		{
			ShowAlertDialog(aTitle, aMessage, aOkButton, null);
		}

		public void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, string aNegativeButtonTitle, string aNeutralButtonTitle, Action aPositiveAction, Action aNegativeAction, Action aNeutralAction)
		{
			Action _alertAction = () =>
			{
				AndroidX.AppCompat.App.AlertDialog.Builder _builder = new AndroidX.AppCompat.App.AlertDialog.Builder(AppDelegateBase.CurrentActivity);
				_builder.SetTitle(aTitle);
				_builder.SetMessage(aMessage);

				// A button is added only when its title is non-empty; with a null action the
				// button still closes the dialog without doing anything else.
				if (!string.IsNullOrEmpty(aPositiveButtonTitle))
				{
					_builder.SetPositiveButton(aPositiveButtonTitle, (senderAlert, args) =>
					{
						if (aPositiveAction != null)
						{

							aPositiveAction();
						}

					});
				}

				if (!string.IsNullOrEmpty(aNegativeButtonTitle))
				{
					_builder.SetNegativeButton(aNegativeButtonTitle, (senderAlert, args) =>
					{
						if (aNegativeAction != null)
						{

							aNegativeAction();
						}

					});
				}

				if (!string.IsNullOrEmpty(aNeutralButtonTitle))
				{
					_builder.SetNeutralButton(aNeutralButtonTitle, (senderAlert, args) =>
					{
						if (aNeutralAction != null)
						{

							aNeutralAction();
						}
					});
				}

				var alert = _builder.Create();
				// Back presses and outside taps cannot close the alert, so the user must pick a
				// button.
				alert.SetCancelable(false);
				alert.SetCanceledOnTouchOutside(false);

				alert.Show();
			};

			if(IsPerformingNavigation)
			{
				DefferedAlertActionList.Add(_alertAction);
			}else
			{
				Utility.InvokeOnMainThread(() =>
				{
					_alertAction();
				});
			}
		}

		public void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, string aNegativeButtonTitle, Action aPositiveAction, Action aNegativeAction)
		{
			ShowAlertDialog(aTitle, aMessage, aPositiveButtonTitle, aNegativeButtonTitle, null, aPositiveAction, aNegativeAction, null);
		}

		public void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, Action aPositiveAction)
		{
			ShowAlertDialog(aTitle, aMessage, aPositiveButtonTitle, null, null, aPositiveAction, null, null);
		}

		public void ShowAlertDialogWithDestructiveButton(string aTitle, string aMessage, string aDestructiveButtonTitle, string aCancelButtonTitle, Action aDestructiveAction, Action aCancelAction)
		{
			// The destructive choice maps to the positive button and cancel maps to the negative
			// one; no special styling is applied.
			ShowAlertDialog(aTitle, aMessage, aDestructiveButtonTitle, aCancelButtonTitle, aDestructiveAction, aCancelAction);
		}

		public void ShowProgressDialog(string aTitle, string aMessage)
		{
			Action _dialogAction = () =>
			{
				// A dialog that is still showing is reused and only retitled, so repeated calls do
				// not stack dialogs.
				if (m_progressDialog == null || !m_progressDialog.IsShowing)
				{
					m_progressDialog = new ProgressDialog(AppDelegateBase.CurrentActivity);
				}

				m_progressDialog.SetTitle(aTitle);
				m_progressDialog.SetMessage(aMessage);
				m_progressDialog.SetCancelable(false);
				m_progressDialog.SetCanceledOnTouchOutside(false);
				m_progressDialog.Show();
			};

			if(IsPerformingNavigation)
			{
				DefferedAlertActionList.Add(_dialogAction);
			}else
			{
				Utility.InvokeOnMainThread(() =>
				{
					_dialogAction();
				});
			}
		}

		public void CreatePageLoadProcess(DialogUtility.LoadingProgressOverlayStyle aLoadingProgressOverlayStyle = LoadingProgressOverlayStyle.SolidBackground, string aLoadingText = null, string aPathLoadingIcon = null)
		{
			Action _dialogAction = () =>
			{

				// Both views are built on the first call, bound to the activity current at that
				// time, and reused afterwards. Later calls only update the text, falling back to
				// the localized Loading word when aLoadingText is empty.
				if (vwOverlayView == null)
				{
					vwOverlayView = new CustomOverlayView(AppDelegateBase.CurrentActivity);
				}

				if (vwLoadingView == null)
				{
					vwLoadingView = new ProgressOverlayView(AppDelegateBase.CurrentActivity, LoadingProgressOverlayStyle.SemiTransparentBackground, aLoadingText, null);
				}
				else if (vwLoadingView != null)
				{
					string _progressText = LanguageManager.LocalizedWord.Loading;
					if (!string.IsNullOrEmpty(aLoadingText))
					{
						_progressText = aLoadingText;
					}

					vwLoadingView.ChangeLoadingText(_progressText);
				}

				FrameLayout.LayoutParams lp = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
				vwLoadingView.LayoutParameters = lp;

				// Assigning the same loading view again does nothing, so it is not re-added.
				vwOverlayView.OverlayIsland = vwLoadingView;
			};

			if(IsPerformingNavigation)
			{
				DefferedAlertActionList.Add(_dialogAction);
			}else
			{
				Utility.InvokeOnMainThread(() =>
				{
					_dialogAction();
				});
			}
		}

		public void ShowPageLoadProcess()
		{
			Action _dialogAction = () =>
			{
				// Needs a prior CreatePageLoadProcess. Passing the current activity reattaches the
				// overlay to that activity's content view, even if the overlay was built on an
				// earlier activity.
				vwOverlayView.ShowOverlay(AppDelegateBase.CurrentActivity, true, null);
			};

			if(IsPerformingNavigation)
			{
				DefferedAlertActionList.Add(_dialogAction);
			}else
			{
				Utility.InvokeOnMainThread(() =>
				{
					_dialogAction();
				});
			}

		}

		public void HidePageLoadProgress()
		{
			Action _dialogAction = () =>
			{
				// Needs a prior CreatePageLoadProcess; the overlay fades out and detaches itself.
				vwOverlayView.DismissOverlay();
			};

			if(IsPerformingNavigation)
			{
				DefferedAlertActionList.Add(_dialogAction);
			}else
			{
				Utility.InvokeOnMainThread(() =>
				{
					_dialogAction();
				});
			}

		}

		public void ChangeLoadingText(string aNewLoadingText)
		{
			Action _dialogAction = () =>
			{
				// This sets the text as given, without the Loading fallback; ProgressOverlayView
				// posts the change to the main thread again.
				vwLoadingView.ChangeLoadingText(aNewLoadingText);
			};

			if(IsPerformingNavigation)
			{
				DefferedAlertActionList.Add(_dialogAction);
			}else
			{
				Utility.InvokeOnMainThread(() =>
				{
					_dialogAction();
				});
			}
		}

		public void AnimatePageLoadProcess()
		{
		}

		public void ShowFullscreenAlertDialog(string aMessageTitle, string aMessageContent, string aDismissButtonTitle)
		{
			// Unlike the other methods, this one is not queued during navigation and not posted to
			// the main thread; it runs on the caller's thread.
			CustomFullscreenOverlayDialog fsOverlayDialog = new CustomFullscreenOverlayDialog(AppDelegateBase.CurrentActivity);
			fsOverlayDialog.ShowOverlay(AppDelegateBase.CurrentActivity,aMessageTitle, aMessageContent, aDismissButtonTitle);
		}
	}
}
