/*
 * Lists the user's consultations. A loading dialog stays up while User.Instance loads them; on
 * success it adds one TextView per consultation to consultationsList, and on failure it shows the
 * errors and adds no rows.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using EvvaTix;

namespace RenlaTor
{
	[Activity(Label = "@string/menu_event_mes_consultations")]
	public class MesConsultationsActivity : AppCompatActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.MesConsultations);

			LinearLayout consultationsList = FindViewById<LinearLayout>(Resource.Id.consultationsList);
			ProgressDialog progressDialog = Config_And.GetProgressDialogLoading(this);
			progressDialog.Show();
			User.Instance.loadConsultations(() => {
				progressDialog.Dismiss();
				foreach (Consultation c in User.Instance.Consultations) {
					TextView tvConsultation = new TextView(this);
					// Format arguments, in order: pseudo, start date, duration text from
					// ELVOZA.GetDureeString, and total cost. They must match the placeholders of
					// consultation_row.
					tvConsultation.Text = string.Format(GetString(Resource.String.consultation_row), c.Psychologue.Pseudo,
						c.DateDebut, ELVOZA.GetDureeString(c.DureeReelle), c.CoutTotal);
					consultationsList.AddView(tvConsultation);
				}
			}, () => {
				progressDialog.Dismiss();
				this.ShowErrors(null);
			}, true);
		}
	}
}
