/*
 * Details screen for Config_And.PsyDetails, read once at creation into a non-list PsyCardView.
 * When it is null, the platform card and the platform call label are shown, with no loading.
 * Otherwise the card shows at once. If HasDetails, the psychologist is loaded through ELVOZA, and
 * then the card, presentation, specialties and availability days are filled. The call button
 * passes psy, null for the platform, to ELVOZA.CallPsychologue.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using EvvaTix;

namespace RenlaTor
{
	/// <summary>
	/// Details of Config_And.PsyDetails, or the platform card when it is null.
	/// </summary>
	[Activity(Label = "@string/app_name")]
	public class PsyDetailsActivity : AppCompatActivity
	{
		private Psychologue psy;
		private PsyCardView psyCardView;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.PsyDetails);

			psy = Config_And.PsyDetails;
			psyCardView = new PsyCardView(this, false);
			FindViewById<FrameLayout>(Resource.Id.psyCardContainer).AddView(psyCardView);

			Button btnCall = FindViewById<Button>(Resource.Id.btnCall);
			btnCall.Click += delegate {
				CallPsychologue();
			};

			// Returns before any loading: the platform has no details to fetch.
			if (psy == null) {
				psyCardView.SetPsyAnonymous();
				btnCall.SetText(Resource.String.psy_call_platform);
				return;
			}
			psyCardView.Psychologue = psy;
			btnCall.SetText(Resource.String.psy_call);

			// Only when HasDetails is ShowDetails called; otherwise the lower views keep what the
			// layout holds.
			if (psy.HasDetails) {
				ProgressDialog progressDialog = Config_And.GetProgressDialogLoading(this);
				progressDialog.Show();
				ELVOZA.Instance.loadPsychologue(psy, () => {
					progressDialog.Dismiss();
					ShowDetails();
				}, false);
			}
		}

		private void ShowDetails()
		{
			// Set again so the card reflects the fields loadPsychologue filled in on this same
			// object.
			psyCardView.Psychologue = psy;
			FindViewById<TextView>(Resource.Id.tvPresentation).Text = psy.PresentationComplement;
			FindViewById<TextView>(Resource.Id.tvSpecialites).Text = psy.Specialites == null ? null : string.Join(", ", psy.Specialites);

			LinearLayout disposList = FindViewById<LinearLayout>(Resource.Id.disposList);
			// Cleared first so that a second call does not add the days twice.
			disposList.RemoveAllViews();
			Dictionary<System.DateTime, List<DisponibiliteDates>> disposByDay = psy.getDisposByDay();
			if (disposByDay == null)
				return;
			foreach (KeyValuePair<System.DateTime, List<DisponibiliteDates>> day in disposByDay) {
				// Each day's slots become hour strings via psy_dispos_format, joined by commas
				// after the day's date in psy_dispos_day.
				List<string> heures = ELVOZA.GetDisponibilitesHeures(day.Value, GetString(Resource.String.psy_dispos_format));
				TextView tvDay = new TextView(this);
				tvDay.Text = string.Format(GetString(Resource.String.psy_dispos_day), day.Key, string.Join(", ", heures));
				disposList.AddView(tvDay);
			}
		}

		private void CallPsychologue()
		{
			ProgressDialog progressDialog = Config_And.GetProgressDialogLoading(this);
			// The dialog appears only if ELVOZA invokes the first callback, and the result
			// callback dismisses it.
			ELVOZA.Instance.CallPsychologue(psy, this, () => {
				progressDialog.Show();
			}, (success, errors) => {
				progressDialog.Dismiss();
				if (success)
					Toast.MakeText(this, Resource.String.psy_call_success, ToastLength.Long).Show();
				else
					this.ShowErrors(errors);
			});
		}
	}
}
