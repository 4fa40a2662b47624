using System;
using Unity;

namespace MelviTec
{
	/// <summary>
	/// Handles all dialog creation and creation of dialog
	/// </summary>
	public class DialogUtility
    {
        /// <summary>
        /// The single instance is resolved from the container when this static field is first
        /// initialized, so the IDialogUtility implementation must already be registered by then. If
        /// it is not, the failed resolve surfaces as a type initializer exception on the first call
        /// to any static member.
        /// </summary>
        private static DialogUtility m_showDialogInstance = UnityDependencyInjector.Container.Resolve<DialogUtility>();

        /// <summary>
        /// Defered action whcih will be executed as soon as an alert dialog disappears
        /// </summary>
        public static Action DefferedAlertAction { get; set; } = null;

        /// <summary>
        /// Executes the deferred action on the main thread and clears it
        /// </summary>
        public static void DisplayDefferedAlertAction()
		{
            // A null action makes this a no-op, so calling it after every alert dismissal costs
            // nothing when nothing was deferred.
            if (DefferedAlertAction != null)
			{
				// Both the call and the reset run later on the main thread, so an action assigned
				// between this check and that callback is the one that runs and then gets cleared.
				Utility.InvokeOnMainThread(delegate
				{
					// The action is cleared only after it returns, so if it throws, the reset is
					// skipped and the same action stays set for the next call.
					DefferedAlertAction?.Invoke();
					// Clearing it means each deferred action runs at most once, even when several
					// alerts close in a row.
					DefferedAlertAction = null;
				});
			}
		}

		/// <summary>
		/// platform specific dialog implementation
		/// </summary>
		private IDialogUtility DialogUtilityInterface { get; set; }

        /// <summary>
        /// Called by the container when the static instance resolves. Callers use the static
        /// methods rather than constructing this class themselves.
        /// </summary>
        public DialogUtility(IDialogUtility dialogUtilityInterface)
        {
            DialogUtilityInterface = dialogUtilityInterface;
        }

        /// <summary>
        /// Shows the alert dialog.
        /// </summary>
        /// <param name="aTitle">The title.</param>
        /// <param name="aMessage">The message.</param>
        /// <param name="aOkButton">The ok button.</param>
        public static void ShowAlertDialog(string aTitle, string aMessage, string aOkButton)
        {
            // Every static method forwards to the one resolved instance, so all callers share a
            // single platform implementation and its state.
            m_showDialogInstance.DialogUtilityInterface.ShowAlertDialog(aTitle, aMessage, aOkButton);
        }

        /// <summary>
        /// Shows the progress dialog.
        /// </summary>
        /// <param name="aTitle">The title.</param>
        /// <param name="aMessage">The message.</param>
        public static void ShowProgressDialog(string aTitle, string aMessage)
        {
            m_showDialogInstance.DialogUtilityInterface.ShowProgressDialog(aTitle, aMessage);
        }

        /// <summary>
        /// Dismisses the progress dialog.
        /// </summary>
        public static void DismissProgressDialog()
        {
            m_showDialogInstance.DialogUtilityInterface.DismissProgressDialog();
        }

		/// <summary>
		/// Shows an alert dialog with 3 buttons - positive, negative and neutral as well as specified actions
		/// </summary>
		/// <param name="aTitle">A title.</param>
		/// <param name="aMessage">A message.</param>
		/// <param name="aPositiveButtonTitle">A positive button title.</param>
		/// <param name="aNegativeButtonTitle">A negative button title.</param>
		/// <param name="aNeutralButtonTitle">Neutral button title</param>
		/// <param name="aPositiveAction">A positive action.</param>
		/// <param name="aNegativeAction">A negative action.</param>
		/// <param name="aNeutralAction">Neutral action</param>
		public static void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, string aNegativeButtonTitle, string aNeutralButtonTitle, Action aPositiveAction, Action aNegativeAction, Action aNeutralAction)
		{
			// The three-button and two-button versions differ only by count, so a change to the
			// signature here has to match in the interface as well.
			m_showDialogInstance.DialogUtilityInterface.ShowAlertDialog(aTitle, aMessage, aPositiveButtonTitle, aNegativeButtonTitle, aNeutralButtonTitle, aPositiveAction, aNegativeAction, aNeutralAction);
		}

		/// <summary>
		/// Shows an alert dialog with 2 button - positive and negative as well as specified actions
		/// </summary>
		/// <param name="aTitle">A title.</param>
		/// <param name="aMessage">A message.</param>
		/// <param name="aPositiveButtonTitle">A positive button title.</param>
		/// <param name="aNegativeButtonTitle">A negative button title.</param>
		/// <param name="aPositiveAction">A positive action.</param>
		/// <param name="aNegativeAction">A negative action.</param>
		public static void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, string aNegativeButtonTitle, Action aPositiveAction, Action aNegativeAction = null)
		{
            m_showDialogInstance.DialogUtilityInterface.ShowAlertDialog(aTitle, aMessage, aPositiveButtonTitle, aNegativeButtonTitle, aPositiveAction, aNegativeAction);
        }

        /// <summary>
        /// Shows an Alert Dialog with Destructive button (typically red color), active button, and cancel button
        /// </summary>
        /// <param name="aTitle">Title of the Alert</param>
        /// <param name="aMessage">Message in the alert</param>
        /// <param name="aDestructiveButtonTitle">Title of the destructive button</param>
        /// <param name="aCancelButtonTitle">Title of the cancel button</param>
        /// <param name="aDestructiveAction">Destructive action to execute</param>
        /// <param name="aCancelAction">Cancel action to execute</param>
        public static void ShowAlertDialogWithDestructiveButton(string aTitle, string aMessage, string aDestructiveButtonTitle, string aCancelButtonTitle, Action aDestructiveAction, Action aCancelAction)
        {
            m_showDialogInstance.DialogUtilityInterface.ShowAlertDialogWithDestructiveButton(aTitle, aMessage, aDestructiveButtonTitle, aCancelButtonTitle, aDestructiveAction, aCancelAction);
        }

        /// <summary>
        /// Shows an alert dialog with 1 button - positive with specified action
        /// </summary>
        /// <param name="aTitle">A title.</param>
        /// <param name="aMessage">A message.</param>
        /// <param name="aPositiveButtonTitle">A positive button title.</param>
        /// <param name="aPositiveAction">A positive action.</param>
        public static void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, Action aPositiveAction)
        {
            m_showDialogInstance.DialogUtilityInterface.ShowAlertDialog(aTitle, aMessage, aPositiveButtonTitle, aPositiveAction);
        }

        /// <summary>
        /// Creates the page load process.
        /// </summary>
        /// <param name="aLoadingProgressOverlayStyle">Loading progress overlay type. (Default is SolidBackground).</param>
        /// <param name="aLoadingText">Sets the Loading Text.</param>
        public static void CreatePageLoadProcess(LoadingProgressOverlayStyle aLoadingProgressOverlayStyle = LoadingProgressOverlayStyle.SolidBackground, string aLoadingText = null, string aPathLoadingIcon = null)
        {
            // The overlay is built here but not shown. ShowPageLoadProcess displays it, and
            // HidePageLoadProgress removes it.
            m_showDialogInstance.DialogUtilityInterface.CreatePageLoadProcess(aLoadingProgressOverlayStyle, aLoadingText, aPathLoadingIcon);
        }

        /// <summary>
        /// Shows the page load process.
        /// </summary>
        public static void ShowPageLoadProcess()
        {
            m_showDialogInstance.DialogUtilityInterface.ShowPageLoadProcess();
        }

        /// <summary>
        /// Animates the page load process. For custom loading indicator.
        /// </summary>
        public static void AnimatePageLoadProcess()
        {
            // Only relevant to an overlay created with a custom icon path. Whether the default
            // indicator responds depends on the platform implementation.
            m_showDialogInstance.DialogUtilityInterface.AnimatePageLoadProcess();
        }

        /// <summary>
        /// Hides the loading indicator.
        /// </summary>
        public static void HidePageLoadProgress()
        {
            m_showDialogInstance.DialogUtilityInterface.HidePageLoadProgress();
        }

        /// <summary>
        /// Change new loading text.
        /// </summary>
        /// <param name="aNewLoadingText">New loading text.</param>
        public static void ChangeLoadingText(string aNewLoadingText)
        {
            // Changes the text of the overlay made by CreatePageLoadProcess, so it is meant to be
            // called after that call.
            m_showDialogInstance.DialogUtilityInterface.ChangeLoadingText(aNewLoadingText);
        }

        /// <summary>
        /// Shows a full screen type notification
        /// </summary>
        /// <param name="aMessageTitle">Message title.</param>
        /// <param name="aMessageContent">Message content.</param>
        public static void ShowFullscreenAlertDialog(string aMessageTitle, string aMessageContent, string aDismissButtonTitle)
        {
            m_showDialogInstance.DialogUtilityInterface.ShowFullscreenAlertDialog(aMessageTitle, aMessageContent, aDismissButtonTitle);
        }


        /// <summary>
        /// Provides an interface to handle dialog in a platform specific manner
        /// </summary>
        public interface IDialogUtility
        {
            void ShowAlertDialog(string aTitle, string aMessage, string aOkButton);

            void ShowProgressDialog(string aTitle, string aMessage);

            void DismissProgressDialog();

            void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, string aNegativeButtonTitle, string aNeutralButtonTitle, Action aPositiveAction, Action aNegativeAction, Action aNeutralAction);

            void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, string aNegativeButtonTitle, Action aPositiveAction, Action aNegativeAction);

            void ShowAlertDialogWithDestructiveButton(string aTitle, string aMessage, string aDestructiveButtonTitle, string aCancelButtonTitle, Action aDestructiveAction, Action aCancelAction);

            void ShowAlertDialog(string aTitle, string aMessage, string aPositiveButtonTitle, Action aPositiveAction);

            /// <summary>
            /// The defaults repeat the ones on the static wrapper. C# takes the default from the
            /// type of the call site, so if the two sets differ, the wrapper's values are the ones
            /// sent.
            /// </summary>
            void CreatePageLoadProcess(LoadingProgressOverlayStyle aLoadingProgressOverlayStyle = LoadingProgressOverlayStyle.SolidBackground, string aLoadingText = null, string aPathLoadingIcon = null);

            void ShowPageLoadProcess();

            void AnimatePageLoadProcess();

            void HidePageLoadProgress();

            void ChangeLoadingText(string aNewLoadingText);

            void ShowFullscreenAlertDialog(string aMessageTitle, string aMessageContent, string aDismissButtonTitle);
		}

        /// <summary>
        /// Chosen when the overlay is created. Solid hides the page behind it, while
        /// semi-transparent leaves it partly visible.
        /// </summary>
        public enum LoadingProgressOverlayStyle
        {
            SolidBackground,
            SemiTransparentBackground,
        }

    }

}
