// Stand-in for the Facebook SDK for Unity (outside SDK, Facebook.Unity): a sign-in service that is
// not rebuilt. It initialises, but nobody is signed in: log-ins, Graph API calls, app requests and
// payments all answer with an error, and there is no access token.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    public interface IAppRequestResult : IResult { }

    public interface IPayResult : IResult { }

    /// <summary>
    /// Every callback in this stub gets this fixed error result, with null ResultDictionary and
    /// RawResult, where the real SDK passes on what the server sent back.
    /// </summary>
    class NotSignedInResult : ILoginResult, IGraphResult, IAppRequestResult, IPayResult
    {
        public string Error { get { return "Facebook: not signed in"; } }
        public IDictionary<string, object> ResultDictionary { get { return null; } }
        public string RawResult { get { return null; } }
    }

    public class AccessToken
    {
        // Null while nobody is signed in, which is always here.
        public static AccessToken CurrentAccessToken { get { return null; } }

        public string TokenString { get; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return false; } }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        public static void ActivateApp() { }

        /// <summary>
        /// No log-in dialog opens, unlike the real SDK; the callback runs at once, inside this
        /// call, with the error result.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (callback != null)
                callback(new NotSignedInResult());
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (callback != null)
                callback(new NotSignedInResult());
        }

        public static void LogOut() { }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData = null)
        {
            if (callback != null)
                callback(new NotSignedInResult());
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            if (callback != null)
                callback(new NotSignedInResult());
        }

        public static class Canvas
        {
            // Nothing is paid.
            public static void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, FacebookDelegate<IPayResult> callback)
            {
                if (callback != null)
                    callback(new NotSignedInResult());
            }
        }
    }
}
