/*
 * Builds a card entry control in code as a two-step row: first a single card number field, then
 * the last four digits beside the expiry and CVV fields. Text-change handlers on the three fields
 * reformat input through ELVOZA, move focus forward, and switch to step two once the number is
 * complete. The logo follows the detected card type. SetEditingCB preloads a saved card with
 * masked values. The isEditing, hasCleared and isEdited flags then make the first keystroke in any
 * field wipe the others, and disableAfterTextChangeEvent stops the preload itself from triggering
 * that wipe.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Text;
using EvvaTix;
using System.Text.RegularExpressions;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Graphics;
using Android.Support.V7.Widget;

namespace RenlaTor
{
	public class CBForm : RelativeLayout
	{
		/// <summary>
		/// Card logo at the left edge; updateCBTypeImage swaps its drawable.
		/// </summary>
		private ImageView ivCBType;
		private AppCompatEditText etCardNumber;
		/// <summary>
		/// Shows the last four digits in step two; tapping it returns to step one.
		/// </summary>
		private AppCompatTextView tvEndNumber;
		private AppCompatEditText etExp;
		private AppCompatEditText etCVV;

		private const char SEPARATOR_CARD_NUMBER = ' ';
		private const char SEPARATOR_EXP_DATE = '/';

		public CBForm(Context context) : base(context)
		{
			Initialize();
		}

		public CBForm(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public CBForm(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			// Logo type CB.
			ivCBType = new ImageView(Context);
			RelativeLayout.LayoutParams ivCBTypeParams = new RelativeLayout.LayoutParams(50.DpToPx(Context), ViewGroup.LayoutParams.WrapContent);
			ivCBTypeParams.AddRule(LayoutRules.CenterVertical);
			ivCBTypeParams.AddRule(LayoutRules.AlignParentLeft);
			ivCBType.LayoutParameters = ivCBTypeParams;
			// The Id lets etCardNumber's RightOf rule place the number field after the logo.
			ivCBType.Id = Resource.Id.ivCBType;
			ivCBType.SetImageResource(Resource.Drawable.ic_cbgrey_24);
			this.AddView(ivCBType);

			// Step 1 : Ask number only.
			etCardNumber = new AppCompatEditText(Context);
			RelativeLayout.LayoutParams etCardNumberParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			etCardNumberParams.AddRule(LayoutRules.RightOf, ivCBType.Id);
			etCardNumberParams.AddRule(LayoutRules.CenterVertical);
			etCardNumberParams.AddRule(LayoutRules.AlignRight);
			etCardNumber.LayoutParameters = etCardNumberParams;
			// 19 characters hold 16 digits plus three separators, matching the 16-digit check in
			// IsValidNumber.
			etCardNumber.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(19) });
			etCardNumber.InputType = InputTypes.ClassNumber;
			// The hint goes through the same formatter, so it shows the same grouping as typed
			// input.
			etCardNumber.Hint = ELVOZA.FormatCreditCardNumber("1111222233334444", CBForm.SEPARATOR_CARD_NUMBER);
			etCardNumber.SetBackgroundResource(Android.Resource.Color.Transparent);

			this.AddView(etCardNumber);

			// CVV
			etCVV = new AppCompatEditText(this.Context);
			RelativeLayout.LayoutParams etCVVParams = new RelativeLayout.LayoutParams(50.DpToPx(Context), ViewGroup.LayoutParams.WrapContent);
			etCVVParams.AddRule(LayoutRules.AlignParentRight);
			etCVVParams.AddRule(LayoutRules.CenterVertical);
			etCVV.LayoutParameters = etCVVParams;
			// Fixed Ids 100 and 200 give the RelativeLayout rules targets: etExp sits left of
			// etCVV, and tvEndNumber sits left of etExp.
			etCVV.Id = 100;
			etCVV.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(3) });
			etCVV.Hint = "CVV";
			etCVV.InputType = InputTypes.ClassNumber;
			etCVV.TextAlignment = TextAlignment.Center;
			etCVV.Gravity = GravityFlags.Center;

			this.AddView(etCVV);

			// Date Exp
			etExp = new AppCompatEditText(this.Context);
			RelativeLayout.LayoutParams etExpParams = new RelativeLayout.LayoutParams(70.DpToPx(this.Context), ViewGroup.LayoutParams.WrapContent);
			etExpParams.AddRule(LayoutRules.LeftOf, etCVV.Id);
			etExpParams.AddRule(LayoutRules.CenterVertical);
			etExp.LayoutParameters = etExpParams;
			etExp.Hint = "MM" + CBForm.SEPARATOR_EXP_DATE + "AA";
			// Five characters fit the MM/AA form, two digits, separator, two digits.
			etExp.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(5) });
			etExp.InputType = InputTypes.ClassNumber;
			etExp.Id = 200;
			etExp.Gravity = GravityFlags.Center;
			etExp.TextAlignment = TextAlignment.Center;

			this.AddView(etExp);

			tvEndNumber = new AppCompatTextView(this.Context);
			RelativeLayout.LayoutParams tvEndNumberparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
			tvEndNumberparams.AddRule(LayoutRules.LeftOf, etExp.Id);
			tvEndNumberparams.AddRule(LayoutRules.CenterVertical);
			tvEndNumber.LayoutParameters = tvEndNumberparams;
			tvEndNumber.Gravity = GravityFlags.Center;

			this.AddView(tvEndNumber);

			etExp.NextFocusDownId = etCVV.Id;

			// The form always starts in step one with only the number field visible.
			Step1_Views();

			etCardNumber.RequestFocus();
			etCardNumber.AfterTextChanged += (sender, e) => 
			{
				// Set while SetEditingCB writes its preloaded values, so these writes are not
				// treated as user edits.
				if (disableAfterTextChangeEvent)
				{
					return;
				}

				// The first user edit after SetEditingCB clears the masked values in the other
				// fields, so saved and newly typed data are never mixed. hasCleared makes this
				// happen only once.
				if (isEditing && !hasCleared)
				{
					hasCleared = true;
					isEdited = true;
					tvEndNumber.Text = string.Empty;
					etExp.Text = string.Empty;
					etCVV.Text = string.Empty;
					updateCBTypeImage(CBType.Unknown);
				}

				System.Console.WriteLine("k");
				string formattedString = ELVOZA.FormatCreditCardNumber(etCardNumber.Text, CBForm.SEPARATOR_CARD_NUMBER);

				// Assigning Text raises AfterTextChanged again. The nested call reaches the
				// comparison and only rewrites the text if formatting changes it again.
				if (!etCardNumber.Text.Equals(formattedString))
				{
					etCardNumber.Text = formattedString;
					etCardNumber.SetSelection(etCardNumber.Text.Length);
				}

				// A full-length number shows its last four digits, picks the logo, switches to
				// step two and moves focus to the expiry field.
				if (etCardNumber.Text.Length == 19)
				{
					string endNumber = etCardNumber.Text.Substring(etCardNumber.Text.Length - 4);
					tvEndNumber.Text = endNumber;

					updateCBTypeImage();

					Step2_Views();
					etExp.RequestFocus();
				}
			};

			tvEndNumber.Clickable = true;
			tvEndNumber.Click += delegate
			{
				Step1_Views();
				etCardNumber.RequestFocus();
			};

			etExp.AfterTextChanged += (sender, e) =>
			{
				if (disableAfterTextChangeEvent)
				{
					return;
				}

				if (isEditing && !hasCleared)
				{
					hasCleared = true;
					isEdited = true;
					etCardNumber.Text = string.Empty;
					tvEndNumber.Text = "XXXX";
					etCVV.Text = string.Empty;
					updateCBTypeImage(CBType.Unknown);
				}

				string formattedString = ELVOZA.FormatExpirationDate(etExp.Text, CBForm.SEPARATOR_EXP_DATE, false);

				if (!etExp.Text.Equals(formattedString))
				{
					etExp.Text = formattedString;
					etExp.SetSelection(etExp.Text.Length);
				}

				// A five-character expiry such as 07/25 is complete, so focus moves on to the CVV.
				if (etExp.Text.Length == 5)
				{
					etCVV.RequestFocus();
				}
			};

			etCVV.AfterTextChanged += (sender, e) =>
			{
				if (disableAfterTextChangeEvent)
				{
					return;
				}

				if (isEditing && !hasCleared)
				{
					hasCleared = true;
					isEdited = true;
					etCardNumber.Text = string.Empty;
					tvEndNumber.Text = "XXXX";
					etExp.Text = string.Empty;
					updateCBTypeImage(CBType.Unknown);
				}
			};
		}

		private void Step1_Views()
		{
			etCardNumber.Visibility = ViewStates.Visible;
			tvEndNumber.Visibility = ViewStates.Gone;
			etExp.Visibility = ViewStates.Gone;
			etCVV.Visibility = ViewStates.Gone;
		}

		private void Step2_Views()
		{
			etCardNumber.Visibility = ViewStates.Gone;
			tvEndNumber.Visibility = ViewStates.Visible;
			etExp.Visibility = ViewStates.Visible;
			etCVV.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Uses the stripped card number. If the type cannot be detected, it shows the generic CB
		/// logo instead of the grey placeholder.
		/// </summary>
		private void updateCBTypeImage()
		{
			CBType cbType = ELVOZA.CBTypeFromNumber(this.CardNumber);

			if (cbType == CBType.Unknown)
			{
				cbType = CBType.CB;
			}

			updateCBTypeImage(cbType);
		}

		private void updateCBTypeImage(CBType cbType)
		{
			int imageResId = 0;

			switch (cbType)
			{
				case CBType.Visa:
					imageResId = Resource.Drawable.visa_24;
					break;

				case CBType.MasterCard:
					imageResId = Resource.Drawable.mastercard_24;
					break;

				case CBType.CB:
					imageResId = Resource.Drawable.cb_24;
					break;
				case CBType.Unknown:
					imageResId = Resource.Drawable.ic_cbgrey_24;
					break;
			}

			ivCBType.SetImageResource(imageResId);
		}

		private bool isEditing;
		private bool hasCleared;
		private bool isEdited;
		private bool disableAfterTextChangeEvent;
		private CBType editingCBType;

		/// <summary>
		/// Example: month 7 and year 25 become "07/25" before formatting. The CVV shows "XXX",
		/// which IsValidCVV accepts until the user edits.
		/// </summary>
		public void SetEditingCB(string lastDigits, int expMonth, int expYear, CBType cbType)
		{
			isEditing = true;

			string expDate = string.Empty;

			if (expMonth < 10)
			{
				expDate += "0" + expMonth;
			}
			else
			{
				expDate += expMonth + "";

			}
			expDate += CBForm.SEPARATOR_EXP_DATE;
			expDate += expYear;

			tvEndNumber.Text = lastDigits;

			// Turned off again before Step2_Views, so later typing goes through the handlers
			// normally.
			disableAfterTextChangeEvent = true;
			etExp.Text = ELVOZA.FormatExpirationDate(expDate, CBForm.SEPARATOR_EXP_DATE, addSep: true);
			etCVV.Text = "XXX";
			editingCBType = cbType;
			updateCBTypeImage(editingCBType);
			disableAfterTextChangeEvent = false;

			Step2_Views();
		}

		public bool IsValid
		{
			get
			{
				return IsValidNumber && IsValidExp && IsValidCVV;
			}
		}

		private bool IsValidNumber
		{
			get
			{
				// An untouched saved card holds no digits in etCardNumber, so its number counts as
				// valid until the first edit clears it.
				if (isEditing && !hasCleared)
				{
					return true;
				}

				return this.CardNumber.Length == 16;
			}
		}

		private bool IsValidExp
		{
			get
			{
				// Accepts one or two digits on each side of the slash. For example, 7/25 and 07/25
				// match, but 0725 does not.
				Regex regex = new Regex(@"^\d{1,2}\/\d{1,2}$");

				var matches = regex.Matches(this.etExp.Text);
				return matches.Count == 1;
			}
		}

		private bool IsValidCVV
		{
			get
			{
				if (isEditing && etCVV.Text.Equals("XXX"))
				{
					return true;
				}

				return this.etCVV.Text.Length == 3;
			}
		}

		public string CardNumber
		{
			get
			{
				// Removes the separators, so "1111 2222 3333 4444" yields the 16 digits.
				return etCardNumber.Text.Replace(CBForm.SEPARATOR_CARD_NUMBER.ToString(), string.Empty).Trim();
			}
		}

		public int ExpMonth
		{
			get
			{
				// Expects text that passes IsValidExp. Without the separator, Split returns one
				// part, and ExpYear's index 1 has nothing to read.
				return System.Convert.ToInt16(etExp.Text.Split(CBForm.SEPARATOR_EXP_DATE)[0]);
			}
		}

		public int ExpYear
		{
			get
			{
				return System.Convert.ToInt16(etExp.Text.Split(CBForm.SEPARATOR_EXP_DATE)[1]);
			}
		}

		public string CVV
		{
			get
			{
				return this.etCVV.Text;
			}
		}

		/// <summary>
		/// Becomes true once the first edit after SetEditingCB has cleared the preloaded values. It
		/// stays false for a form that was never preloaded.
		/// </summary>
		public bool IsEdited
		{
			get
			{
				return this.isEdited;
			}
		}
	}
}
