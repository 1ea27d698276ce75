// Kept by hand in the form the Xamarin.Android build generates: one constant for each resource
// in Resources/ (that build is not available here).

namespace RenlaTor
{
	public partial class Resource
	{
		public partial class Color
		{
			public const int HeaderBgColor = 0x7f060000;
		}

		public partial class Drawable
		{
			public const int Menu = 0x7f020000;
			public const int MenuCheck = 0x7f020001;
			public const int MenuLogout = 0x7f020002;
			public const int MenuUncheck = 0x7f020003;
			public const int cb_24 = 0x7f020004;
			public const int ic_cbgrey_24 = 0x7f020005;
			public const int icon = 0x7f020006;
			public const int mastercard_24 = 0x7f020007;
			public const int notification_icon = 0x7f020008;
			public const int visa_24 = 0x7f020009;
		}

		public partial class Id
		{
			public const int etIdentifiant = 0x7f070000;
			public const int etPassword = 0x7f070001;
			public const int btnValider = 0x7f070002;
			public const int drawerLayout = 0x7f070003;
			public const int toolbar = 0x7f070004;
			public const int headerToolbar = 0x7f070005;
			public const int btnLogin = 0x7f070006;
			public const int btnRegister = 0x7f070007;
			public const int swiperefresh = 0x7f070008;
			public const int recyclerView = 0x7f070009;
			public const int menuListView = 0x7f07000a;
			public const int consultationsList = 0x7f07000b;
			public const int tvIdentifiant = 0x7f07000c;
			public const int etPhone = 0x7f07000d;
			public const int cbForm = 0x7f07000e;
			public const int etCurrentPassword = 0x7f07000f;
			public const int etNewPassword = 0x7f070010;
			public const int btnSave = 0x7f070011;
			public const int ivPhoto = 0x7f070012;
			public const int tvPseudo = 0x7f070013;
			public const int tvTarif = 0x7f070014;
			public const int tvDispo = 0x7f070015;
			public const int tvProchaineDispo = 0x7f070016;
			public const int tvPresentationCourte = 0x7f070017;
			public const int ivLang1 = 0x7f070018;
			public const int ivLang2 = 0x7f070019;
			public const int ivLang3 = 0x7f07001a;
			public const int btnFollow = 0x7f07001b;
			public const int psyCardContainer = 0x7f07001c;
			public const int btnCall = 0x7f07001d;
			public const int tvPresentation = 0x7f07001e;
			public const int tvSpecialites = 0x7f07001f;
			public const int disposList = 0x7f070020;
			public const int etMail = 0x7f070021;
			public const int cbCGU = 0x7f070022;
			public const int ivCBType = 0x7f070023;
			public const int menu_item_icon = 0x7f070024;
		}

		public partial class Layout
		{
			public const int Login = 0x7f030000;
			public const int MainLayout = 0x7f030001;
			public const int MesConsultations = 0x7f030002;
			public const int MonCompte = 0x7f030003;
			public const int PsyCard = 0x7f030004;
			public const int PsyDetails = 0x7f030005;
			public const int Register = 0x7f030006;
			public const int TextCat = 0x7f030007;
		}

		public partial class String
		{
			public const int app_name = 0x7f050000;
			public const int open_drawer = 0x7f050001;
			public const int close_drawer = 0x7f050002;
			public const int loading = 0x7f050003;
			public const int error_generic = 0x7f050004;
			public const int home_header_title = 0x7f050005;
			public const int home_header_psy = 0x7f050006;
			public const int header_login = 0x7f050007;
			public const int header_register = 0x7f050008;
			public const int menu_event_login = 0x7f050009;
			public const int menu_event_mon_compte = 0x7f05000a;
			public const int menu_event_mes_consultations = 0x7f05000b;
			public const int menu_event_memoriser_identifiant = 0x7f05000c;
			public const int menu_event_exiger_code_secret = 0x7f05000d;
			public const int menu_event_logout = 0x7f05000e;
			public const int login_identifiant = 0x7f05000f;
			public const int login_password = 0x7f050010;
			public const int login_valider = 0x7f050011;
			public const int login_error = 0x7f050012;
			public const int register_phone = 0x7f050013;
			public const int register_cgu = 0x7f050014;
			public const int register_valider = 0x7f050015;
			public const int register_success = 0x7f050016;
			public const int cb_incomplete = 0x7f050017;
			public const int psy_tarif = 0x7f050018;
			public const int psy_prochaine_dispo = 0x7f050019;
			public const int psy_disponible = 0x7f05001a;
			public const int psy_en_consultation = 0x7f05001b;
			public const int psy_absent = 0x7f05001c;
			public const int psy_follow = 0x7f05001d;
			public const int psy_unfollow = 0x7f05001e;
			public const int psy_follow_notifications_off = 0x7f05001f;
			public const int psy_anonymous_pseudo = 0x7f050020;
			public const int psy_anonymous_presentation = 0x7f050021;
			public const int psy_call = 0x7f050022;
			public const int psy_call_platform = 0x7f050023;
			public const int psy_call_success = 0x7f050024;
			public const int psy_dispos_format = 0x7f050025;
			public const int psy_dispos_day = 0x7f050026;
			public const int compte_current_password = 0x7f050027;
			public const int compte_new_password = 0x7f050028;
			public const int compte_save = 0x7f050029;
			public const int compte_saved = 0x7f05002a;
			public const int consultation_row = 0x7f05002b;
		}

		public partial class Style
		{
			public const int ELVOZA_Theme = 0x7f080000;
			public const int AppTheme = 0x7f080001;
		}
	}
}
