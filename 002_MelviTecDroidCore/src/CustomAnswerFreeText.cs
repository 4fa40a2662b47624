/*
 * Presents an editable answer box for a question, either multi-line free text or a three-line
 * number field, and reports the typed answer when the box loses focus. Every setter stores its
 * value and then calls ConstructSegments, which rebuilds the text, input type, padding and
 * LinearLayout parameters from the current fields. Focus changes feed RaiseResponseChangedEvent,
 * which publishes the position, question ID and live text to subscribers. The Back key clears
 * focus, so dismissing the keyboard also publishes the answer.
 */
using System;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.App;
using Android.Runtime;
using Android.Text;
using Android.Util;

namespace MelviTec.DroidCore
{
	/// <summary>
	/// Custom View for Free Text 
	/// They can be Integer as well
	/// </summary>
	public class CustomAnswerFreeText : EditText, Android.Views.View.IOnFocusChangeListener
	{
		#region API

		public enum ResponseType { FreeText, Integer };

		public CustomAnswerFreeText(Context context) : base(context)
		{
			m_context = context;
			// m_responseText has no initializer, so it is set here before ConstructSegments copies
			// it into the view.
			m_responseText = "";
			ConstructSegments();
		}

		public CustomAnswerFreeText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			m_context = context;
			m_responseText = "";
			ConstructSegments();
		}

		public int PositionHolder
		{
			get { return this.m_positionHolder; }
			set { this.m_positionHolder = value; }
		}

		public ResponseType UserResponseType
		{
			get { return m_responseType; }
			// Changing the type re-runs ConstructSegments, which switches the input type and
			// layout width. Until this is set the type is FreeText, the enum's default value.
			set { m_responseType = value; ConstructSegments(); }
		}

		public int EvalQuestionID
		{
			get { return m_evalQuestionID; }
			set { this.m_evalQuestionID = value; }
		}

		public string UserResponseText
		{
			get { return m_responseText; }
			// This replaces whatever the user typed, because ConstructSegments calls SetText with
			// the stored value.
			set { m_responseText = value; ConstructSegments(); }
		}

		public Color TextColor
		{
			get { return m_textColor; }
			set { m_textColor = value; ConstructSegments(); }
		}

		public Color BackColor
		{
			get {return this.m_backgroundColor; }
			set { this.m_backgroundColor = value; ConstructSegments(); }
		}

		public Color SelectedBackColor
		{
			get { return this.m_selectedBackColor; }
			set { this.m_selectedBackColor = value; ConstructSegments(); }
		}
		#endregion

		public void ClearClassView()
		{
			// Only the fields change here, and ConstructSegments is not called. Setting the
			// position to -1 stops RaiseResponseChangedEvent from firing for this view until a new
			// position is assigned.
			this.m_responseText = "";
			this.EvalQuestionID = -1;
			this.m_positionHolder = -1;
		}


		#region Private

		void ConstructSegments()
		{
			
			this.SetText(this.m_responseText, TextView.BufferType.Normal);
			this.OnFocusChangeListener = this;

			// All three colour fields are reloaded from the hex constants on every rebuild.
			this.m_textColor = AndroidUtility.ParseHexStringToColor(c_TextColor);
			this.m_backgroundColor = AndroidUtility.ParseHexStringToColor(c_BackgroundColor);
			this.m_selectedBackColor = AndroidUtility.ParseHexStringToColor(c_SelectedColor);

			this.SetPadding(AndroidUtility.ConvertDpToPixels(this, 5f),
			                AndroidUtility.ConvertDpToPixels(this, 5f),
			                AndroidUtility.ConvertDpToPixels(this, 5f),
			                AndroidUtility.ConvertDpToPixels(this, 5f));

			// Integer answers get a numeric keyboard with a Done action and a fixed 150 dp width.
			// Free text spans the parent width and wraps instead of scrolling sideways.
			if(this.m_responseType == ResponseType.Integer)
			{
				this.InputType = InputTypes.ClassNumber;
				this.ImeOptions = ImeAction.Done;	
				LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 150f), LinearLayout.LayoutParams.WrapContent);
				lp.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10f),AndroidUtility.ConvertDpToPixels(this, 10f),AndroidUtility.ConvertDpToPixels(this, 10f),AndroidUtility.ConvertDpToPixels(this, 10f));
				this.LayoutParameters = lp;
			}
			else
			{
				this.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;
				this.SetSingleLine(false);
				this.VerticalScrollBarEnabled = true;
				this.SetHorizontallyScrolling(false);


				LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
				lp.Gravity = GravityFlags.Top;
				lp.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10f),AndroidUtility.ConvertDpToPixels(this, 10f),AndroidUtility.ConvertDpToPixels(this, 10f),AndroidUtility.ConvertDpToPixels(this, 10f));
				this.LayoutParameters = lp;
			}
			// Both kinds are fixed to exactly three visible lines, aligned to the top.
			this.SetLines(3);
			this.SetMaxLines(3);
			this.Gravity = GravityFlags.Top;
		}

		void RaiseResponseChangedEvent()
		{
			// Nothing is raised without subscribers or while the position is negative, for example
			// after ClearClassView sets it to -1. TextResponse carries the live Text, not
			// m_responseText.
			if(this.EvalFreeTextResponseChanged != null && this.m_positionHolder >= 0)
			{
				EvalFreeTextResponseChangedEventArgs e = new EvalFreeTextResponseChangedEventArgs();
				e.CellPosition = m_positionHolder;
				e.EvalQuestionID = this.m_evalQuestionID;
				e.TextResponse = this.Text;
				this.EvalFreeTextResponseChanged(this, e);
			}
		}

		//=================EditText Events======================

		public override bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			// Pressing Back while the keyboard is up clears focus. That calls OnFocusChange with
			// false, which publishes the answer. The base call still runs, so the key keeps its
			// normal handling.
			if (e.KeyCode == Keycode.Back)
			{
				ClearFocus();
			}
			return base.OnKeyPreIme(keyCode, e);
		}
		public void OnFocusChange(View v, bool hasFocus)
		{
			// Only losing focus raises the event; gaining focus does nothing.
			if (!hasFocus)
			{
				RaiseResponseChangedEvent();
			}
		}
		#endregion

		public event EventHandler<EvalFreeTextResponseChangedEventArgs> EvalFreeTextResponseChanged;
		Context m_context;
		private int m_positionHolder = -1;
		private int m_evalQuestionID = -1;
		const string c_TextColor = "#000000";
		const string c_BackgroundColor = "#FFFFFF";
		const string c_SelectedColor = "#D7E6F5";
		Color m_textColor, m_backgroundColor, m_selectedBackColor;
		ResponseType m_responseType;
		string m_responseText;

		#region Event Args

		/// <summary>
		/// Free text response changed event arguments.
		/// </summary>
		public class EvalFreeTextResponseChangedEventArgs : EventArgs
		{
			public int CellPosition { get; set; }

			public int EvalQuestionID{get;set;}

			public string TextResponse { get; set;}
		}

		#endregion
	}
}
