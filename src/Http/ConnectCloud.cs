/*
 * Sends HTTP requests to the cloud in three ways: signed with an access key pair by AWS Signature
 * Version 4, carrying an ID token in Authorization, or as a plain POST or multipart upload. All of
 * them go through SendAsync. SendAsync builds a fresh HttpClient from the stored proxy settings,
 * reads the body as text and parses it from JSON into the type each caller picks. Every finished
 * request overwrites the shared resType and message fields, so concurrent requests on one instance
 * overwrite each other's result.
 */
using Amazon;
using Amazon.Runtime.Internal.Auth;
using Amazon.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace IxbeZo.Http
{
    /// <summary>
    /// クラウドサービスとの通信. 要求ごとに作り、直前の要求の結果を IsError / GetMessage / GetResType で返す.
    /// ProxyServer に保存されたプロキシ設定で接続する.
    /// </summary>
    public class ConnectCloud
    {
        /// <summary>
        /// 直前の要求の結果.
        /// </summary>
        public enum CloudResponseResultType
        {
            Success,
            Error,
            /// <summary>
            /// Unauthorized is set only for HTTP 401; every other failure becomes Error.
            /// </summary>
            Unauthorized
        }

        /// <summary>
        /// アップロード先. fields はファイルと一緒にそのままフォームで送る.
        /// </summary>
        public class UploadInfo
        {
            public string url;
            public Dictionary<string, string> fields;
        }

        /// <summary>
        /// 掲載サイトのアップロード API の応答. result が "0000" なら成功.
        /// </summary>
        public class IeloveResponse
        {
            public string result;
            public string message;
            public string detail;
        }

        // API Gateway の署名(AWS 署名バージョン4)のサービス名とリージョン.
        private const string SERVICE_NAME = "execute-api";
        /// <summary>
        /// Region and service name go into the signing scope, so they must match the endpoint or
        /// the server rejects the signature.
        /// </summary>
        private static readonly string REGION = RegionEndpoint.APNortheast1.SystemName;

        private readonly string accessKey;
        private readonly string secretKey;
        /// <summary>
        /// Starts as Success, so IsError is false before any request has run.
        /// </summary>
        private CloudResponseResultType resType = CloudResponseResultType.Success;
        private string message = "";

        public ConnectCloud()
        {
        }

        /// <summary>
        /// The key pair is used only by RequestAwsAsync; the parameterless constructor leaves both
        /// fields null.
        /// </summary>
        public ConnectCloud(string accessKey, string secretKey)
        {
            this.accessKey = accessKey;
            this.secretKey = secretKey;
        }

        public bool IsError()
        {
            return this.resType != CloudResponseResultType.Success;
        }

        public string GetMessage()
        {
            return this.message;
        }

        public CloudResponseResultType GetResType()
        {
            return this.resType;
        }

        /// <summary>
        /// アクセスキーで署名して送り、応答の JSON を Dictionary で返す. 失敗時は null.
        /// </summary>
        public async Task<object> RequestAwsAsync(Uri uri, string body, HttpMethod method)
        {
            // A null body is hashed as the empty string, which matches a request sent with no
            // content.
            byte[] payload = Encoding.UTF8.GetBytes(body ?? "");
            var request = new HttpRequestMessage(method, uri);
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }

            // 署名する要素: メソッド, パス, クエリ, host と x-amz-date, 本文のハッシュ.
            DateTime signedAt = DateTime.UtcNow;
            // The same signedAt instant feeds the X-Amz-Date header and the signature. Taking the
            // time twice could give the two a different second and break verification.
            string amzDate = AWS4Signer.FormatDateTime(signedAt, AWSSDKUtils.ISO8601BasicDateTimeFormat);
            // Builds the canonical query. It splits on '&', splits each pair at the first '=',
            // unescapes and re-escapes both parts with EscapeDataString, and sorts by name then
            // value in ordinal order. For example, "?b=2&a=1&flag" becomes "a=1&b=2&flag=".
            string query = string.Join("&", uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split(new[] { '=' }, 2))
                .Select(x => new[] { Uri.EscapeDataString(Uri.UnescapeDataString(x[0])), Uri.EscapeDataString(Uri.UnescapeDataString(x.Length > 1 ? x[1] : "")) })
                .OrderBy(x => x[0], StringComparer.Ordinal).ThenBy(x => x[1], StringComparer.Ordinal)
                .Select(x => x[0] + "=" + x[1]));
            // The canonical request has these lines in order: method, path, query, the two
            // canonical headers, a blank line, the signed header list, and the lowercase hex
            // SHA-256 of the payload. host and x-amz-date must match what is actually sent; the
            // path is used exactly as AbsolutePath gives it.
            string canonicalRequest = method.Method + "\n" + uri.AbsolutePath + "\n" + query + "\n"
                + "host:" + uri.Authority + "\n" + "x-amz-date:" + amzDate + "\n\n"
                + "host;x-amz-date\n" + AWSSDKUtils.ToHex(AWS4Signer.ComputeHash(payload), true);
            var signature = AWS4Signer.ComputeSignature(this.accessKey, this.secretKey, REGION, signedAt, SERVICE_NAME, "host;x-amz-date", canonicalRequest);
            request.Headers.Add("X-Amz-Date", amzDate);
            // TryAddWithoutValidation adds the signature string as is, without parsing it as a
            // typed header value.
            request.Headers.TryAddWithoutValidation("Authorization", signature.ForAuthorizationHeader);

            return await this.SendAsync<Dictionary<string, string>>(request);
        }

        /// <summary>
        /// ID トークンを付けて送る. 応答はエンドポイントにより、管理ページ URL (string)、
        /// アップロード先 (UploadInfo)、それ以外は Dictionary で返す. 失敗時は null.
        /// </summary>
        public async Task<object> RequestCloudAsyncWithToken(Uri uri, string body, HttpMethod method, string idToken)
        {
            var request = new HttpRequestMessage(method, uri);
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            // The token is sent as the whole Authorization value, with no scheme prefix added.
            request.Headers.TryAddWithoutValidation("Authorization", idToken);

            // The path suffix picks the response type: "/settings/url" is read as a JSON string,
            // "/upload/url" as UploadInfo, and anything else as a string dictionary.
            if (uri.AbsolutePath.EndsWith("/settings/url"))
            {
                return await this.SendAsync<string>(request);
            }
            if (uri.AbsolutePath.EndsWith("/upload/url"))
            {
                return await this.SendAsync<UploadInfo>(request);
            }
            return await this.SendAsync<Dictionary<string, string>>(request);
        }

        /// <summary>
        /// fields とファイル(最後の項目 "file")をフォームで送る. 結果は IsError で見る.
        /// </summary>
        public async Task UploadFilesToServerAsync(Uri uri, Dictionary<string, string> fields, string path)
        {
            // The file is opened before SendAsync's try block, so a missing or locked file throws
            // to the caller and leaves resType unchanged. The stream stays open until the upload
            // finishes.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var content = new MultipartFormDataContent();
                foreach (var field in fields)
                {
                    content.Add(new StringContent(field.Value), field.Key);
                }
                // The file part is added after every field, so it is always the last part of the
                // form.
                content.Add(new StreamContent(fs), "file", Path.GetFileName(path));

                // The parsed body is discarded; the caller learns the outcome only from IsError
                // and GetMessage.
                await this.SendAsync<object>(new HttpRequestMessage(HttpMethod.Post, uri) { Content = content });
            }
        }

        /// <summary>
        /// content を POST し、応答の JSON を T で返す. 失敗時は null.
        /// </summary>
        public async Task<T> PostRequestAsync<T>(string url, HttpContent content) where T : class
        {
            return await this.SendAsync<T>(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
        }

        /// <summary>
        /// Central send step: a non-success status or any exception sets the error state and
        /// returns default(T), which is null for the reference types used here. A success clears
        /// message.
        /// </summary>
        private async Task<T> SendAsync<T>(HttpRequestMessage request)
        {
            try
            {
                using (HttpClient client = CreateClient())
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    // The body is read before the status check so an error response's text can go
                    // into message.
                    string text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        // For example, a 403 with body "denied" gives Error and the message "403
                        // Forbidden: denied".
                        this.resType = response.StatusCode == HttpStatusCode.Unauthorized ? CloudResponseResultType.Unauthorized : CloudResponseResultType.Error;
                        this.message = (int)response.StatusCode + " " + response.ReasonPhrase + ": " + text;
                        return default(T);
                    }
                    // A body that is not valid JSON for T throws here and is turned into Error by
                    // the catch below.
                    T result = JsonConvert.DeserializeObject<T>(text);
                    this.resType = CloudResponseResultType.Success;
                    this.message = "";
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Network, proxy and JSON errors all end here, and only the exception's Message is
                // kept.
                this.resType = CloudResponseResultType.Error;
                this.message = ex.Message;
                return default(T);
            }
        }

        private static HttpClient CreateClient()
        {
            // Proxy settings are read again for every client, so a change takes effect on the next
            // request.
            ProxyServer.GetFromRegistry(out bool useProxy, out string url, out bool useAuth, out string account, out string password);
            var handler = new HttpClientHandler();
            if (useProxy)
            {
                // Credentials are attached only when authentication is on; otherwise the proxy is
                // used without them.
                handler.Proxy = new WebProxy(url) { Credentials = useAuth ? new NetworkCredential(account, password) : null };
                handler.UseProxy = true;
            }
            return new HttpClient(handler);
        }
    }
}
