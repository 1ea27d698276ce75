/*
 * UI tests that drive the app through text commands, such as tapping, typing and going back, as a
 * user would. Each Do call returns a text dump of the resulting screen, which the asserts search
 * for activity names, view texts, toasts and dial events. Num finds a view in a dump by a text
 * fragment, and its result becomes the target of the next command. The last test builds a CBForm
 * directly and sets its fields through Device.Invoke.
 */
using Android.Views;
using Android.Widget;
using EvvaTix;
using Xunit;

namespace RenlaTor.Tests
{
	/// <summary>The login, register, psychologist, account and consultations screens, run as a user runs them.</summary>
	public class ScreenTests : AppTest
	{
		/// <summary>
		/// The card number field is found by its hint text, not by a name.
		/// </summary>
		private const string CardNumberHint = "hint=\"1111 2222 3333 4444\"";

		public ScreenTests()
		{
			// xUnit creates a new instance for each test, so each test starts from a freshly
			// started app.
			StartApp();
		}

		[Fact]
		public void Login_refuses_a_wrong_password_then_offers_the_identifiant_again()
		{
			string screen = LogIn("faux");
			Assert.StartsWith("LoginActivity", screen);
			Assert.Contains("toast: Identifiant ou mot de passe incorrect.", screen);
			// Only the password is typed again, so the identifiant must have been kept from the
			// failed attempt.
			Do("type etPassword secret1");
			screen = Do("tap btnValider");
			Assert.StartsWith("MainActivity", screen);
			Assert.DoesNotContain("btnLogin", screen);

			Do("tap menuListView 4");
			// After menu entry 4, entry 0 shows the login form with the same identifiant already
			// filled in.
			Assert.Contains("etIdentifiant \"marie@example.com\"", Do("tap menuListView 0"));
		}

		[Fact]
		public void Register_with_a_card_typed_in_the_form()
		{
			Do("tap btnRegister");
			Do("type etMail marie@example.com");
			Do("type etPassword motdepasse");
			Do("type etPhone 0611223344");
			Do("tap cbCGU");
			string screen = Do("tap btnValider");
			// A missing card is refused before any request is sent, since no progress indicator
			// appears.
			Assert.Contains("toast: La carte bancaire est incomplète.", screen);
			Assert.DoesNotContain("progress", screen);

			// Partial digits are shown grouped while typing is in progress.
			Assert.Contains("\"4970 1012\"", Do("type " + Num(screen, CardNumberHint) + " 49701012"));
			screen = Do("type " + Num(screen, CardNumberHint) + " 4970101234567890");
			// Once 16 digits are entered, the grouped text gives way to a last-four label and a
			// Visa icon. The numeric ids 200 and 100 are the expiry and CVV fields.
			Assert.DoesNotContain("4970 1012", screen);
			Assert.Contains("AppCompatTextView \"7890\"", screen);
			Assert.Contains("ivCBType @drawable/visa_24", screen);
			Assert.Contains("200 \"03\"", Do("type 200 3"));
			Assert.Contains("200 \"12/28\"", Do("type 200 1228"));
			Do("type 100 123");

			screen = Do("tap btnValider");
			Assert.StartsWith("RegisterActivity", screen);
			// A taken e-mail leaves the user on the form, and changing only that field is enough
			// for the retry to succeed.
			Assert.Contains("toast: Cette adresse e-mail est déjà utilisée", screen);
			Do("type etMail paul@example.com");
			screen = Do("tap btnValider");
			Assert.StartsWith("MainActivity", screen);
			Assert.Contains("toast: Votre compte a été créé", screen);
		}

		[Fact]
		public void A_psychologist_screen_shows_details_calls_back_and_follows()
		{
			LogIn();
			string screen = Do("tap recyclerView 3");
			Assert.Contains("tvPresentation \"Quinze ans", screen);
			Assert.Contains("tvSpecialites \"Stress, Deuil, Vie de couple\"", screen);
			// Each day is shown as its date followed by its hour ranges, joined by commas.
			Assert.Matches("TextView \"\\d\\d/\\d\\d/\\d{4} : 09h - 12h30, 14h - 18h\"", screen);
			Assert.DoesNotContain("tvPresentationCourte", screen);

			screen = Do("tap btnCall");
			Assert.Contains("toast: Votre demande de rappel a été envoyée.", screen);
			Assert.Contains("dialled: +33145000000", screen);
			Assert.Contains("btnFollow \"Ne plus me prévenir\"", Do("tap btnFollow"));
			Assert.Contains("btnFollow \"Me prévenir quand disponible\"", Do("tap btnFollow"));

			Do("back");
			Do("tap recyclerView 5");
			screen = Do("tap btnCall");
			Assert.Contains("toast: Ambre n'est pas disponible", screen);
			// An unavailable psychologist gets a toast, and the number is never dialled.
			Assert.DoesNotContain("dialled", screen);
		}

		[Fact]
		public void The_account_changes_phone_password_and_card()
		{
			LogIn();
			string screen = Do("tap menuListView 0");
			Assert.Contains("tvIdentifiant \"marie@example.com\"", screen);
			Assert.Contains("etPhone \"0612345678\"", screen);
			Assert.Contains("AppCompatTextView \"7890\"", screen);
			Assert.Contains("200 \"03/28\"", screen);
			// A stored card shows its last four digits and expiry, and the CVV is masked.
			Assert.Contains("100 \"XXX\"", screen);

			Do("type etPhone 0699887766");
			Do("type etCurrentPassword secret1");
			Do("type etNewPassword secret2");
			screen = Do("type 100 4");
			// Typing a CVV for the stored card clears the expiry back to its hint. Tapping the
			// "XXXX" label reopens number entry.
			Assert.Contains("200 hint=\"MM/AA\"", screen);
			screen = Do("tap " + Num(screen, "AppCompatTextView \"XXXX\""));
			Do("type " + Num(screen, CardNumberHint) + " 5105105105105100");
			Do("type 200 0730");
			screen = Do("tap btnSave");
			Assert.StartsWith("MonCompteActivity", screen);
			// A one-digit CVV keeps the form incomplete, so the save stays on the account screen.
			Assert.Contains("toast: La carte bancaire est incomplète.", screen);
			Do("type 100 456");
			screen = Do("tap btnSave");
			Assert.StartsWith("MainActivity", screen);
			Assert.Contains("toast: Vos informations ont été enregistrées.", screen);

			screen = Do("tap menuListView 0");
			Assert.Contains("etPhone \"0699887766\"", screen);
			Assert.Contains("AppCompatTextView \"5100\"", screen);
			Assert.Contains("200 \"07/30\"", screen);
			Assert.Contains("ivCBType @drawable/mastercard_24", screen);
			Do("back");
			Do("tap menuListView 4");
			// Logging in with the new password proves the password change was saved.
			Assert.StartsWith("MainActivity", LogIn("secret2"));
		}

		[Fact]
		public void My_consultations_lists_each_one()
		{
			LogIn();
			string screen = Do("tap menuListView 1");
			Assert.Matches("TextView \"Clémence - \\d\\d/\\d\\d/\\d{4} 20:15 - 20 minutes - 52.25 €\"", screen);
			// Consultations are shown as name, date and time, duration, then price in euros.
			Assert.Contains("- 7 minutes -", screen);
		}

		[Fact]
		public void CBForm_steps_editing_and_validity()
		{
			CBForm form = null;
			Device.Invoke(() => form = new CBForm(ELVOZAApplication.AppContext));
			// Children 1 to 4 are, in order, the number, CVV and expiry fields and the closing
			// label.
			EditText number = (EditText)form.GetChildAt(1), cvv = (EditText)form.GetChildAt(2), exp = (EditText)form.GetChildAt(3);
			TextView end = (TextView)form.GetChildAt(4);
			Device.Invoke(() => number.Text = "497010123456789");
			// The expiry stays hidden until the number has 16 digits.
			Assert.Equal(ViewStates.Gone, exp.Visibility);
			Device.Invoke(() => { number.Text = "4970101234567890"; exp.Text = "13"; cvv.Text = "12"; });
			Assert.Equal(ViewStates.Visible, exp.Visibility);
			Assert.Equal("1", exp.Text);
			Assert.False(form.IsValid);
			Device.Invoke(() => { exp.Text = "0429"; cvv.Text = "123"; });
			Assert.True(form.IsValid);
			Assert.Equal(4, form.ExpMonth);
			Assert.Equal(29, form.ExpYear);
			// A newly typed card counts as not edited.
			Assert.False(form.IsEdited);
			Device.Invoke(() => end.PerformClick());
			Assert.Equal(ViewStates.Visible, number.Visibility);

			// Loading a stored card fills the expiry and makes the form valid without a number or
			// CVV.
			Device.Invoke(() => form.SetEditingCB("1234", 11, 27, CBType.MasterCard));
			Assert.Equal("11/27", exp.Text);
			Assert.True(form.IsValid);
			Assert.False(form.IsEdited);
			Device.Invoke(() => exp.Text = "1");
			// Changing the stored expiry marks the card as edited, clears the number and CVV, and
			// makes the form invalid until they are typed again.
			Assert.True(form.IsEdited);
			Assert.Equal("", number.Text);
			Assert.Equal("", cvv.Text);
			Assert.False(form.IsValid);
		}
	}
}
