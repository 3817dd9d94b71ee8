using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The game's REST connection to the exercise server. Requests run in the background; every reply is handed
/// back on the main thread. JSON replies arrive as Dictionary&lt;string, object&gt; and List&lt;object&gt;.
/// </summary>
public class ServerConnection : Singleton<ServerConnection>
{
    public delegate void ReceivedCallback(Exception exception, Dictionary<string, object> reply);
    public delegate void FinishedCallback(Exception exception, RestMessage.Reply reply);

    /// <summary>
    /// Message of the exception an aborted request calls back with.
    /// </summary>
    public const string DOWNLOAD_ABORTED = "DOWNLOAD_ABORTED";

    private static Logger logger = new Logger("ServerConnection", Logger.LogLevel.DEBUG);
    private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

    private int connecting;

    /// <summary>
    /// Off in flight mode: then no websocket is opened and no exercise state is sent.
    /// </summary>
    public bool EnableConnection { get; set; } = true;

    public bool IsConnecting
    {
        get { return connecting > 0; }
        set { connecting = value ? Math.Max(connecting, 1) : 0; }
    }

    /// <summary>
    /// True once the server answered a sign-in or an authentication.
    /// </summary>
    public bool IsConnected { get; private set; }

    public bool IsAuthenticated { get; set; }

    void Awake()
    {
        UnityThread.initUnityThread();
    }

    internal string BaseUrl
    {
        get
        {
            WebPreferences web = Preferences.Instance.WebPreferences;
            return web.Hostname.TrimEnd('/') + (string.IsNullOrEmpty(web.Port) ? "" : ":" + web.Port);
        }
    }

    /// <summary>
    /// Chooses the first server of the list when no server is chosen yet.
    /// </summary>
    public void SetupWebPreferences()
    {
        WebPreferences web = Preferences.Instance.WebPreferences;
        if (!string.IsNullOrEmpty(web.Hostname))
        {
            return;
        }
        ServerData server = ServerList.Instance.Servers[0];
        web.Hostname = server.Hostname;
        web.Port = server.Port;
        web.ApiId = server.ApiId;
        web.ApiSecret = server.ApiSecret;
        Preferences.Instance.Save();
    }

    /// <summary>
    /// Signs in with name and password; any JSON reply, also a refusal with error_description, reaches the callback.
    /// </summary>
    public void Login(string user, string password, ReceivedCallback callback)
    {
        SendForReply(TokenRequest(new Dictionary<string, string> { { "grant_type", "password" }, { "username", user }, { "password", password } }), callback, true);
    }

    /// <summary>
    /// Signs in with the Facebook session; without one there is nothing to sign in with and the reply is null.
    /// </summary>
    public void Login(ReceivedCallback callback)
    {
        if (!Facebook.Unity.FB.IsLoggedIn)
        {
            UnityThread.executeInUpdate(() => callback(null, null));
            return;
        }
        SendForReply(TokenRequest(new Dictionary<string, string> { { "grant_type", "facebook" } }), callback, true);
    }

    /// <summary>
    /// A request for a token with the given grant, sent with the app's id and secret.
    /// </summary>
    private HttpRequestMessage TokenRequest(Dictionary<string, string> grant)
    {
        WebPreferences web = Preferences.Instance.WebPreferences;
        grant["client_id"] = web.ApiId ?? "";
        grant["client_secret"] = web.ApiSecret ?? "";
        return new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/oauth/token") { Content = new FormUrlEncodedContent(grant) };
    }

    /// <summary>
    /// Stores the token of a successful sign-in; false when the reply holds none.
    /// </summary>
    public bool SetLoginInfo(Dictionary<string, object> reply)
    {
        if (reply == null || !reply.ContainsKey("access_token") || reply["access_token"] == null)
        {
            return false;
        }
        Preferences.Instance.WebPreferences.AccessToken = reply["access_token"].ToString();
        Preferences.Instance.Save();
        IsAuthenticated = true;
        IsConnected = true;
        return true;
    }

    /// <summary>
    /// Checks the stored token with the server; when it is valid the teacher's websocket is opened.
    /// </summary>
    public void Authenticate(Action<Exception, bool> callback)
    {
        if (!Preferences.Instance.WebPreferences.HasAccessToken)
        {
            UnityThread.executeInUpdate(() => callback(null, false));
            return;
        }
        HttpRequestMessage request = Authorized(HttpMethod.Get, "/api/me");
        Send(request, true, (e, status, body) =>
        {
            bool authenticated = e == null && status == HttpStatusCode.OK;
            IsAuthenticated = authenticated;
            IsConnected = e == null;
            if (authenticated && EnableConnection)
            {
                WASWebSocket.Instance.EstablishConnection();
            }
            callback(e, authenticated);
        });
    }

    public void Register(string user, string email, string password, ReceivedCallback callback)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/api/register");
        request.Content = Json(new Dictionary<string, object> { { "username", user }, { "email", email }, { "password", password } });
        SendForReply(request, callback, true);
    }

    public void AcceptPrivacyAgreement(Action<Exception, bool> callback)
    {
        Send(Authorized(HttpMethod.Post, "/api/privacy"), false, (e, status, body) =>
        {
            Dictionary<string, object> reply = e == null ? Parse(body) as Dictionary<string, object> : null;
            callback(e, status == HttpStatusCode.OK && reply != null && reply.ContainsKey("accepted") && true.Equals(reply["accepted"]));
        });
    }

    /// <summary>
    /// Fetches an exercise group by id, or "demo" and "me", which answer with the id of the real group.
    /// Public demo groups need no sign-in.
    /// </summary>
    public Option<IRequestHandle> DownloadExerciseGroup(string id, string langCode, ReceivedCallback callback, bool fromPublicDemo)
    {
        return Download((fromPublicDemo ? "/api/public/groups/" : "/api/groups/") + id + "?lang=" + Uri.EscapeDataString(langCode), callback);
    }

    public Option<IRequestHandle> DownloadExercise(string id, string langCode, ReceivedCallback callback, bool fromPublicDemo)
    {
        return Download((fromPublicDemo ? "/api/public/exercises/" : "/api/exercises/") + Uri.EscapeDataString(id) + "?lang=" + Uri.EscapeDataString(langCode), callback);
    }

    /// <summary>
    /// Joins the classroom of a scanned code. A refusal reports its HTTP status as the exception's message,
    /// "503" when the server cannot be reached; success replies "204".
    /// </summary>
    public void ClassroomRequest(string code, FinishedCallback callback)
    {
        HttpRequestMessage request = Authorized(HttpMethod.Post, "/api/classrooms/join");
        request.Content = Json(new Dictionary<string, object> { { "code", code } });
        Send(request, false, (e, status, body) =>
        {
            if (e != null)
            {
                callback(new Exception(((int)HttpStatusCode.ServiceUnavailable).ToString()), null);
            }
            else if ((int)status >= 300)
            {
                callback(new Exception(((int)status).ToString()), null);
            }
            else
            {
                callback(null, new RestMessage.Reply { Data = ((int)status).ToString() });
            }
        });
    }

    /// <summary>
    /// Sends the state of an exercise when signed in and not in flight mode.
    /// </summary>
    public void CheckAndSendExercise(Exercise exercise)
    {
        if (!IsAuthenticated || !EnableConnection)
        {
            return;
        }
        HttpRequestMessage request = Authorized(HttpMethod.Put, "/api/states/" + Uri.EscapeDataString(exercise.Id));
        request.Content = Json(new Dictionary<string, object> { { "state", (int)exercise.State }, { "timeInExercise", exercise.TimeInExercise } });
        Send(request, false, (e, status, body) => logger.Debug("Sent state of " + exercise.Id + ": " + (e != null ? e.Message : status.ToString())));
    }

    /// <summary>
    /// Sends the list of locally solved exercises.
    /// </summary>
    public void SendExerciseDictionary()
    {
        if (!IsAuthenticated)
        {
            return;
        }
        HttpRequestMessage request = Authorized(HttpMethod.Post, "/api/states");
        request.Content = Json(DH.I.BuildExerciseDictionary());
        Send(request, false, (e, status, body) => logger.Debug("Sent solved exercises: " + (e != null ? e.Message : status.ToString())));
    }

    private HttpRequestMessage Authorized(HttpMethod method, string path)
    {
        HttpRequestMessage request = new HttpRequestMessage(method, BaseUrl + path);
        if (Preferences.Instance.WebPreferences.HasAccessToken)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Preferences.Instance.WebPreferences.AccessToken);
        }
        return request;
    }

    private static HttpContent Json(object value)
    {
        return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
    }

    private Option<IRequestHandle> Download(string path, ReceivedCallback callback)
    {
        return Option<IRequestHandle>.Some(Send(Authorized(HttpMethod.Get, path), false, (e, status, body) =>
        {
            if (e == null && status != HttpStatusCode.OK)
            {
                e = new Exception(((int)status).ToString());
            }
            if (e != null)
            {
                callback(e, null);
                return;
            }
            callback(null, Parse(body) as Dictionary<string, object>);
        }));
    }

    private void SendForReply(HttpRequestMessage request, ReceivedCallback callback, bool connecting)
    {
        Send(request, connecting, (e, status, body) =>
        {
            if (e == null)
            {
                IsConnected = true;
            }
            callback(e, e == null ? Parse(body) as Dictionary<string, object> : null);
        });
    }

    /// <summary>
    /// Sends the request in the background and calls back on the main thread with the transport error, or with
    /// the status and body. An aborted request calls back with DOWNLOAD_ABORTED.
    /// </summary>
    private RequestHandle Send(HttpRequestMessage request, bool connecting, Action<Exception, HttpStatusCode, string> done)
    {
        RequestHandle handle = new RequestHandle();
        if (connecting)
        {
            this.connecting++;
        }
        logger.Debug(request.Method + " " + request.RequestUri);
        Task.Run(async () =>
        {
            Exception error = null;
            HttpStatusCode status = 0;
            string body = null;
            try
            {
                using (request)
                using (HttpResponseMessage response = await client.SendAsync(request, handle.Token))
                {
                    status = response.StatusCode;
                    body = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = handle.Token.IsCancellationRequested ? new Exception(DOWNLOAD_ABORTED) : e;
            }
            UnityThread.executeInUpdate(() =>
            {
                if (connecting && this.connecting > 0)
                {
                    this.connecting--;
                }
                done(error, status, body);
            });
        });
        return handle;
    }

    /// <summary>
    /// JSON as dictionaries, lists, strings, longs, doubles and booleans; null for no or invalid JSON.
    /// </summary>
    public static object Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }
        try
        {
            return ToPlain(JToken.ReadFrom(new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None }));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static object ToPlain(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (JProperty p in ((JObject)token).Properties())
                {
                    dict[p.Name] = ToPlain(p.Value);
                }
                return dict;
            case JTokenType.Array:
                List<object> list = new List<object>();
                foreach (JToken item in (JArray)token)
                {
                    list.Add(ToPlain(item));
                }
                return list;
            case JTokenType.Null:
                return null;
            default:
                return ((JValue)token).Value;
        }
    }

    private class RequestHandle : IRequestHandle
    {
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public CancellationToken Token { get { return cancel.Token; } }

        public void Abort()
        {
            cancel.Cancel();
        }
    }
}
