/*
 * Shows an evaluation question's answer options as a vertical radio group, with a divider and a
 * radio button for each option and a multi-line text box after them. Setting the answer list, the
 * user's answer or any color property rebuilds every child view through ConstructSegments, which
 * re-checks the button whose option ID matches the held answer. Checking a button or moving focus
 * away from the text box updates the held EvaluationResponse and raises EvalRadioResponseChanged
 * with position, question ID, option ID and text. OasisEditText reports a released Back key before
 * the keyboard handles it, and the group then clears the box's focus so its focus-loss handler can
 * save the text.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using MelviTec.BusinessModel;

using Java.Lang;

namespace MelviTec.DroidXCore
{
	public class CustomAnswerRadioGroup: RadioGroup
	{
		#region "Fields"
		/// <summary>
		/// Starts at -1 and is reset to -1 by ClearClassView; it is only passed through as
		/// CellPosition in the event args.
		/// </summary>
		private		int								m_positionHolder = -1;
		private		int								m_evalQuestionID = -1;
		private		List<View>						m_dividerList;
		private		List<RadioButton>				m_answerButtonList;
		private		OasisEditText					m_userTextResponse;
		private		Context							m_context;
		/// <summary>
		/// Number of option rows that ConstructSegments builds; zero after construction and after
		/// ClearClassView, so no rows appear until AnswerList is assigned.
		/// </summary>
		private		int								m_viewCount;
		
		#endregion

		#region "Constants"
		private		const string					c_TextColor = "#000000";
		private		const string					c_BackgroundColor = "#FFFFFF";
		private		const string					c_SelectedColor = "#D7E6F5";
		#endregion

		#region "Properties"
		public List<RadioButton> AnswerButtonList
		{
			get { return m_answerButtonList; }
		}

		public int PositionHolder
		{
			get
			{
				return m_positionHolder;
			}

			set
			{
				m_positionHolder = value;
			}
		}

		public int EvalQuestionID
		{
			get
			{
				return m_evalQuestionID;
			}

			set
			{
				m_evalQuestionID = value;
			}
		}

		private		Color							m_textColor;
		private		Color							m_backgroundColor;
		private		Color							m_selectedBackColor;
		public List<EvaluationAnswerOption> AnswerList
        { 
			get
			{
				return  m_answerOptionList;
			}
			
			set
			{
				m_answerOptionList = value;
				// The count is taken before the rebuild, so a null list throws here rather than
				// inside ConstructSegments.
				m_viewCount = m_answerOptionList.Count;
				ConstructSegments();
			}
		}
		private		List<EvaluationAnswerOption>	m_answerOptionList;

		public EvaluationResponse UserAnswer { 
			get
			{
				return  m_userAnswer;
			}
			
			set
			{
				m_userAnswer = value;
				// Rebuilding re-runs the ID match, so the checked button and the text box follow
				// the newly assigned answer.
				ConstructSegments();
			}
		}	
		private		EvaluationResponse				m_userAnswer;

		public OasisEditText UserTextResponse
        { get { return m_userTextResponse; } }

		public Color TextColor
        {
			get
			{
				return m_textColor;
			}
			set
			{
				m_textColor = value;
				ConstructSegments();
			}
        }

		public Color BackColor 
		{
			get
			{
				return m_backgroundColor;
			}
			set
			{
				m_backgroundColor = value;
				ConstructSegments();
			}
		}

		public Color SelectedBackColor 
		{
			get
			{
				return m_selectedBackColor;
			}
			set
			{
				m_selectedBackColor = value;
				ConstructSegments();
			}
		}

		private		string							_responseText;
		
		#endregion

		public CustomAnswerRadioGroup(Context context): base(context)
		{
			m_context = context;
			m_answerButtonList = new List<RadioButton>();
			m_dividerList = new List<View>();
			m_viewCount = 0;
			ConstructSegments();
		}

		public CustomAnswerRadioGroup(Context context, IAttributeSet attrs): base(context, attrs)
		{
			m_context = context;
			m_answerButtonList = new List<RadioButton>();
			m_dividerList = new List<View>();
			m_viewCount = 0;
			ConstructSegments();
		}

		private void ConstructSegments()
		{
			// Only views held in the two lists and the text box are removed, so any other child of
			// the group survives a rebuild.
			foreach(var v in m_answerButtonList)
			{ 
				RemoveView(v);
			}
			m_answerButtonList.Clear();
			foreach(var v in m_dividerList)
			{
				RemoveView(v);
			}
			m_dividerList.Clear();
			RemoveView(m_userTextResponse);

			m_textColor = AndroidUtility.ParseHexStringToColor(c_TextColor);
			m_backgroundColor = AndroidUtility.ParseHexStringToColor(c_BackgroundColor);
			m_selectedBackColor = AndroidUtility.ParseHexStringToColor(c_SelectedColor);

			Orientation = Orientation.Vertical;

			ClipToOutline = true;

			SetPadding(
				AndroidUtility.ConvertDpToPixels(this, 2), 
				AndroidUtility.ConvertDpToPixels(this, 2), 
				AndroidUtility.ConvertDpToPixels(this, 2),
				AndroidUtility.ConvertDpToPixels(this, 2));
			// Each pass adds a divider and then a button, so children alternate divider, button,
			// divider, button, with the text box added last.
			for(int index = 0; index < m_viewCount; index++)
			{
				View newDivider = new View(m_context);
				newDivider.SetBackgroundColor(Color.LightGray);
				
				RadioGroup.LayoutParams dividerParams = new RadioGroup.LayoutParams(RadioGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(m_context, 2));
				dividerParams.SetMargins(AndroidUtility.ConvertDpToPixels(m_context, 5), AndroidUtility.ConvertDpToPixels(m_context, 4), AndroidUtility.ConvertDpToPixels(m_context, 5), AndroidUtility.ConvertDpToPixels(m_context, 4));
				dividerParams.Weight = 1;
				dividerParams.Gravity = GravityFlags.Center;
				
				
				newDivider.LayoutParameters = dividerParams;
				
				AddView(newDivider);
				m_dividerList.Add(newDivider);
				
				RadioButton newAnswerButton = new RadioButton(m_context);
				newAnswerButton.SetBackgroundColor(Color.White);
				// changed from setting Text to SetText because xamarin didn't like Text out of the box.  
				newAnswerButton.SetText(m_answerOptionList[index].AnswerOptionText, TextView.BufferType.Normal);
				// The button is new, so removing first has nothing to detach; it keeps a single
				// handler attached.
				newAnswerButton.CheckedChange -= _newAnswerButton_CheckedChange;
				newAnswerButton.CheckedChange += _newAnswerButton_CheckedChange;

				RadioGroup.LayoutParams itemParams = new RadioGroup.LayoutParams(
					RadioGroup.LayoutParams.MatchParent, RadioGroup.LayoutParams.WrapContent);
				itemParams.Weight = 1;
				itemParams.Gravity = GravityFlags.Left;
				newAnswerButton.LayoutParameters = itemParams;
				AddView(newAnswerButton);
				m_answerButtonList.Add(newAnswerButton);

				// The saved choice is matched by option ID, not by position; with no saved answer
				// no button is checked.
				if(m_userAnswer != null && m_userAnswer.EvaluationAnswerOptionID == m_answerOptionList[index].EvaluationAnswerOptionID)
				{
					Check(newAnswerButton.Id);
				}
				
			}

			// A fresh text box is made on every rebuild and starts hidden; it is shown only when a
			// checked option requires a typed response.
			m_userTextResponse = new OasisEditText(m_context);

			m_userTextResponse.Visibility = ViewStates.Gone;
			m_userTextResponse.BackKeyPressed -= new EventHandler(EdittextAnswerOnRadioGroup_BackPressed);
			m_userTextResponse.BackKeyPressed += new EventHandler(EdittextAnswerOnRadioGroup_BackPressed);
			m_userTextResponse.FocusChange -= EdittextAnswerOnRadioGroup_FocusChange;
			m_userTextResponse.FocusChange += EdittextAnswerOnRadioGroup_FocusChange;
			for(int i = 0; i < m_viewCount; i++)
			{
				if(m_answerOptionList[i].DoRequireUserTextResponse && m_answerButtonList[i].Checked)
				{
					// A button checked at this point was checked by the ID match above, which
					// needs m_userAnswer to be non-null, so its saved text can be restored.
					m_userTextResponse.SetText(m_userAnswer.UserTextResponse, TextView.BufferType.Normal);
					m_userTextResponse.Visibility = ViewStates.Visible;
				}
			}
			LinearLayout.LayoutParams editTextparams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			m_userTextResponse.LayoutParameters = editTextparams;
			AddView(m_userTextResponse);
		}

		/// <summary>
		/// A radio group raises CheckedChange on both the button being unchecked and the one being
		/// checked; only the checked one, found in m_answerButtonList, is handled.
		/// </summary>
		private void _newAnswerButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			RadioButton r = sender as RadioButton;
			int p = m_answerButtonList.IndexOf(r);
			if(p >= 0)
			{
				if(r.Checked)
				{
					var ao = m_answerOptionList[p];
					// Only a different option replaces the response text. For example, moving from
					// an option without text to one that requires it copies the box's current
					// contents, while tapping the already chosen option keeps the saved text.
					if(m_userAnswer == null || m_userAnswer.EvaluationAnswerOptionID != ao.EvaluationAnswerOptionID)
					{
						if(m_userAnswer == null)
						{
							m_userAnswer = new EvaluationResponse();
						}
						m_userAnswer.EvaluationAnswerOptionID = ao.EvaluationAnswerOptionID;
						if(ao.DoRequireUserTextResponse)
						{
							m_userAnswer.UserTextResponse = m_userTextResponse.Text;
						}
						else
						{
							// An option that needs no text stores an empty string, so switching
							// away discards any earlier typed response.
							m_userAnswer.UserTextResponse = "";
						}
					}
					if(ao.DoRequireUserTextResponse)
					{
						m_userTextResponse.SetText(m_userAnswer.UserTextResponse, TextView.BufferType.Normal);
						m_userTextResponse.Visibility = ViewStates.Visible;
					}
					else
					{
						m_userTextResponse.Visibility = ViewStates.Gone;
					}
					// Raised on every handled check, even when the same option is picked again.
					RaiseResponseChangedEvent();
				} // end if check
			} // end if positive index position
		}// end _newAnswerButton_CheckedChange

		/// <summary>
		/// Builds the args from the held state only when a handler is subscribed; the option ID is
		/// read with .Value, so it must already hold a value.
		/// </summary>
		private void RaiseResponseChangedEvent()
        {
			if(EvalRadioResponseChanged != null)
            {
				EvalRadioResponseChangedEventArgs evalRadioResponseChangedEventArgs = new EvalRadioResponseChangedEventArgs();
				evalRadioResponseChangedEventArgs.CellPosition = m_positionHolder;
				evalRadioResponseChangedEventArgs.EvalQuestionID = m_evalQuestionID;
				evalRadioResponseChangedEventArgs.SelectedAnswerOptionID = m_userAnswer.EvaluationAnswerOptionID.Value;
				evalRadioResponseChangedEventArgs.TextResponse = m_userAnswer.UserTextResponse;

				EvalRadioResponseChanged?.Invoke(this, evalRadioResponseChangedEventArgs);

			}
		}

		public event EventHandler<EvalRadioResponseChangedEventArgs> EvalRadioResponseChanged;

		// Define the EventArgs that is going to contain your custom properties
		public class EvalRadioResponseChangedEventArgs: System.EventArgs
		{
			// Your custom property(ies)
			public int CellPosition { get; set; }
			/// <summary>
			/// Copied from the group's EvalQuestionID, which is -1 unless set.
			/// </summary>
			public int EvalQuestionID { get; set; }
			public int SelectedAnswerOptionID { get; set; }
			public string TextResponse { get; set; }
			
		
		}

		/// <summary>
		/// Saves only on focus loss and only when the text differs from the stored response, so
		/// typing alone raises no event.
		/// </summary>
		private void EdittextAnswerOnRadioGroup_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if(!e.HasFocus)
			{
				OasisEditText edittextAnswer = sender as OasisEditText;
				if(m_userAnswer.UserTextResponse != edittextAnswer.Text)
				{
					m_userAnswer.UserTextResponse = edittextAnswer.Text;
					RaiseResponseChangedEvent();
				}
			}
		}

		/// <summary>
		/// Clearing focus on Back sends the box through the focus-loss path, which saves the text
		/// before the keyboard closes.
		/// </summary>
		private void EdittextAnswerOnRadioGroup_BackPressed(object sender, System.EventArgs e)
        {
			OasisEditText edittextAnswer = sender as OasisEditText;
			edittextAnswer.ClearFocus();
        }

		/// <summary>
		/// Removes the built views and resets the state without rebuilding; the answer becomes a
		/// new empty EvaluationResponse rather than null.
		/// </summary>
		public void ClearClassView()
        {
			foreach(var v in m_answerButtonList)
			{
				RemoveView(v);
			}
			m_answerButtonList.Clear();
			foreach(var v in m_dividerList)
			{
				RemoveView(v);
			}
			m_dividerList.Clear();
			RemoveView(m_userTextResponse);

			m_viewCount = 0;
				m_positionHolder = -1;
				m_evalQuestionID = -1;
				m_answerOptionList = new List<EvaluationAnswerOption>();
				m_userAnswer = new EvaluationResponse();
				_responseText = "";
		}// end ClearClassView
	}

	/// <summary>
	/// An edit text with a fixed three-line height, a bordered background and top-aligned text,
	/// which also raises an event when Back is released.
	/// </summary>
	public class OasisEditText: EditText
    {
		#region constructor
		Context m_context;
		#region constructor
		public OasisEditText(Context context): base(context)
		{
			m_context = context;
			Initialize();
		}

		public OasisEditText(Context context, IAttributeSet attrs): base(context, attrs)
		{
			m_context = context;
			Initialize();
		}

		public OasisEditText(Context context, IAttributeSet attrs, int defStyle): base(context, attrs, defStyle)
		{
			m_context = context;
			Initialize();
		}

		#endregion

		public event EventHandler BackKeyPressed;
		private		void			Initialize()
		{
			// Setting both the line count and the maximum to three keeps the box at a fixed
			// three-line height.
			SetLines(3);
			SetMaxLines(3);
			Background = m_context.GetDrawable(Resource.Drawable.border_edittext_evaluation);
			Gravity = GravityFlags.Top;

  		}
		#endregion

		/// <summary>
		/// OnKeyPreIme sees the key before the input method consumes it. The event fires only on
		/// key up, so one press raises it once, and the base result is still returned so the
		/// keyboard closes as usual.
		/// </summary>
		public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
        {
            if ((e.KeyCode == Keycode.Back) && e.Action == KeyEventActions.Up && BackKeyPressed != null)
            {
                BackKeyPressed?.Invoke(this, System.EventArgs.Empty);
            }
            return base.OnKeyPreIme(keyCode, e);
        }
	}
}
