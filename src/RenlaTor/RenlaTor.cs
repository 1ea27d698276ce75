/*
 * Builds the home screen: a drawer menu, a login/register header, and a scrolling list with a
 * welcome HTML card followed by Psychologue cards. MainActivity wires the views and registers for
 * GCM push messages. It waits for the welcome HTML before it creates HomeAdapter and calls
 * LoadPsys, which fills the adapter from ELVOZA.Instance; the isLoadingPsys flag lets only one
 * load run at a time. Loads are also started by swipe-to-refresh, by OnResume when the singleton
 * allows it, and by a Handler timer that reposts itself while the activity is resumed. MenuAdapter
 * draws and handles the drawer entries from the User.Instance login state, and the drawer toggle
 * redraws that menu when the user starts dragging the drawer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;

using Square.Picasso;
using Gcm.Client;
using Newtonsoft.Json;

using EvvaTix;

using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace RenlaTor
{
	[Activity(MainLauncher = true, Icon = "@drawable/icon")]
	public class MainActivity : AppCompatActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            
			SetContentView(Resource.Layout.MainLayout);
            // The app type is stored on the User singleton, so it is process-wide state rather
            // than state of this activity.
            User.Instance.currentAppType = User.appType.ELVOZA;
			
			Toolbar headerToolbar = FindViewById<Toolbar>(Resource.Id.headerToolbar);
			// Removes the toolbar's default start and end content insets, so the login and
			// register buttons can reach its edges.
			headerToolbar.SetContentInsetsAbsolute(0, 0);
			
			Button btnLogin = headerToolbar.FindViewById<Button>(Resource.Id.btnLogin);
			Button btnRegister = headerToolbar.FindViewById<Button>(Resource.Id.btnRegister);
			btnLogin.Click += delegate {
				StartActivity(typeof(LoginActivity));
			};
			btnRegister.Click += delegate {
				StartActivity(typeof(RegisterActivity));
			};
			
			Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			DrawerLayout drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
			ListView menuListView = FindViewById<ListView>(Resource.Id.menuListView);
			
			// The toolbar is passed so the toggle drives the menu icon on it; DrawerLayout and
			// MenuAdapter are then set through properties because OnDrawerStateChanged needs both
			// to redraw the menu.
			ELVOZAActionBarDrawerToggle drawerToggle = new ELVOZAActionBarDrawerToggle(this, drawerLayout, toolbar, Resource.String.open_drawer, Resource.String.close_drawer);
            drawerToggle.DrawerIndicatorEnabled = true;
            drawerToggle.DrawerLayout = drawerLayout;

			// Kept in a field so OnResume can redraw it, since its Count and rows depend on
			// User.Instance.IsLogged, which can change while this activity is hidden.
			menuAdapter = new MenuAdapter(this);
			menuListView.Adapter = menuAdapter;
			menuListView.ItemClick += delegate(object sender, AdapterView.ItemClickEventArgs e) {
				menuAdapter.ItemClicked(e);
				// Logout from the menu brings the login/register header back at once.
				headerToolbar.Visibility = User.Instance.IsLogged ? ViewStates.Gone : ViewStates.Visible;
			};
            drawerToggle.MenuAdapter = menuAdapter;
		
			// Registering the toggle as the drawer listener is what makes OnDrawerStateChanged get
			// called.
			drawerLayout.SetDrawerListener(drawerToggle);
			
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.Menu);
            
			Config_And.SetELVOZALogoActionBar(this.SupportActionBar, this);
			
			recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
			// Tells RecyclerView that item changes do not change its own size, so it can skip
			// relayouts.
			recyclerView.HasFixedSize = true;
			
			Android.Support.V7.Widget.LinearLayoutManager layoutManager = new Android.Support.V7.Widget.LinearLayoutManager(this);
			recyclerView.SetLayoutManager(layoutManager);
			
			refresher = FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresh);
			// A swipe always forces a download; LoadPsys clears Refreshing itself in both
			// callbacks and skips its progress dialog while Refreshing is set.
			refresher.Refresh += delegate {
				LoadPsys(true);
			};
			
			#region GCM
			// Checks the device and the manifest for GCM, then registers with the sender IDs
			// declared on GcmBroadcastReceiver.
			GcmClient.CheckDevice(ELVOZAApplication.AppContext);
			GcmClient.CheckManifest(ELVOZAApplication.AppContext);
			GcmClient.Register(this, GcmBroadcastReceiver.SENDER_IDS);
			#endregion
			
            // Handles a notification that launched the activity; notifications that arrive while
            // it is alive come through OnNewIntent instead.
            ParseIntentNotification(Intent);
            
            // adapter stays null until the welcome HTML arrives, and LoadPsys returns at once
            // while it is null, so swipe, OnResume or timer refreshes before this point do
            // nothing.
            ELVOZA.Instance.loadWelcomeHTML((string message) => {
                adapter = new HomeAdapter(this, message);
                LoadPsys(false);
            });
		}
		
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
		}
		
		protected override void OnResume()
		{
			base.OnResume();
			
			Toolbar headerToolbar = FindViewById<Toolbar>(Resource.Id.headerToolbar);
			// Recomputed on every resume because LoginActivity and RegisterActivity, started from
			// this screen, can change the login state before it comes back.
			headerToolbar.Visibility = User.Instance.IsLogged ? ViewStates.Gone : ViewStates.Visible;
			
			if (menuAdapter != null) menuAdapter.NotifyDataSetChanged ();
			// Whether a forced reload is due is left to the singleton; LoadPsys writes
			// LastRefreshPsysTimestamp on each successful load.
			if (ELVOZA.Instance.CanRefreshPsysSinceLastUpdate)
			{
				LoadPsys(true);
			}
			
			// Paired with StopTimer in OnPause, so timed reloads run only while the activity is in
			// the foreground.
			StartTimer();
		}
		
		protected override void OnPause()
		{
			base.OnPause();
		
			StopTimer();
		}
		
		/// <summary>
		/// The runnable is created once and reused; it reloads and then reposts itself, so a single
		/// PostDelayed starts a chain that runs until StopTimer removes it. TimerRefreshPsys is
		/// read as seconds: 30 becomes a delay of 30000 ms.
		/// </summary>
		private void StartTimer()
		{
			if (runnable == null)
			{
				runnable = new Java.Lang.Runnable(() =>
				{
					// perform graphical update required...
					LoadPsys(true);
					
					timerRefresh.PostDelayed(runnable, (long)(ELVOZA.Instance.TimerRefreshPsys * 1000d));
				});
			}
			
			// A null timerRefresh marks the timer as stopped; the check keeps a second chain from
			// being posted if StartTimer runs twice without StopTimer.
			if (timerRefresh == null)
			{
				timerRefresh = new Android.OS.Handler();
				timerRefresh.PostDelayed(runnable, (long)(ELVOZA.Instance.TimerRefreshPsys * 1000d));
			}
		}
		
		/// <summary>
		/// RemoveCallbacks drops the pending run, and nulling the handler lets the next StartTimer
		/// create a new one and post again.
		/// </summary>
		private void StopTimer()
		{
			if (timerRefresh != null)
			{
				timerRefresh.RemoveCallbacks(runnable);
			}
			timerRefresh = null;
		}
		
		protected override void OnNewIntent(Intent intent)
        {            
        	base.OnNewIntent(intent);
            ParseIntentNotification(intent);
        }
        
        /// <summary>
        /// Only an "action" extra equal to "show_pro" together with a "pro_id" extra is handled.
        /// While the list is loading or not yet loaded, the id is parked in
        /// Config_And.notificationShowProId for LoadPsys to open after it succeeds; otherwise the
        /// details screen opens now.
        /// </summary>
        protected void ParseIntentNotification(Intent intent)
        {
			if (intent.Extras != null && intent.Extras.ContainsKey("action"))
			{
				string action = intent.Extras.GetString("action");
				
				// Action
                if (action.Equals("show_pro") && intent.Extras.ContainsKey("pro_id"))
				{
					// affichage du détail d'une psy
					string psyId = intent.Extras.GetString("pro_id");
					
					// Cleared first, so a newer notification replaces any id still pending from an
					// earlier one.
					Config_And.notificationShowProId = 0;
					// pro_id arrives as a string: "42" becomes 42, and text that is not a number
					// makes Convert.ToInt32 throw.
					int psyUserId = Convert.ToInt32(psyId);
					
					if (isLoadingPsys || ELVOZA.Instance.Psychologues == null)
					{
						Config_And.notificationShowProId = psyUserId;
					}
					else
					{
						Psychologue psy = ELVOZA.Instance.GetPsychologue(psyUserId);
						if (psy != null)
						{
							ELVOZA.Instance.SetFollowingPsychologue(psy, false);
							
							// Config_And.PsyDetails hands the chosen Psychologue to
							// PsyDetailsActivity, which is started without extras.
							Config_And.PsyDetails = psy;
							StartActivity(typeof(PsyDetailsActivity));
						}
					}
				}
			}
        }
        
        #region Psys
        
        /// <summary>
        /// Starts an asynchronous load through ELVOZA.Instance.loadPsychologues and passes
        /// forceDownload on to it. Success and failure both reset isLoadingPsys, update the adapter
        /// and end whichever busy indicator was shown.
        /// </summary>
        private void LoadPsys(bool forceDownload)
		{
			// Returns without loading while another load is running, or before the welcome HTML
			// has created the adapter.
			if (isLoadingPsys || adapter == null) return;
			isLoadingPsys = true;
			
			Android.App.ProgressDialog progressDialog = null;
			// The progress dialog is shown only when the swipe spinner is not already visible, so
			// the two indicators never show together.
			if (!refresher.Refreshing)
			{
				progressDialog = Config_And.GetProgressDialogLoading(this);
				progressDialog.Show();
			}
			
			ELVOZA.Instance.loadPsychologues(() => {
				// succès
				isLoadingPsys = false;
				
				// Only a success updates the refresh timestamp that OnResume's check relies on.
				ELVOZA.Instance.LastRefreshPsysTimestamp = ELVOZA.TimeStampDateTime(DateTime.UtcNow);
				
				adapter.Psychologues = ELVOZA.Instance.Psychologues;
				// The adapter is attached when the first load completes; later loads only notify
				// it.
				if (recyclerView.GetAdapter() != null)
				{
					adapter.NotifyDataSetChanged();
				}
				else
				{
					recyclerView.SetAdapter(adapter);
				}
				
				// Ends the swipe spinner if this load came from a swipe; otherwise closes the
				// dialog opened above.
				if (refresher.Refreshing)
				{
					refresher.Refreshing = false;
				}
				else if (progressDialog != null)
				{
					progressDialog.Dismiss();
					progressDialog = null;
				}
				
				// Opens a Psychologue whose id came from a notification while the list was
				// loading, then clears the id so it is handled once.
				if (Config_And.notificationShowProId != 0)
				{
					Psychologue psy = ELVOZA.Instance.GetPsychologue(Config_And.notificationShowProId);
					if (psy != null)
					{
						ELVOZA.Instance.SetFollowingPsychologue(psy, false);
					
						Config_And.PsyDetails = psy;
						StartActivity(typeof(PsyDetailsActivity));
					}
					
					Config_And.notificationShowProId = 0;
				}
			}, 
			() => {
				// échec
				isLoadingPsys = false;
				
				// On failure the list is dropped; ItemCount then adds one placeholder row, which
				// OnBindViewHolder draws as an anonymous card.
				adapter.Psychologues = null;
				if (recyclerView.GetAdapter() != null)
				{
					adapter.NotifyDataSetChanged();
				}
				else
				{
					recyclerView.SetAdapter(adapter);
				}
				
				if (refresher.Refreshing)
				{
					refresher.Refreshing = false;
				}
				else if (progressDialog != null)
				{
					progressDialog.Dismiss();
					progressDialog = null;
				}
			},
			forceDownload);
		}
        
        #endregion
        
		/// <summary>
		/// Set by LoadPsys and read by ParseIntentNotification to decide whether a notification's
		/// id must wait for the load.
		/// </summary>
		private bool isLoadingPsys;
		private MenuAdapter menuAdapter;
		private HomeAdapter adapter;
		private RecyclerView recyclerView;
		private SwipeRefreshLayout refresher;
		
		/// <summary>
		/// Non-null only between StartTimer and StopTimer.
		/// </summary>
		private Handler timerRefresh;
		private Java.Lang.Runnable runnable;
	}
	
	/// <summary>
	/// Lays rows out by position: 0 and 2 are section titles, 1 is the welcome HTML card, and rows
	/// from 3 on are Psychologue cards, so 5 psychologues give 8 rows.
	/// </summary>
	public class HomeAdapter : RecyclerView.Adapter
	{
		public class TitleCatViewHolder : RecyclerView.ViewHolder
		{
			public TitleCatViewHolder(View itemView) : base(itemView)
			{
				textView = itemView as TextView;
			}
			
			public TextView textView { get; set; }
		}
		
		public class WebViewHolder: RecyclerView.ViewHolder
		{
			public WebViewHolder(View itemView) : base(itemView)
			{
				// Finds the WebView by the tag 10 that OnCreateViewHolder gives it.
				webView = itemView.FindViewWithTag(10) as WebView;
			}
			
			public WebView webView { get; set; }
		}
		
		public class PsyViewHolder: RecyclerView.ViewHolder, View.IOnClickListener
		{
			/// <summary>
			/// The holder listens for its own card's clicks and forwards them through ItemClick,
			/// which OnBindViewHolder assigns on every bind.
			/// </summary>
			public PsyViewHolder(PsyCardView itemView) : base(itemView)
			{
				itemView.SetOnClickListener(this);
			}
			
			public Psychologue Psychologue { 
				set {
					((PsyCardView) ItemView).Psychologue = value;
				} 
			}
			
			public void OnClick(View v)
			{
				// LayoutPosition is the adapter row, not a list index; GetPsychologue later
				// subtracts 3. The parent is null and the id is -1 because no AdapterView is
				// involved.
				AdapterView.ItemClickEventArgs args = new AdapterView.ItemClickEventArgs(null, v, this.LayoutPosition, -1);
				OnItemClick(args);
			}
			protected virtual void OnItemClick(AdapterView.ItemClickEventArgs e)
			{
				var handler = ItemClick;
				if (handler != null)
				{
					handler(e);
				}
			}
			public Action<AdapterView.ItemClickEventArgs> ItemClick;
		}
		
		public List<Psychologue> Psychologues {
			get {
				return psychologues;
			}
			set {
				psychologues = value;
			}
		}
		
		private List<Psychologue> psychologues;
		
		public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
		{
			if (typeof(HomeAdapter.TitleCatViewHolder) == viewHolder.GetType())
			{
				HomeAdapter.TitleCatViewHolder holder = viewHolder as HomeAdapter.TitleCatViewHolder;
				// Position 0 gets the page title and position 2 the list title; any other position
				// would get empty text.
				if (position == 0)
				{
					holder.textView.SetText(Resource.String.home_header_title);
				}
				else if (position == 2)
				{
					holder.textView.SetText(Resource.String.home_header_psy);
				}
				else
				{
					holder.textView.Text = null;
				}
			}
			else if (typeof(HomeAdapter.WebViewHolder) == viewHolder.GetType())
			{
				HomeAdapter.WebViewHolder holder = viewHolder as HomeAdapter.WebViewHolder;
				// The welcome HTML is loaded into the WebView again on every bind of row 1.
				holder.webView.LoadData(welcomeMessage, "text/html; charset=utf-8", "utf-8");
			}
			else if (viewHolder is HomeAdapter.PsyViewHolder) {
				HomeAdapter.PsyViewHolder holder = viewHolder as HomeAdapter.PsyViewHolder;
				// A null list gives null here, so the single placeholder row shows an anonymous
				// card.
				Psychologue p = GetPsychologue(position);
				if (p != null)
					holder.Psychologue = p;
				else
					((PsyCardView) holder.ItemView).SetPsyAnonymous();
				
				// Reassigned on each bind; the click reads its row from the event rather than from
				// the position captured at bind time.
				holder.ItemClick = (AdapterView.ItemClickEventArgs e) => {
					Psychologue psy = GetPsychologue(e.Position);
					Config_And.PsyDetails = psy;
					context.StartActivity(typeof(PsyDetailsActivity));
				};
			}
		}
		
		/// <summary>
		/// Maps an adapter row to a list index: row 3 is index 0 and row 7 is index 4.
		/// </summary>
		private Psychologue GetPsychologue(int position)
		{
			if (psychologues == null) return null;
			return psychologues[position - 3];
		}
		
		// Create new views (invoked by the layout manager)
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// create a new view
			LayoutInflater inflater = LayoutInflater.From(context);
			if (viewType == VIEW_TYPE_TITLE) {
				// Inflated without a parent, so the layout params of the TextCat root are not
				// applied.
				TextView v = inflater.Inflate(Resource.Layout.TextCat, null) as TextView;
				return new HomeAdapter.TitleCatViewHolder(v);
			}
			else if (viewType == VIEW_TYPE_WELCOME)
			{
				// The welcome row is built in code as a full-width CardView holding a WebView,
				// tagged 10 so WebViewHolder can find it.
				CardView v = new CardView(context);
				v.LayoutParameters = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
				
				WebView web = new WebView(context);
				web.Tag = 10;
				web.LayoutParameters = new FrameLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
				v.AddView(web);
				
				return new HomeAdapter.WebViewHolder(v);
			}
			else if (viewType == VIEW_TYPE_PSY)
			{
				PsyCardView v = new PsyCardView(context, true);
				v.Clickable = true;
                v.MaxCardElevation = 0; // pour appareils pre-lolipop, sinon overlay le héritage se passe pas bien
				// Reads selectableItemBackground from the app theme and uses it as the card
				// foreground to show touch feedback; Recycle releases the TypedArray once it is
				// read.
				Android.Content.Res.TypedArray attrs = context.Theme.ObtainStyledAttributes(Resource.Style.AppTheme, new int[] { Android.Resource.Attribute.SelectableItemBackground });
				v.Foreground = attrs.GetDrawable(0);
				attrs.Recycle();
				// When a card's follow status changes, every row is rebound so the new state
				// shows.
				v.FollowStatusChanged += delegate {
					NotifyDataSetChanged();
				};
				return new HomeAdapter.PsyViewHolder(v);
			}
			// GetItemViewType only returns the three types handled above.
			return null;
		}
		
		public override int GetItemViewType(int position)
		{
			if (position == 0 || position == 2)
			{
				return VIEW_TYPE_TITLE;
			}
			else if (position  == 1)
			{
				return VIEW_TYPE_WELCOME;
			}
			return VIEW_TYPE_PSY;
		}
		
		public override int ItemCount
		{
			get {
				// Three fixed rows plus one per Psychologue: a null list adds one placeholder row
				// for a total of 4, and an empty list gives 3.
				return 3 + (psychologues == null ? 1 : psychologues.Count);
			}
		}
		
		private Context context;
		private string welcomeMessage;

		private const int VIEW_TYPE_TITLE = 0;
		private const int VIEW_TYPE_WELCOME = 1;
		private const int VIEW_TYPE_PSY = 2;
		
		public HomeAdapter (Context context, string welcomeMessage)
		{
			this.context = context;
			this.welcomeMessage = welcomeMessage;
		}
	}
	
	/// <summary>
	/// Drawer menu driven by User.Instance: one entry when logged out and five when logged in, plus
	/// a last row showing the app name and version. Every GetView builds a new row in code and does
	/// not reuse convertView.
	/// </summary>
	public class MenuAdapter : BaseAdapter
	{
		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}
		
		public override long GetItemId(int position)
		{
			return position;
		}
		
		public override bool IsEnabled(int position)
		{
			// Only the version row at the end is disabled.
			return position < Count - 1;
		}
		
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// The last row is the version line whatever the login state: position 1 when logged
			// out, position 5 when logged in.
			if (position == Count - 1)
			{
				TextView tv = new TextView(context);
				tv.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, 44.DpToPx(context));
				tv.Gravity = GravityFlags.Bottom | GravityFlags.Center;
				tv.SetTextColor(context.Resources.GetColor(Resource.Color.HeaderBgColor));
				tv.SetTextSize(ComplexUnitType.Sp, 12);
				
				string version = string.Format("{0} {1}", ELVOZAApplication.AppName, ELVOZAApplication.AppVersion);
				string appDev = null;
				if (appDev != null) version += " - " + appDev;
				
				tv.Text = version;
				tv.Clickable = false;
				return tv;
			}
			
			string title = string.Empty;
			int fontSize = 14;
			int iconImageResId = 0;
			if (!User.Instance.IsLogged)
			{
				if (position == 0) {
					title = context.GetString(Resource.String.menu_event_login);
					iconImageResId = Resource.Drawable.MenuLogout;
				}
			}
			else
			{
				switch (position)
				{
				case 0:
					// Row 0 formats the user's Identifiant into the account string and uses a
					// larger font than the other rows.
					title = string.Format(context.GetString(Resource.String.menu_event_mon_compte), User.Instance.Identifiant);
					fontSize = 16;
					iconImageResId = Resource.Drawable.MenuLogout;
					break;
				case 1:
					title = context.GetString(Resource.String.menu_event_mes_consultations);
					iconImageResId = Resource.Drawable.MenuLogout;
					break;
				case 2:
					title = context.GetString(Resource.String.menu_event_memoriser_identifiant);
					// The check icons show the settings that ItemClicked toggles for rows 2 and 3.
					iconImageResId = User.Instance.IsMemoriserIdentifiant ? Resource.Drawable.MenuCheck : Resource.Drawable.MenuUncheck;
					break;
				case 3:
					title = context.GetString(Resource.String.menu_event_exiger_code_secret);
					iconImageResId = User.Instance.IsExigerCodeSecret ? Resource.Drawable.MenuCheck : Resource.Drawable.MenuUncheck;
					break;
				case 4:
					title = context.GetString(Resource.String.menu_event_logout);
					break;
				}
			}
			
			RelativeLayout layoutContainer = new RelativeLayout(context);
			layoutContainer.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, 44.DpToPx(context));
			
			ImageView imageViewIcon = null;
			// Rows that leave iconImageResId at 0, such as logout, get no ImageView.
			if (iconImageResId != 0)
			{
				imageViewIcon = new ImageView(context);
	            RelativeLayout.LayoutParams lp1 = new RelativeLayout.LayoutParams(15.DpToPx(context), 15.DpToPx(context));
	            lp1.AddRule(LayoutRules.CenterVertical);	
	            lp1.AddRule(LayoutRules.AlignParentRight);	
	            lp1.LeftMargin = 5.DpToPx(context);
	            lp1.RightMargin = 24.DpToPx(context);
	            imageViewIcon.LayoutParameters = lp1;
	            imageViewIcon.Id = Resource.Id.menu_item_icon;
	            imageViewIcon.SetImageResource(iconImageResId);
				layoutContainer.AddView(imageViewIcon);
			}
			
			TextView textView = new TextView(context);
			
            RelativeLayout.LayoutParams lp2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lp2.AddRule(LayoutRules.CenterVertical);	
            lp2.LeftMargin = 16.DpToPx(context);
            // With an icon, the text ends left of it, found through the id set above; without one,
            // the text spans the row.
            if (imageViewIcon != null)
            	lp2.AddRule(LayoutRules.LeftOf, imageViewIcon.Id);
            
			textView.LayoutParameters = lp2;
			textView.Text = title;
			textView.SetTextColor(context.Resources.GetColor(Resource.Color.HeaderBgColor));
			textView.SetTextSize(ComplexUnitType.Sp, fontSize);
			layoutContainer.AddView(textView);
			
			return layoutContainer;
		}
		
		public override int Count
		{
			get {
				// 5 logged-in entries or 1 logged-out entry, plus the version row.
				return (User.Instance.IsLogged ? 5 : 1) + 1;
			}
		}
		
		public override int GetItemViewType(int position) {
			if (position == Count - 1)
			{
				return VIEW_TYPE_INFO;
			}
			
			return VIEW_TYPE_ITEM;
		}
		
		public override int ViewTypeCount {
			get {
				return 2;
			}
		}
		
		private Context context;

		private const int VIEW_TYPE_ITEM = 0;
		private const int VIEW_TYPE_INFO = 1;

		public MenuAdapter(Context context)
		{
			this.context = context;
		}
		
		/// <summary>
		/// Position comes from the ListView click. When logged out, any enabled row opens the login
		/// screen. When logged in, rows 2 and 3 flip a User setting and redraw, and row 4 logs out
		/// and redraws, which drops Count to 2.
		/// </summary>
		public void ItemClicked(AdapterView.ItemClickEventArgs e)
		{
			if (!User.Instance.IsLogged)
			{
				// not logged
            	context.StartActivity(typeof(LoginActivity));
			}
			else {
				// logged
				switch (e.Position)
				{
				case 0:
					context.StartActivity(typeof(MonCompteActivity));
					break;
				case 1:
					context.StartActivity(typeof(MesConsultationsActivity));
					break;
				case 2:
					User.Instance.IsMemoriserIdentifiant = !User.Instance.IsMemoriserIdentifiant;
					NotifyDataSetChanged();
					break;
				case 3:
					User.Instance.IsExigerCodeSecret = !User.Instance.IsExigerCodeSecret;
					NotifyDataSetChanged();
					break;
				case 4:
					User.Instance.logout();
					NotifyDataSetChanged();
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Holds the drawer and the menu so the menu can be redrawn when the user starts dragging a
	/// closed drawer, picking up login changes made elsewhere.
	/// </summary>
	public class ELVOZAActionBarDrawerToggle : ActionBarDrawerToggle
	{
		public DrawerLayout DrawerLayout {
			get {
				return drawerLayout;
			}
			set {
				drawerLayout = value;
			}
		}
		public MenuAdapter MenuAdapter {
			get {
				return menuAdapter;
			}
			set {
				menuAdapter = value;
			}
		}
		
		private DrawerLayout drawerLayout;
	    private MenuAdapter menuAdapter;
	    
		public ELVOZAActionBarDrawerToggle (Activity activity, DrawerLayout drawerLayout, Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) : base(activity, drawerLayout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes)
		{ }
		
		public override void OnDrawerStateChanged(int newState)
		{
			// Reacts only to the start of a drag; idle and settling states are ignored, and so is
			// a drag on a drawer that is already open.
			if (newState != DrawerLayout.StateDragging) return;
			if (drawerLayout == null) return;
			if (drawerLayout.IsDrawerOpen((int)GravityFlags.Left)) return;
			if (menuAdapter != null) menuAdapter.NotifyDataSetChanged();
		}
	}
	
	public static class Extensions
	{
		public static int DpToPx(this int dp, Context context)
		{
			// Scales by screen density and truncates: 44 dp at density 2.625 gives 115.5, stored
			// as 115 px.
			return (int) (dp * context.Resources.DisplayMetrics.Density);
		}

		/// <summary>
		/// Shows the API's error texts, or a plain message when the reply held none.
		/// </summary>
		public static void ShowErrors(this Context context, Dictionary<int, string> errors)
		{
			// A null or empty dictionary falls back to the generic error string; otherwise each
			// message from getErrorsMessages goes on its own line of one long toast.
			string message = errors == null || errors.Count == 0
				? context.GetString(Resource.String.error_generic)
				: string.Join("\n", ELVOZA.Instance.getErrorsMessages(errors));
			Toast.MakeText(context, message, ToastLength.Long).Show();
		}
	}
}
