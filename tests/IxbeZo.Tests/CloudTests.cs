/*
 * Drives ConnectCloud against a local CloudServer to check sign-in, refusal of an unknown ID,
 * token expiry and refresh, storage status, the management URL, a file upload and a multipart
 * listing upload. The constructor registers one licence ID and points the cloud and KMS URL
 * settings at the server, and Dispose shuts it down. SignIn posts the ID with its KMS ciphertext
 * through a key-pair ConnectCloud and returns the token dictionary; later calls pass its idToken
 * to RequestCloudAsyncWithToken. Endpoint and IdParam build the versioned URLs and the ciphered id
 * query the tests share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Amazon.KeyManagementService;
using Amazon.KeyManagementService.Model;
using CloudStandIn;
using IxbeZo.Constants;
using IxbeZo.Http;
using IxbeZo.Properties;
using Newtonsoft.Json;
using Xunit;

namespace IxbeZo.Tests
{
    /// <summary>
    /// The cloud calls CloudService makes, in its order and form, through ConnectCloud against the
    /// stand-in (stubs/CloudStandIn). CloudService itself uses App, MainWindow and MessageBox,
    /// which don't load under Mono.
    /// </summary>
    public class CloudTests : IDisposable
    {
        private const string AccessKey = "AKIDSTANDIN0001";
        private const string SecretKey = "stand-in-secret-key";
        private const string AuthID = "A1B2-C3D4-E5F6-G7H8";
        /// <summary>
        /// One server per test instance, built with the key pair the signed requests and the KMS
        /// client use; the 950-byte upload test reads its 1000 as the storage size.
        /// </summary>
        private readonly CloudServer server = new CloudServer(AccessKey, SecretKey, 1000);

        public CloudTests()
        {
            // This is the only ID registered, so the sign-in of any other ID is refused.
            server.Register(AuthID);
            // The settings point the cloud service and KMS at the stand-in on this machine.
            Settings.Default.Cloud_service_base_url = server.Url;
            Settings.Default.Kms_service_url = server.Url;
        }

        public void Dispose()
        {
            // xUnit makes a new instance for each test, so each test gets its own server and this
            // stops it afterwards.
            server.Dispose();
        }

        [Fact]
        public async Task SignInOpensTheStorageStatus()
        {
            // The login reply names the token "idToken" in lower camel case, while the refresh
            // reply further down uses "IdToken".
            string idToken = (await SignIn(AuthID))["idToken"];

            var cc = new ConnectCloud();
            // The reply comes back as object; the as-cast yields null for any other type, so a
            // wrong shape fails at the indexer below.
            var status = await cc.RequestCloudAsyncWithToken(Endpoint("/storage/status", IdParam()), null, HttpMethod.Get, idToken) as Dictionary<string, string>;

            // GetMessage is the assertion's message, so a failure shows the error text
            // ConnectCloud recorded.
            Assert.False(cc.IsError(), cc.GetMessage());
            Assert.Equal("allow", status["status"]);
            // A newly registered ID has stored nothing yet, so its use rate is 0.
            Assert.Equal(0, double.Parse(status["useRate"]));
        }

        [Fact]
        public async Task SignInOfAnUnknownIdIsRefused()
        {
            var cc = new ConnectCloud(AccessKey, SecretKey);
            // The hash is a genuine ciphertext of the unknown ID, so the refusal comes from the ID
            // not being registered, not from a bad hash.
            var values = new Dictionary<string, string> { { "id", "9999-9999-9999-9999" }, { "hash", Cipher("9999-9999-9999-9999") } };

            var res = await cc.RequestAwsAsync(Endpoint("/auth/login"), JsonConvert.SerializeObject(values), HttpMethod.Post);

            // On refusal the call returns null and records the error state instead of throwing.
            Assert.Null(res);
            Assert.True(cc.IsError());
            Assert.Equal(ConnectCloud.CloudResponseResultType.Unauthorized, cc.GetResType());
        }

        [Fact]
        public async Task AnExpiredTokenIsRefusedUntilTheRefreshTokenRenewsIt()
        {
            // Tokens issued now last one second, so the 1.5 second wait leaves them expired.
            server.TokenLifetime = TimeSpan.FromSeconds(1);
            var tokens = await SignIn(AuthID);
            await Task.Delay(1500);
            // Restored before the refresh, so the renewed token cannot expire while the rest of
            // the test runs.
            server.TokenLifetime = TimeSpan.FromHours(1);

            var cc = new ConnectCloud();
            // The expired token gives null with Unauthorized, the state that makes the refresh
            // below necessary.
            Assert.Null(await cc.RequestCloudAsyncWithToken(Endpoint("/storage/status", IdParam()), null, HttpMethod.Get, tokens["idToken"]));
            Assert.Equal(ConnectCloud.CloudResponseResultType.Unauthorized, cc.GetResType());

            // CloudService.RefreshToken: a signed GET with the URL-encoded refresh token.
            var param = new Dictionary<string, string> { { "token", Uri.EscapeDataString(tokens["refreshToken"]) } };
            // The refresh goes through a fresh key-pair ConnectCloud, while cc keeps the token
            // path it failed on.
            var refreshed = await new ConnectCloud(AccessKey, SecretKey).RequestAwsAsync(Endpoint("/auth/refresh", param), null, HttpMethod.Get) as Dictionary<string, string>;

            // cc is reused after its earlier error; the IsError check below shows a later
            // successful call leaves it clear.
            var status = await cc.RequestCloudAsyncWithToken(Endpoint("/storage/status", IdParam()), null, HttpMethod.Get, refreshed["IdToken"]) as Dictionary<string, string>;
            Assert.False(cc.IsError(), cc.GetMessage());
            Assert.Equal("allow", status["status"]);
        }

        [Fact]
        public async Task TheManagementUrlComesBackAsAString()
        {
            string idToken = (await SignIn(AuthID))["idToken"];

            var cc = new ConnectCloud();
            // This endpoint's body comes back as a plain string, so the cast is to string rather
            // than to a dictionary.
            var url = await cc.RequestCloudAsyncWithToken(Endpoint("/settings/url", IdParam()), null, HttpMethod.Get, idToken) as string;

            Assert.False(cc.IsError(), cc.GetMessage());
            // Only the prefix is checked: the URL handed back points at the same server.
            Assert.StartsWith(server.Url, url);
        }

        [Fact]
        public async Task AnUploadedFileCountsAgainstTheStorage()
        {
            string idToken = (await SignIn(AuthID))["idToken"];
            string dir = Path.Combine(Path.GetTempPath(), "IxbeZo.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // A space and non-ASCII characters in the name exercise the escaping of the filename
            // parameter and the upload's file part.
            string file = Path.Combine(dir, "間取り 1.mdzx");
            File.WriteAllBytes(file, new byte[950]);
            try
            {
                // CloudService.GetUploadURL, then UploadFile with what it handed out.
                var cc = new ConnectCloud();
                var param = IdParam();
                // The file name is escaped as CloudService does, while the user name goes in
                // unescaped.
                param.Add("filename", Uri.EscapeDataString(Path.GetFileName(file)));
                param.Add("username", "山田");
                // The reply is an UploadInfo whose url and fields are the target and form fields
                // of the upload that follows.
                var info = await cc.RequestCloudAsyncWithToken(Endpoint("/upload/url", param), null, HttpMethod.Get, idToken) as ConnectCloud.UploadInfo;
                Assert.False(cc.IsError(), cc.GetMessage());

                // The file goes to the URL handed out, not to an Endpoint URL.
                await cc.UploadFilesToServerAsync(new Uri(info.url), info.fields, file);
                Assert.False(cc.IsError(), cc.GetMessage());

                var status = await cc.RequestCloudAsyncWithToken(Endpoint("/storage/status", IdParam()), null, HttpMethod.Get, idToken) as Dictionary<string, string>;
                Assert.Equal("warning", status["status"]);
                // 950 bytes against the server's 1000 give 950 / 1000 = 0.95, and at that rate the
                // status above is "warning" rather than "allow".
                Assert.Equal(0.95, double.Parse(status["useRate"]), 3);
            }
            finally
            {
                // Runs even when an assertion throws, removing the folder together with the file.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task TheListingUploadKeepsTheImage()
        {
            // The form IeloveUploadCommand_Executed posts for the start arguments
            // accountId=A100 groupId=G20 bknType=chintai bknId=B300 imageNum=4 key=api-key-1.
            Settings.Default.Upload_ielove_url = server.Url + "upload";
            // Parts are joined with CRLF under boundary "b"; the empty string after "--b--" leaves
            // a closing CRLF.
            var form = new StringContent(string.Join("\r\n",
                "--b", "Content-Disposition: form-data; name=accountId", "", "A100",
                "--b", "Content-Disposition: form-data; name=groupId", "", "G20",
                "--b", "Content-Disposition: form-data; name=bknType", "", "chintai",
                "--b", "Content-Disposition: form-data; name=bknId", "", "B300",
                "--b", "Content-Disposition: form-data; name=imageNum", "", "4",
                "--b", "Content-Disposition: form-data; name=fileData; filename=honya", "Content-Type: binary/octet-stream", "", "JPEG",
                "--b--", ""));
            // Set by hand so the boundary in the header matches the one in the body.
            form.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=b");
            form.Headers.Add("x-api-key", "api-key-1");

            var cc = new ConnectCloud();
            // The reply is read as IeloveResponse, whose result "0000" this test takes as success.
            var result = await cc.PostRequestAsync<ConnectCloud.IeloveResponse>(CommonConst.UPLOAD_IELOVE_URL, form);

            Assert.False(cc.IsError(), cc.GetMessage());
            Assert.Equal("0000", result.result);
            // The server files the image under accountId/bknId/imageNum, A100/B300/4; groupId and
            // bknType are not part of that key.
            Assert.Equal(Encoding.ASCII.GetBytes("JPEG"), server.ListingImage("A100/B300/4"));
        }

        /// <summary>
        /// CloudService.GetCipheredByCMK with the KMS client CloudService.CreateCMK builds.
        /// </summary>
        private static string Cipher(string s)
        {
            // The region is given explicitly because a ServiceURL alone names no signing region.
            var kmsc = new AmazonKeyManagementServiceClient(AccessKey, SecretKey, new AmazonKeyManagementServiceConfig { ServiceURL = CommonConst.KMS_SERVICE_URL, AuthenticationRegion = "ap-northeast-1" });
            var request = new EncryptRequest { KeyId = "alias/ixbezo", Plaintext = new MemoryStream(Encoding.UTF8.GetBytes(s)) };
            // The Base64 of the ciphertext blob is what goes into the login hash and, escaped,
            // into the id query parameter.
            return Convert.ToBase64String(kmsc.Encrypt(request).CiphertextBlob.ToArray());
        }

        private static Dictionary<string, string> IdParam()
        {
            // The id query carries the escaped ciphertext of AuthID, never the plain ID.
            return new Dictionary<string, string> { { "id", Uri.EscapeDataString(Cipher(AuthID)) } };
        }

        private static Uri Endpoint(string path, Dictionary<string, string> param = null)
        {
            // The path is appended right after "v1", so it must start with "/": "/auth/login"
            // gives base + "v1/auth/login".
            var uri = new Uri(CommonConst.CLOUD_SERVICE_BASE_URL + "v1" + path);
            // A null param leaves the bare URL, as the login call uses; otherwise ToQueryString's
            // output is appended.
            return param == null ? uri : new Uri(uri.AbsoluteUri + param.ToQueryString());
        }

        /// <summary>
        /// CloudService.AuthAPI: the licence ID and its KMS ciphertext, signed with the key pair.
        /// </summary>
        private static async Task<Dictionary<string, string>> SignIn(string id)
        {
            var cc = new ConnectCloud(AccessKey, SecretKey);
            var values = new Dictionary<string, string> { { "id", id }, { "hash", Cipher(id) } };
            var res = await cc.RequestAwsAsync(Endpoint("/auth/login"), JsonConvert.SerializeObject(values), HttpMethod.Post) as Dictionary<string, string>;
            // Asserting here makes a failed sign-in fail the test at its cause rather than later
            // on a null dictionary.
            Assert.False(cc.IsError(), cc.GetMessage());
            return res;
        }
    }
}
