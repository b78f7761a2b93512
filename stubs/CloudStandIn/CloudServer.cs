// Stand-in for the cloud service that IxbeZo's CloudService and ConnectCloud call, run on this
// machine by the tests:
// - the REST API (auth/login, auth/refresh: requests signed with AWS Signature Version 4 by the
//   registered key pair; storage/status, settings/url, upload/url: an ID token in Authorization),
// - the upload target that upload/url hands out (a multipart form POST, like a pre-signed upload),
// - KMS Encrypt (AWS JSON 1.1, X-Amz-Target TrentService.Encrypt, signed by the same key pair),
// - the listing-site upload (Upload_ielove_url, "/upload"): a floor-plan image and its listing fields.
// Ciphertexts are AES under a key of this server, so it reads back the IDs that callers encrypt.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CloudStandIn
{
    public sealed class CloudServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string accessKey;
        private readonly string secretKey;
        private readonly long quota;
        private readonly byte[] masterKey = Random(32);
        private readonly HashSet<string> ids = new HashSet<string>();
        private readonly Dictionary<string, KeyValuePair<string, DateTime>> idTokens = new Dictionary<string, KeyValuePair<string, DateTime>>();
        private readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, KeyValuePair<string, string>> uploadPolicies = new Dictionary<string, KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> managePages = new Dictionary<string, string>();
        private readonly Dictionary<string, Dictionary<string, byte[]>> stored = new Dictionary<string, Dictionary<string, byte[]>>();
        private readonly Dictionary<string, byte[]> listings = new Dictionary<string, byte[]>();
        private int templateCount;

        /// <summary>Base URL, "http://localhost:port/".</summary>
        public string Url { get; }

        /// <summary>How long an ID token is accepted.</summary>
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

        /// <summary>Accepts requests signed by accessKey/secretKey; each ID may store quota bytes.</summary>
        public CloudServer(string accessKey, string secretKey, long quota)
        {
            this.accessKey = accessKey;
            this.secretKey = secretKey;
            this.quota = quota;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://localhost:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>The image the listing-site upload kept as "accountId/bknId/imageNum" or "accountId/template/templateId"; null if none.</summary>
        public byte[] ListingImage(string name)
        {
            lock (ids) return listings.TryGetValue(name, out byte[] data) ? data : null;
        }

        /// <summary>Registers a licence ID that may sign in.</summary>
        public void Register(string id)
        {
            lock (ids) ids.Add(id);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    lock (ids) Handle(context);
                }
                catch (Exception ex)
                {
                    Reply(context, 500, JsonConvert.SerializeObject(new { message = ex.Message }));
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string[] raw = request.RawUrl.Split(new[] { '?' }, 2);
            string path = raw[0];
            Dictionary<string, string> query = (raw.Length > 1 ? raw[1] : "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => Uri.UnescapeDataString(x[0]), x => Uri.UnescapeDataString(x.Length > 1 ? x[1] : ""));

            if (request.Headers["X-Amz-Target"] != null)
            {
                Kms(context, body);
                return;
            }
            if (path.EndsWith("/auth/login") || path.EndsWith("/auth/refresh"))
            {
                if (!SignedByKey(request, raw.Length > 1 ? raw[1] : "", body))
                {
                    Reply(context, 403, JsonConvert.SerializeObject(new { message = "The request signature does not match." }));
                    return;
                }
                string id;
                if (path.EndsWith("/auth/login"))
                {
                    var login = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(body));
                    id = login["id"];
                    if (!ids.Contains(id) || Decrypt(login["hash"]) != id)
                    {
                        Reply(context, 401, JsonConvert.SerializeObject(new { message = "Unauthorized" }));
                        return;
                    }
                    string refreshToken = Token();
                    refreshTokens[refreshToken] = id;
                    Reply(context, 200, JsonConvert.SerializeObject(new { idToken = IdToken(id), accessToken = Token(), refreshToken }));
                }
                else if (query.TryGetValue("token", out string token) && refreshTokens.TryGetValue(token, out id))
                {
                    Reply(context, 200, JsonConvert.SerializeObject(new { IdToken = IdToken(id), AccessToken = Token(), ExpiresIn = ((int)TokenLifetime.TotalSeconds).ToString(), TokenType = "Bearer" }));
                }
                else
                {
                    Reply(context, 401, JsonConvert.SerializeObject(new { message = "Unauthorized" }));
                }
                return;
            }
            if (request.HttpMethod == "POST" && path == "/upload-target")
            {
                Upload(context, request.ContentType, body);
                return;
            }
            if (request.HttpMethod == "POST" && path == "/upload")
            {
                Listing(context, request.ContentType, request.Headers["x-api-key"], body);
                return;
            }
            if (path.StartsWith("/manage/") && managePages.TryGetValue(path.Substring(8), out string owner))
            {
                Reply(context, 200, string.Concat(Files(owner).Select(x => x.Key + "\t" + x.Value.Length + "\n")), "text/plain; charset=utf-8");
                return;
            }
            if (!path.EndsWith("/storage/status") && !path.EndsWith("/settings/url") && !path.EndsWith("/upload/url"))
            {
                Reply(context, 404, JsonConvert.SerializeObject(new { message = "Not Found" }));
                return;
            }

            // The ID token names the user; the id parameter (the KMS ciphertext of the licence ID) must agree.
            if (!idTokens.TryGetValue(request.Headers["Authorization"] ?? "", out var session) || session.Value < DateTime.UtcNow)
            {
                Reply(context, 401, JsonConvert.SerializeObject(new { message = "Unauthorized" }));
                return;
            }
            string user = session.Key;
            if (!query.TryGetValue("id", out string cipher) || Decrypt(cipher) != user)
            {
                Reply(context, 403, JsonConvert.SerializeObject(new { message = "Forbidden" }));
                return;
            }
            if (path.EndsWith("/storage/status"))
            {
                double rate = (double)Files(user).Values.Sum(x => (long)x.Length) / quota;
                string status = rate >= 1 ? "deny" : rate >= 0.9 ? "warning" : "allow";
                Reply(context, 200, JsonConvert.SerializeObject(new { status, useRate = rate.ToString(CultureInfo.InvariantCulture) }));
            }
            else if (path.EndsWith("/settings/url"))
            {
                string page = Token();
                managePages[page] = user;
                Reply(context, 200, JsonConvert.SerializeObject(Url + "manage/" + page));
            }
            else if (!query.TryGetValue("filename", out string filename) || !query.TryGetValue("username", out string username) || filename == "" || username == "")
            {
                Reply(context, 400, JsonConvert.SerializeObject(new { message = "filename and username are required" }));
            }
            else
            {
                string policy = Token();
                uploadPolicies[policy] = new KeyValuePair<string, string>(user, username + "/" + filename);
                Reply(context, 200, JsonConvert.SerializeObject(new { url = Url + "upload-target", fields = new Dictionary<string, string> { { "key", username + "/" + filename }, { "policy", policy } } }));
            }
        }

        /// <summary>Stores the form's "file" part under its "key" for the user the one-time policy was issued to.</summary>
        private void Upload(HttpListenerContext context, string contentType, byte[] body)
        {
            Dictionary<string, byte[]> form = ReadForm(contentType, body);
            string policy = form.ContainsKey("policy") ? Encoding.UTF8.GetString(form["policy"]) : "";
            if (!uploadPolicies.TryGetValue(policy, out var target) || !form.ContainsKey("file")
                || !form.ContainsKey("key") || Encoding.UTF8.GetString(form["key"]) != target.Value)
            {
                Reply(context, 403, "");
                return;
            }
            // Removing the policy makes each issued upload good for one POST only, so a second
            // POST with the same fields gets 403, and policies have no expiry here; a pre-signed
            // form upload normally stays reusable until its policy expires.
            uploadPolicies.Remove(policy);
            Files(target.Key)[target.Value] = form["file"];
            Reply(context, 204, "");
        }

        /// <summary>
        /// Keeps the "fileData" part of a listing-site upload. Always needed: the x-api-key header and accountId,
        /// groupId, bknType; then name for a new template (answered with its number in message), templateId for
        /// bknType "madori", else bknId and imageNum. Answers result "0000", or "1000" naming the missing field in detail.
        /// </summary>
        private void Listing(HttpListenerContext context, string contentType, string apiKey, byte[] body)
        {
            Dictionary<string, byte[]> form = ReadForm(contentType, body);
            string Field(string name) => form.TryGetValue(name, out byte[] value) ? Encoding.UTF8.GetString(value) : "";
            var required = new List<string> { "accountId", "groupId", "bknType", "fileData" };
            required.AddRange(form.ContainsKey("name") ? new[] { "name" } : Field("bknType") == "madori" ? new[] { "templateId" } : new[] { "bknId", "imageNum" });
            string missing = string.IsNullOrEmpty(apiKey) ? "x-api-key" : required.FirstOrDefault(x => Field(x) == "");
            if (missing != null)
            {
                Reply(context, 200, JsonConvert.SerializeObject(new { result = "1000", message = "", detail = missing + " is required" }));
                return;
            }
            string message = "";
            string place = Field("bknId") + "/" + Field("imageNum");
            if (form.ContainsKey("name"))
            {
                message = (++templateCount).ToString();
                place = "template/" + message;
            }
            else if (Field("bknType") == "madori")
            {
                place = "template/" + Field("templateId");
            }
            listings[Field("accountId") + "/" + place] = form["fileData"];
            Reply(context, 200, JsonConvert.SerializeObject(new { result = "0000", message, detail = "" }));
        }

        private void Kms(HttpListenerContext context, byte[] body)
        {
            if (!SignedByKey(context.Request, "", body))
            {
                Reply(context, 400, JsonConvert.SerializeObject(new { __type = "InvalidSignatureException", message = "The request signature does not match." }), "application/x-amz-json-1.1");
                return;
            }
            // Only Encrypt is served; Decrypt and every other KMS operation get
            // UnknownOperationException here, although KMS supports them.
            if (context.Request.Headers["X-Amz-Target"] != "TrentService.Encrypt")
            {
                Reply(context, 400, JsonConvert.SerializeObject(new { __type = "UnknownOperationException" }), "application/x-amz-json-1.1");
                return;
            }
            var encrypt = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(body));
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(masterKey, aes.IV))
            {
                byte[] plain = Convert.FromBase64String(encrypt["Plaintext"]);
                // The blob is just the 16-byte IV followed by AES-CBC output under masterKey,
                // which is new for each server object, and KeyId echoes the request's value; KMS
                // returns an opaque blob and reports the key's ARN as KeyId.
                byte[] blob = aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray();
                Reply(context, 200, JsonConvert.SerializeObject(new { CiphertextBlob = Convert.ToBase64String(blob), KeyId = encrypt["KeyId"], EncryptionAlgorithm = "SYMMETRIC_DEFAULT" }), "application/x-amz-json-1.1");
            }
        }

        /// <summary>Reads back a Base64 ciphertext made by Kms; null if it was not.</summary>
        private string Decrypt(string cipher)
        {
            try
            {
                byte[] blob = Convert.FromBase64String(cipher);
                using (Aes aes = Aes.Create())
                using (ICryptoTransform decryptor = aes.CreateDecryptor(masterKey, blob.Take(16).ToArray()))
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(blob, 16, blob.Length - 16));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Checks an AWS Signature Version 4 Authorization header against the registered key pair.</summary>
        private bool SignedByKey(HttpListenerRequest request, string rawQuery, byte[] body)
        {
            Match auth = Regex.Match(request.Headers["Authorization"] ?? "",
                @"^AWS4-HMAC-SHA256 Credential=([^/,]+)/([^,]+), ?SignedHeaders=([^,]+), ?Signature=([0-9a-f]+)$");
            if (!auth.Success || auth.Groups[1].Value != accessKey)
            {
                return false;
            }
            string scope = auth.Groups[2].Value;
            string signedHeaders = auth.Groups[3].Value;
            string query = string.Join("&", rawQuery.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split(new[] { '=' }, 2))
                .Select(x => new[] { Uri.EscapeDataString(Uri.UnescapeDataString(x[0])), Uri.EscapeDataString(Uri.UnescapeDataString(x.Length > 1 ? x[1] : "")) })
                .OrderBy(x => x[0], StringComparer.Ordinal).ThenBy(x => x[1], StringComparer.Ordinal)
                .Select(x => x[0] + "=" + x[1]));
            string headers = string.Concat(signedHeaders.Split(';').Select(h => h + ":" + Regex.Replace((request.Headers[h] ?? "").Trim(), " +", " ") + "\n"));
            string canonicalRequest = request.HttpMethod + "\n" + request.RawUrl.Split('?')[0] + "\n" + query + "\n" + headers + "\n" + signedHeaders + "\n" + Hex(Sha256(body));
            // X-Amz-Date goes into the string to sign but is never compared with the clock or with
            // the date in the scope, so an old signature still passes here, whereas AWS rejects a
            // request whose time is too far from its own.
            string stringToSign = "AWS4-HMAC-SHA256\n" + request.Headers["X-Amz-Date"] + "\n" + scope + "\n" + Hex(Sha256(Encoding.UTF8.GetBytes(canonicalRequest)));
            byte[] key = Encoding.UTF8.GetBytes("AWS4" + secretKey);
            foreach (string part in scope.Split('/'))
            {
                key = Hmac(key, part);
            }
            return Hex(Hmac(key, stringToSign)) == auth.Groups[4].Value;
        }

        private static Dictionary<string, byte[]> ReadForm(string contentType, byte[] body)
        {
            var form = new Dictionary<string, byte[]>();
            Match boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)");
            if (!boundary.Success)
            {
                return form;
            }
            // A CRLF in front makes the first delimiter look like the others.
            byte[] data = Encoding.ASCII.GetBytes("\r\n").Concat(body).ToArray();
            byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary.Groups[1].Value);
            byte[] blank = Encoding.ASCII.GetBytes("\r\n\r\n");
            int at = IndexOf(data, delimiter, 0);
            while (at >= 0)
            {
                int start = at + delimiter.Length;
                int next = IndexOf(data, delimiter, start);
                int headerEnd = IndexOf(data, blank, start);
                if (next < 0 || headerEnd < 0 || headerEnd > next)
                {
                    break;
                }
                string headers = Encoding.UTF8.GetString(data, start, headerEnd - start);
                string name = Regex.Match(headers, "\\bname=\"?([^\";\r\n]+)").Groups[1].Value;
                form[name] = data.Skip(headerEnd + blank.Length).Take(next - headerEnd - blank.Length).ToArray();
                at = next;
            }
            return form;
        }

        private static int IndexOf(byte[] data, byte[] value, int from)
        {
            for (int i = from; i <= data.Length - value.Length; i++)
            {
                int j = 0;
                while (j < value.Length && data[i + j] == value[j]) j++;
                if (j == value.Length) return i;
            }
            return -1;
        }

        private Dictionary<string, byte[]> Files(string id)
        {
            if (!stored.TryGetValue(id, out var files))
            {
                stored[id] = files = new Dictionary<string, byte[]>();
            }
            return files;
        }

        private string IdToken(string id)
        {
            string token = Token();
            idTokens[token] = new KeyValuePair<string, DateTime>(id, DateTime.UtcNow + TokenLifetime);
            return token;
        }

        private static string Token()
        {
            return Hex(Random(32));
        }

        private static byte[] Random(int length)
        {
            byte[] bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return bytes;
        }

        private static byte[] Sha256(byte[] data)
        {
            using (var sha = SHA256.Create()) return sha.ComputeHash(data);
        }

        private static byte[] Hmac(byte[] key, string data)
        {
            using (var hmac = new HMACSHA256(key)) return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
        }

        private static string Hex(byte[] data)
        {
            return string.Concat(data.Select(b => b.ToString("x2")));
        }

        private static void Reply(HttpListenerContext context, int status, string body, string contentType = "application/json")
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            if (data.Length > 0)
            {
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
            context.Response.Close();
        }
    }
}
