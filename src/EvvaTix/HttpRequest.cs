/*
 * Sends one HTTP request through HttpClient and reports the outcome through two callbacks. The
 * constructor fixes the URL and the token mode, setJToken turns the request into a JSON POST, and
 * execute builds the final URL, sends a GET or POST and routes the response by status code and by
 * whether the body is labelled JSON. On a 401 for an authenticated request, execute reloads the
 * user session and then runs itself again on the same instance. The hasReloadedSession field on
 * that instance limits this to one retry.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvvaTix
{
    public class HttpRequest
    {
        /// <summary>
        /// Any value other than Get or Post makes execute return without calling either callback.
        /// </summary>
        public HttpMethod HttpMethod {
            get { return httpMethod; }
            set { httpMethod = value; }
        }


        private string baseUrl;
        private string url;
        private bool addToken, authenticatedRequest;
        private HttpMethod httpMethod;
        private JToken jToken;
        /// <summary>
        /// Set just before a session reload and never cleared, so each instance retries after a 401
        /// at most once in its lifetime.
        /// </summary>
        private bool hasReloadedSession;

        public HttpRequest(string url, bool addToken, bool authenticatedRequest)
        {
            baseUrl = url;
            this.addToken = addToken;
            this.authenticatedRequest = authenticatedRequest;
            httpMethod = HttpMethod.Get;

            // An authenticated request always carries a token and a request without a token is
            // never authenticated. For example, (url, false, true) ends with both flags false,
            // (url, true, true) keeps both true, and (url, true, false) sends the anonymous token.
            if (!this.addToken)
            {
                this.authenticatedRequest = false;
            }

            if (this.authenticatedRequest)
            {
                this.addToken = true;
            }
        }

        public void setJToken(JToken jToken)
        {
            this.jToken = jToken;
            // Overrides any HttpMethod set earlier. Calling the setter after this call switches
            // the method back.
            httpMethod = HttpMethod.Post;
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it and learn of completion only
        /// through onSuccess or onError.
        /// </summary>
        public async void execute(Action<string, JToken> onSuccess, Action<HttpStatusCode, string, JToken> onError)
        {
            // Rebuilt from baseUrl on every call, so the retry after a session reload does not add
            // a second token and uses the JWT read at that moment.
            url = baseUrl;

            if (addToken)
            {
                if (authenticatedRequest)
                {
                    url += "?token=" + User.Instance.JWT;
                }
                else {
                    url += "?token=" + Config.TOKEN_ANONYMOUS;
                }
            }

            Console.WriteLine("Execute " + url);

            // The client is disposed when execute returns, so each call opens a new client.
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(15);
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", ELVOZA.User_Agent);


            HttpResponseMessage response = null;
            try
            {
                if (httpMethod == HttpMethod.Get)
                {
                    response = await client.GetAsync(url);
                }
                else if (httpMethod == HttpMethod.Post)
                {
                    StringContent strContent = null;

                    if (jToken != null)
                    {       
                        strContent = new StringContent(jToken.ToString(), Encoding.UTF8, "application/json");
                    }

                    // With no jToken the content is null and the POST is sent without a body.
                    response = await client.PostAsync(url, strContent);
                }
                else {
                    return;
                }
            }
            catch (Exception)
            {
                // Any failure while sending, including the 15-second timeout, is reported as 500
                // with no body and no token.
                onError(HttpStatusCode.InternalServerError, null, null);
                return;
            }

            string responseString = await response.Content.ReadAsStringAsync();
            // Only the media type counts, so "application/json; charset=utf-8" is JSON too.
            bool isJson = response.Content.Headers.ContentType != null && response.Content.Headers.ContentType.MediaType == "application/json";


            // Only 200 counts as success. Other 2xx codes fall through to the last branch and
            // reach onError.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // If Ressource is JSON
                if (isJson)
                {
                    try
                    {
                        JToken j = JToken.Parse(responseString);
                        onSuccess(responseString, j);
                    }
                    catch (Exception )
                    {
                        // A 200 body labelled JSON that does not parse is reported as 500 with the
                        // raw text.
                        onError(HttpStatusCode.InternalServerError, responseString, null);
                    }

                }
                else {
                    onSuccess(responseString, null);
                }



            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                Console.WriteLine("401 authenticatedRequest = {0}, hasReloadedSession = {1}", authenticatedRequest, hasReloadedSession);

                // Anonymous requests, and requests that have already reloaded once, are not
                // retried. A 401 with a parsable JSON body is passed to onSuccess here, not to
                // onError.
                if (!authenticatedRequest || hasReloadedSession){

                    if (isJson)
                    {
                        try
                        {
                            JToken j = JToken.Parse(responseString);
                            onSuccess(responseString, j);
                        }
                        catch
                        {
                            onError(HttpStatusCode.InternalServerError, responseString, null);
                        }
                    }
                    else
                    {
                        onError(response.StatusCode, responseString, null);
                    }

                    return;
                }
            

                // Vielleicht unerwartete Abmeldung vom server, Session wird neu abgerufen
                hasReloadedSession = true;

                // On success the same instance runs again with the same callbacks. On failure the
                // original 401 response is reported.
                User.Instance.reloadSession(() => {
                    Console.WriteLine("Restart HttpRequest");
                    this.execute(onSuccess, onError);

                },
                (_, _, _) =>
                {
                    if (isJson)
                    {
                        JToken j = null;
                        try
                        {
                            j = JToken.Parse(responseString);
                        }
                        catch
                        {
                            // A body labelled JSON that does not parse is reported with no token.
                        }
                        onError(response.StatusCode, responseString, j);
                    }
                    else
                    {
                        onError(response.StatusCode, responseString, null);
                    }
                });
            }
            else {


                // Every remaining status code goes to onError, with a token only when the JSON
                // body parses.
                if (isJson)
                {
                    JToken j = null;
                    try
                    {
                        j = JToken.Parse(responseString);
                    }
                    catch
                    {
                        // As above.
                    }
                    onError(response.StatusCode, responseString, j);
                }
                else {
                    onError(response.StatusCode, responseString, null);
                }
            }
        }
    }
}
