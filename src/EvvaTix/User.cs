/*
 * Keeps one shared record of the signed-in user and switches between two login flows chosen by
 * currentAppType: username and password, or an ID with an access code and an optional local lock
 * code. Each login posts JSON through callWS, decodes the payload part of the returned token to
 * fill the identity and card fields, then writes selected values to Config_And through the Local
 * properties. loadLocalData and reloadSession read those stored values back to restore or replay a
 * session, and the logout methods clear the fields and the stored values.
 */
using System;
using System.Collections.Generic;
using RenlaTor;
using System.Text;
using System.Net;
using Newtonsoft.Json.Linq;
using Android.Util;
using Android.Content.Res;
using Java.Math;

namespace EvvaTix
{
	public class User
	{
        public enum appType
        {
            ELVOZA = 0,
            PC,
            THD,
        }

		/// <summary>
		/// Created on the first read of Instance; the constructor runs loadLocalData once at that
		/// moment.
		/// </summary>
		private static User instance;
        /// <summary>
        /// Chooses which token parser, login replay and phone source are used; it defaults to
        /// ELVOZA, so the constructor's loadLocalData always parses with parseJWT.
        /// </summary>
        public appType currentAppType;

		private string identifiant;
		private string password;
		private int clientId;
		private string telephone;
		private string jwt;
        private string pcAccessKey;
        private string pcLockKey;

		private string cbLast;
		private int cbExpMonth;
		private int cbExpYear;
		private CBType cbType;
        private string cbCvv;

        public bool needLockScreen;

		private List<Consultation> consultations;

        private User()
        {
            loadLocalData();
        }

		public static User Instance
		{
			get {
				if (User.instance == null) {
					User.instance = new User();
				}
				return User.instance;
			}
		}

        /// <summary>
        /// Restores a stored token only when no secret code is required; otherwise jwt stays null
        /// and IsLogged is false until a login. A null stored token makes the parsers return false,
        /// which is ignored here.
        /// </summary>
        public void loadLocalData()
        {
            if(!IsExigerCodeSecret)
            {
                var jwt = LocalJWT;
                if (currentAppType == appType.ELVOZA)
                {
                    parseJWT(jwt);
                }
                else if(currentAppType == appType.PC)
                {
                    parseJWTPC(jwt);
                }
            }
        }


		#region webservices
        public void Login(string username, string password, Action onSuccess, Action<HttpStatusCode, string, JToken> onError)
		{
			Console.WriteLine("Login");
			JObject jObj = new JObject();

			jObj.Add("username", username);
			jObj.Add("password", password);

			callWS(Config.API_URL + "/login", jObj, (response) => {
				var token = (string)response["token"];

                // A null token, or one without exactly three dot-separated parts, is reported
                // through onError with status OK and no body, so a successful HTTP call can still
                // fail the login.
                if(!this.parseJWT(token))
				{
					onError(HttpStatusCode.OK, null, null);
                }
                else
                {
                    // The password is kept both here and in Config_And.UserPassword because
                    // reloadSession replays Login from the stored copy.
                    this.password = password;
                    if (IsMemoriserIdentifiant) {
                        LocalIdentifiant = Identifiant;
                    }
                    // The token is stored only when no secret code is required, which matches the
                    // condition loadLocalData checks before restoring it.
                    if (!IsExigerCodeSecret) {
                        LocalJWT = JWT;
                    }
                    Config_And.UserPassword = this.password;
                    onSuccess();
                }
			}, onError);
		}

        public void PCLogin(string businessID, string accessKey, string localPassword, string localPhoneNumber, Action onSuccess, Action<HttpStatusCode, string, JToken> onError)
        {
            Console.WriteLine("Login Northwind");
            JObject jObj = new JObject();

            jObj.Add("numero_vert", businessID);
            jObj.Add("code_acces", accessKey);

            callWS(Config.API_URL + "/pc/login", jObj, (response) => {
                var token = (string)response["token"];

                if (!this.parseJWTPC(token))
                {
                    onError(HttpStatusCode.OK, null, null);
                }
                else
                {
                    // An empty access key leaves the previously stored key in place.
                    if (accessKey.Length > 0) {
                        LocalPcAccessKey = accessKey;
                    }
                    // A null or blank local password clears the lock code and turns the lock
                    // screen off.
                    PCSaveLocalPassword(localPassword);
                    // A null phone keeps the stored phone; an empty string is stored, and
                    // Telephone later reports it as null.
                    if (localPhoneNumber != null) {
                        telephone = localPhoneNumber;
                        LocalPcTelephone = telephone;
                    }
                    if (IsMemoriserIdentifiant) {
                        LocalIdentifiant = Identifiant;
                    }
                    // In this flow the token is always stored, whatever IsExigerCodeSecret says.
                    LocalJWT = JWT;
                    onSuccess();
                }
            }, onError);
        }

        public void CheckCurrentPassword(string currentPassword, string newPassword, Action onSuccess, Action onFailed)
        {
            // Compares against the stored lock code; on a match the new code goes through
            // PCSaveLocalPassword, so a blank new code removes the lock.
            if(currentPassword == LocalPcLockKey) {
                PCSaveLocalPassword(newPassword);
                onSuccess();
            }
            else
            {
                onFailed();
            }
        }

        public void PCSaveLocalPassword(string localPassword)
        {
            // Whitespace-only input counts as empty: "  " clears the lock. Both branches set
            // IsExigerCodeSecret to false, and that setter also turns IsMemoriserIdentifiant on.
            if(localPassword != null && localPassword.Trim().Length > 0)
            {
                LocalPcLockKey = localPassword;
                IsExigerCodeSecret = false;
                IsNeedLockScreen = true;
            }
            else
            {
                LocalPcLockKey = string.Empty;
                IsExigerCodeSecret = false;
                IsNeedLockScreen = false;
            }
        }

        /// <summary>
        /// Posts only the ID to the login endpoint and ignores the response body, so any successful
        /// reply counts as a valid ID; no token is parsed and the session is left unchanged.
        /// </summary>
        public void PCCheckEntID(string businessID, Action onSuccess, Action<HttpStatusCode, string, JToken> onError)
        {
            Console.WriteLine("Check business id Northwind");
            JObject jObj = new JObject();

            jObj.Add("numero_vert", businessID);

            callWS(Config.API_URL + "/pc/login", jObj, (response) => {
                onSuccess?.Invoke();
            }, onError);
        }
        #endregion

		/// <summary>
		/// Wraps HttpRequest for JSON POSTs: the success body is cast to JObject before onExecute,
		/// so a non-object body throws an InvalidCastException. onError is called without a null
		/// check, unlike onExecute.
		/// </summary>
		public void callWS(string URL, JObject jObject, Action<JObject> onExecute, Action<HttpStatusCode, string, JToken> onError)
		{
			HttpRequest http = new HttpRequest(URL, true, false);
			http.setJToken(jObject);

			http.execute(
				(responseString, jToken) => { 
					if (onExecute != null) {
						onExecute((JObject)jToken);
					}
				}, 
				(statusCode, responseString, jToken) => {
					onError(statusCode, responseString, jToken);
				}
			);
		}
		#region Commun methods
        /// <summary>
        /// Replays the last login from stored values. In ELVOZA mode it needs the password that
        /// Login saved and logout clears, and it fails with Unauthorized without a request if that
        /// password is missing. THD mode matches neither branch, so no callback fires.
        /// </summary>
        public void reloadSession(Action onSuccess, Action<HttpStatusCode, string, JToken> onError)
        {
            Console.WriteLine("Reload session");
            if (currentAppType == appType.ELVOZA)
            {
                string password = Config_And.UserPassword;
                if (password == null)
                {
                    Console.WriteLine("Reload session -> Error");
                    onError(HttpStatusCode.Unauthorized, null, null);
                    return;
                }
                // Uses the in-memory identifiant, which commonLogout sets to null.
                Login(identifiant, password, onSuccess, onError);
            }
            else if (currentAppType == appType.PC)
            {
                // Passing the stored lock code back makes PCLogin save it again, so the lock
                // screen state is kept.
                PCLogin(identifiant, LocalPcAccessKey, LocalPcLockKey, LocalPcTelephone, onSuccess, onError);
            }
        }   

		/// <summary>
		/// Clears the password, card details and cached consultations; the stored LocalIdentifiant
		/// stays, so a remembered ID remains after logout.
		/// </summary>
		public void logout()
		{
			Config_And.UserPassword = null;
			commonLogout();

			password = null;

			cbLast = null;
			cbExpMonth = 0;
			cbExpYear = 0;
			cbCvv = null;
			cbType = CBType.Unknown;

			consultations = null;
		}

        /// <summary>
        /// Also removes the stored ID, token, lock code and lock-screen flag; the stored access key
        /// and phone are not touched.
        /// </summary>
        public void logoutPC()
        {
            commonLogout();

            pcAccessKey = null;
            pcLockKey = null;
            LocalIdentifiant = null;
            LocalJWT = null;
            LocalPcLockKey = null;
            IsNeedLockScreen = false;
        }

        public void commonLogout()
        {
            // Clearing the stored token stops loadLocalData from restoring this session.
            Config_And.LocalJWT = null;
            jwt = null;
            identifiant = null;
            clientId = 0;
            telephone = null;
        }
		#endregion

		#region Consultations
        /// <summary>
        /// Returns the cached list unless forceDownload is set; a null list means nothing was
        /// loaded since the last logout.
        /// </summary>
        public void loadConsultations(Action onSuccess, Action onError, bool forceDownload)
        {
            if (!IsLogged)
            {
                onError();
                return;
            }
                
            if (this.consultations != null && !forceDownload) 
            {
                onSuccess();
                return;
            }

            HttpRequest http = new HttpRequest (Config.API_URL + "/me/my_consults", true, true);

            http.execute (
                (responseString, jToken) => { 
                    // The body must be a JSON array of objects; each element goes through
                    // Consultation.fromJObject.
                    var jArr = (JArray)jToken;
                    // The cache is replaced only when the request succeeds, so a failed reload
                    // keeps the previous list.
                    this.consultations = new List<Consultation> ();
                    foreach (JObject jObj in jArr){
                        this.consultations.Add(Consultation.fromJObject(jObj));
                    }

                    onSuccess();
                }, 
                (statusCode, responseString, jToken) => {
                    onError();
                }
            );
        }
		#endregion

		#region editCompte
		public void EditPassword(string codeActuel, string nouveauCode, Action onSuccess, Action<Dictionary<int, string>> onError) 
		{
			var jObj = new JObject();
			jObj ["password"] = codeActuel;
			jObj ["new_password"] = nouveauCode;

			var http = new HttpRequest (Config.API_URL + "/me/edit_password", true, true);
			http.setJToken (jObj);

			http.execute (
				(responseString, jToken) => {
					onSuccess();
				}, 
				(statusCode, responseString, jToken) => {
                    // A failure without a JSON body yields null; otherwise the body is turned into
                    // an int-keyed message map by ELVOZA.Instance.parseHttpRequestErrors.
                    if (jToken == null)
                    {
                        onError(null);
                    }
                    else
                    {
                        onError(ELVOZA.Instance.parseHttpRequestErrors(jToken));
                    }
				}
            );   
		}

		public void EditCreditCard(string cbNumber, int expMonth, int expYear, string cvv, Action onSuccess, Action<Dictionary<int, string>> onError) 
		{
			var jObj = new JObject();
			jObj ["cb_numero"] = cbNumber;
			jObj ["cb_exp_mois"] = expMonth;
			jObj ["cb_exp_annee"] = expYear;
			jObj ["cb_cvv"] = cvv;

			var http = new HttpRequest (Config.API_URL + "/me/edit_credit_card", true, true);
			http.setJToken (jObj);

			http.execute (
				(responseString, jToken) => {
					var o = (JObject)jToken;
					var token = (string)o ["token"];
					// The server answers with a new token; parsing it refreshes the card fields.
					// Only the in-memory token changes, not LocalJWT.
					if (parseJWT (token)) {
						onSuccess ();
					} else {
						onError (null);
					}
				}, 
				(statusCode, responseString, jToken) => {
                    if (jToken == null)
                    {
                        onError(null);
                    }
                    else
                    {
                        onError(ELVOZA.Instance.parseHttpRequestErrors(jToken));   
                    }
				}
			);
		}

		public void EditInfos(string telephone, Action onSuccess, Action<Dictionary<int, string>> onError) 
		{
			var jObj = new JObject();
			jObj ["telephone"] = telephone;

			var http = new HttpRequest (Config.API_URL + "/me/edit_infos", true, true);
			http.setJToken (jObj);

			http.execute (
				(responseString, jToken) => {
					var o = (JObject)jToken;
					var token = (string)o ["token"];
					// Re-parsing the returned token is what updates telephone and the other
					// identity fields.
					if (parseJWT (token)) {
						onSuccess ();
					} else {
						onError (null);
					}
				}, 
				(statusCode, responseString, jToken) => {
                    if (jToken == null)
                    {
                        onError(null);
                    }
                    else
                    {
                        onError(ELVOZA.Instance.parseHttpRequestErrors(jToken));   
                    }
				}
			);
		}
		#endregion

		#region JWT
		/// <summary>
		/// Reads the claims of a header.payload.signature token by base64url-decoding the middle
		/// part and taking its "request" object. Returns false only for a null token or a wrong
		/// part count.
		/// </summary>
		private bool parseJWT(string jwt)
		{
            if (jwt == null) {
                return false;
            }
			var sArray = jwt.Split('.');
			// For example, "a.b" splits into two parts and is rejected before decoding.
			if (sArray.Length != 3) {
				return false;
			}

			var json = sArray[1];
			var jsonByte = ELVOZA.Base64UrlDecode (json);
			var jString = Encoding.UTF8.GetString (jsonByte);

			// Invalid JSON, a missing "request" object or a missing client_id throws here rather
			// than returning false.
			var o = JObject.Parse (jString);
			var identity = (JObject)o ["request"];

            this.identifiant = (string)identity["identifiant"];
			this.clientId = (int)identity["client_id"];
			this.telephone = (string)identity["telephone"];
            // If infos_cb is absent, the previous card fields are kept unchanged.
            var infos_cb = (JObject)identity["infos_cb"];
            if (infos_cb != null)
            {
                this.cbLast = infos_cb["last"] != null ? (string)infos_cb["last"] : null;
                // A missing or non-numeric expiry sets both month and year to 0.
                try
                {
                    this.cbExpMonth = (int)infos_cb["exp_month"];
                    this.cbExpYear = (int)infos_cb["exp_year"];
                }
                catch (Exception)
                {
                    this.cbExpMonth = 0;
                    this.cbExpYear = 0;
                }
                this.cbType = infos_cb["type"] != null ? ELVOZA.CBTypeFromCode((string)infos_cb["type"]) : CBType.Unknown;
            }
			// The token is stored only after every claim has been read, so IsLogged turns true
			// only after a full parse.
			this.jwt = jwt;

			return true;
		}

        /// <summary>
        /// Same decoding as parseJWT, but the ID comes from numero_vert and the access code is
        /// read; no phone or card claims are read.
        /// </summary>
        private bool parseJWTPC(string jwt)
        {
            if (jwt == null) {
                return false;
            }
            var sArray = jwt.Split('.');
            if (sArray.Length != 3) {
                return false;
            }

            var json = sArray[1];
            var jsonByte = ELVOZA.Base64UrlDecode(json);
            var jString = Encoding.UTF8.GetString(jsonByte);

            var o = JObject.Parse(jString);
            var identity = (JObject)o["request"];

            this.identifiant = (string)identity["numero_vert"];
            this.clientId = (int)identity["client_id"];
            this.pcAccessKey = (string)identity["code_acces"];

            this.jwt = jwt;

            return true;
        }
		#endregion

		#region LocalData

        /// <summary>
        /// Compares against the stored lock code; after a blank code was saved, the stored value is
        /// the empty string, so "" matches.
        /// </summary>
        public bool codeSecretMatch(string cs)
        {
            return cs == LocalPcLockKey;
        }


        #region Properties
        /// <summary>
        /// True once either parser has accepted a token, and false again after commonLogout.
        /// </summary>
        public bool IsLogged
        {
            get
            {
                return this.jwt != null;
            }
        }

        public string Identifiant
		{
			get {
				return this.identifiant;
			}
		}

        public string PcAccessKey {
            get {
                return this.pcAccessKey;
            }
        }

		public string PcLockKey 
		{
			get {
				return this.pcLockKey;
			}
		}

		public string JWT
		{
			get {
				return this.jwt;
			}
		}

		public string Telephone
		{
			get {
                if (currentAppType == appType.ELVOZA)
                {
                    return this.telephone;
                }
                else if (currentAppType == appType.PC)
                {
                    // In PC mode the stored phone is used, and an empty stored value means none:
                    // "" returns null.
                    if (LocalPcTelephone != null && LocalPcTelephone.Length == 0) {
                        return null;
                    }
                    return LocalPcTelephone;
                }
                return telephone;
			}
		}

		public int ClientId
		{
			get {
				return this.clientId;
			}
		}

		public bool HasCreditCard
		{
			get {
				// Depends only on cbLast, so a card whose expiry parsed to 0/0 still counts as
				// present.
				return this.cbLast != null;
			}
		}

		public string CbLast
		{
			get {
				return this.cbLast;
			}
		}

		public int CbExpMonth
		{
			get {
				return this.cbExpMonth;
			}
		}

		public int CbExpYear
		{
			get {
				return this.cbExpYear;
			}
		}

		public string CVV
		{
			get {
				return this.cbCvv;
			}
		}

		public CBType CbType
		{
			get {
				return this.cbType;
			}
		}

		public List<Consultation> Consultations
		{
			get {
				return this.consultations;
			}
		}

		public bool IsMemoriserIdentifiant
		{
			get {
				return Config_And.IsMemoriserIdentifiant;
			}
			// Turning off ID memorisation forces the secret code on; together with
			// IsExigerCodeSecret's setter, at least one of the two stays enabled.
			set {
				Config_And.IsMemoriserIdentifiant = value;
				if (!value) {
					IsExigerCodeSecret = true;
				}
			}
		}

		public bool IsExigerCodeSecret
		{
			get {
				return Config_And.IsExigerCodeSecret;
			}
			// Turning off the secret code forces ID memorisation on; the nested setter call stops
			// there because it is passed true.
			set {
				Config_And.IsExigerCodeSecret = value;
				if (!value) {
					IsMemoriserIdentifiant = true;
				}
			}
		}

		public bool IsNeedLockScreen
		{
			get {
				return Config_And.IsNeedLockScreen;
			}
			set {
				Config_And.IsNeedLockScreen = value;
			}
		}

		#region Local properties
		/// <summary>
		/// The Local properties pass straight through to Config_And; loadLocalData, reloadSession
		/// and the logout methods rely on these stored values.
		/// </summary>
		public string LocalIdentifiant {
			get {
				return Config_And.LocalIdentifiant;
			}
			set {
				Config_And.LocalIdentifiant = value;
			}
		}

		public string LocalPcAccessKey {
			get {
                return Config_And.LocalPCAccessKey;
			}
			set {
                Config_And.LocalPCAccessKey = value;
			}
		}

		public string LocalPcLockKey {
			get {
                return Config_And.LocalPCLockKey;
			}
			set {
                Config_And.LocalPCLockKey = value;
			}
		}

		public string LocalJWT {
			get {
				return Config_And.LocalJWT;
			}
			set {
				Config_And.LocalJWT = value;
			}
		}

		public string LocalPcTelephone {
			get {
                return Config_And.LocalPCTelephone;
			}
			set {
                Config_And.LocalPCTelephone = value;
			}
		}
		#endregion
		#endregion
		#endregion
	}
}
