/*
 * Connects the application to a cloud storage service. Credentials and a license ID are loaded
 * from settings and the registry, and the ID is encrypted with an AWS KMS key. The service's login
 * then returns tokens that are used for storage status, management URL and upload URL requests.
 * Private request methods report through the shared result and expiredToken fields instead of
 * return values. Each underscore-prefixed wrapper retries once after a token refresh when the
 * service answers Unauthorized. A connection must be made first, through StartCloud or
 * ChangeActivateCloud, because CreateCMK builds the KMS client that every later request uses for
 * encryption.
 */
using Amazon;
using Amazon.KeyManagementService;
using Amazon.KeyManagementService.Model;
using IxbeZo.Constants;
using IxbeZo.Http;
using IxbeZo.ViewModels;
using IxbeZo.ViewModels.Dialog;
using IxbeZo.Views.Dialog;
using IxbeZo.Views.Info;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Media;

namespace IxbeZo.Data.Cloud
{
    public class CloudService
    {
        /// <summary>
        /// Receives the name of the property that changed, such as "UserName" or "UserRate".
        /// </summary>
        public delegate void CloudStateChanged(string parameter);
        private string accessKey;
        private string secretKey;
        private string keyId;

        /// <summary>
        /// The logger is static, so each new instance reassigns the same logger; every call uses ?.
        /// and skips logging while it is null.
        /// </summary>
        private static NLog.Logger cloudLogger;
        private AmazonKeyManagementServiceClient kmsc;

        public CloudService.CloudStateChanged cloudStateChanged = null;

        /// <summary>
        /// True only while StartingConnect is running its connection attempt.
        /// </summary>
        public bool IsProcessing { get; set; } = false;

        /// <summary>
        /// Holds the outcome of the last private request method; callers read it right after
        /// awaiting, so overlapping calls would overwrite each other's outcome.
        /// </summary>
        private bool result = false;
        /// <summary>
        /// Set only when a request fails; it is true when that failure was Unauthorized, which
        /// makes the wrappers refresh the token and retry.
        /// </summary>
        private bool expiredToken = false;
        private string authID;
        private bool isAuthenticated = false;
        private string userName;
        private bool switchCloud;
        private string versionPath;
        private string idToken;
        private string accessToken;
        private string refreshToken;
        private int userRate;
        /// <summary>
        /// Set by GetUploadURL and consumed by UploadFile.
        /// </summary>
        private ConnectCloud.UploadInfo uploadInfo;
        private string managementUrl;

        public string UserName
        {
            get
            {
                // A blank stored name falls back to the name saved in user settings.
                if (string.IsNullOrWhiteSpace(this.userName))
                {
                    return IxbeZo.Data.Storage.SettingsStorage.Instance.UserSetting.Aws_user_name;
                }
                return this.userName;
            }
            set
            {
                // Every assignment, including the one GetParameters makes during construction,
                // notifies the owner and writes the settings to the database.
                this.userName = value;
                cloudStateChanged?.Invoke("UserName");
                this.SaveAwsParas();
            }
        }

        public bool SwitchCloud
        {
            get
            {
                return this.switchCloud;
            }
            set
            {
                // Saved as 1 or 0 through SaveAwsParas, so a failed connection that turns this off
                // is also persisted.
                this.switchCloud = value;
                cloudStateChanged?.Invoke("SwitchCloud");
                this.SaveAwsParas();
            }
        }



        public StatusStorage Storage { get; private set; }

        public int UseRate
        {
            get
            {
                return this.userRate;
            }
            set
            {
                this.userRate = value;
                cloudStateChanged?.Invoke("UserRate");
            }
        }

        public string ManagementUrl
        {
            get
            {
                return this.managementUrl;
            }
            set
            {
                this.managementUrl = value;
                cloudStateChanged?.Invoke("ManagementUrl");
            }
        }

        public bool IsAutoUpdate
        {
            get
            {
                return this.isAutoUpdate;
            }
            set
            {
                this.isAutoUpdate = value;
                // Only the shared setting object is updated here, as 1 or 0; SaveAwsParas is not
                // called.
                IxbeZo.Data.Storage.SettingsStorage.Instance.UserSetting.Aws_auto_update = (byte)(value ? 1 : 0);
                cloudStateChanged?.Invoke("IsAutoUpdate");
            }
        }

        /// <summary>
        /// Initialized from the stored setting, where 1 means uploads skip the confirmation box.
        /// </summary>
        private bool isAutoUpdate = IxbeZo.Data.Storage.SettingsStorage.Instance.UserSetting.Aws_auto_update == 1;


        public CloudService(CloudService.CloudStateChanged func)
        {
            cloudStateChanged = func;
            // The log folder under the data directory is created when missing, before the named
            // logger is fetched.
            DirectoryInfo path = new DirectoryInfo(Path.Combine(Utils.CommonUtils.GetDataDirectoryPath(), CommonConst.LOG_FOLDER));
            if (path.Exists == false)
            {
                path.Create();
            }

            CloudService.cloudLogger = LogManager.GetLogger("CloudConnectLog");

            // The returned flag is not used here; a failure shows up later as an empty or unset
            // authID.
            this.GetParameters();
        }

        public void SaveAwsParas()
        {
            var setting = IxbeZo.Data.Storage.SettingsStorage.Instance.UserSetting;

            // Reads through the UserName getter, so a blank field writes the settings name back
            // unchanged.
            setting.Aws_user_name = this.UserName;
            setting.Aws_use_cloud = (byte)(this.SwitchCloud ? 1 : 0);

            // A null result from the update is treated as failure and reported in a message box.
            dynamic ret = DBAccess.UpdateSetting(DBAccess.GetUserConnectionString(), setting);
            if (ret == null)
            {
                MessageBox.Show("設定情報の更新に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private bool GetParameters()
        {
            var setting = IxbeZo.Data.Storage.SettingsStorage.Instance.UserSetting;

            AesCryptgraphy aesCryptgraphy = new AesCryptgraphy();
            // The credentials and key ID are stored encrypted and are decrypted with the shared IV
            // and key phrases.
            this.accessKey = aesCryptgraphy.Decrypt(setting.Aws_access_key, CommonConst.IV_PHRASE, CommonConst.KEY_PHRASE);
            this.secretKey = aesCryptgraphy.Decrypt(setting.Aws_secret_key, CommonConst.IV_PHRASE, CommonConst.KEY_PHRASE);
            this.keyId = aesCryptgraphy.Decrypt(setting.Aws_cmk_key, CommonConst.IV_PHRASE, CommonConst.KEY_PHRASE);
            // switchCloud is set through the field, so no save happens here, while the UserName
            // assignment below does trigger one.
            this.switchCloud = setting.Aws_use_cloud == 1;
            this.UserName = setting.Aws_user_name;
            this.versionPath = setting.Aws_path_part;

            // 認証ID取得
            RegistryKey registryKeyLS;
            registryKeyLS = Registry.CurrentUser.OpenSubKey("Software\\IxbeZo", false);

            // ライセンスサーバー認証状態
            bool isValidedKeyBoolean = bool.Parse(registryKeyLS.GetValue("isValidedKey", "false").ToString());
            if (isValidedKeyBoolean == false)
            {
                cloudLogger?.Info("Is not authenticated by license server");
                return false;
            }

            // 認証用ID取得
            string _authID = (string)registryKeyLS.GetValue("code1", "");
            _authID += "-";
            _authID += (string)registryKeyLS.GetValue("code2", "");
            _authID += "-";
            _authID += (string)registryKeyLS.GetValue("code3", "");
            _authID += "-";
            _authID += (string)registryKeyLS.GetValue("code4", "");
            // The four parts are joined by dashes, so when every part is empty the ID is "---"
            // with length 3 and is rejected, while "AB---" would pass.
            if (_authID.Length <= 3)
            {
                cloudLogger?.Info("Failed to get Authentication ID");
                this.authID = "";
                return false;
            }

            this.authID = _authID;
            return true;
        }

        private async void StartingConnect()
        {
            // Skipped once authenticated, so repeated calls do not log in again.
            if (this.isAuthenticated)
            {
                return;
            }

            if(this.authID == "")
            {
                return;
            }

            try
            {
                // IsProcessing is cleared in finally, so it returns to false after success,
                // failure or an exception.
                this.IsProcessing = true;

                // The KMS client must exist before any encryption, so it is built first.
                if (this.CreateCMK())
                {
                    this.GetCipheredByCMK(this.authID);
                    await this.AuthAPI();
                    // AuthAPI reports through the shared result field, which is read immediately
                    // after awaiting.
                    bool authenticated = this.result;
                    if (authenticated)
                    {
                        // Storage status is fetched before the notice because the notice includes
                        // its label.
                        await this._CheckStorage();
                        // No popups are shown in almevik mode, and this holds for every notice in
                        // this class.
                        if (!App.almevikMode)
                        {
                            this.Notfiy("クラウドサービスに接続しました。　（" + this.GetStrStrorageState() + "）");
                        }
                    }
                    else
                    {
                        if (!App.almevikMode)
                        {
                            this.Notfiy("クラウドサービスの接続に失敗しました。");
                        }
                    }

                    this.isAuthenticated = authenticated;
                }
                else
                {
                    if (!App.almevikMode)
                    {
                        this.Notfiy("クラウドサービスの接続に失敗しました。");
                    }
                    this.isAuthenticated = false;
                }
            }
            catch (Exception ex)
            {
                this.isAuthenticated = false;
                MainWindow.logger.Warn("Err. Cloud connection: " + ex);
            }
            finally
            {
                this.IsProcessing = false;
            }

            // Runs after every path, so a failed connection switches cloud use off and saves that
            // through SwitchCloud.
            this.SwitchCloud = this.isAuthenticated;
        }

        public void StartCloud()
        {
            // Connects only if cloud use was left on in settings.
            if (this.switchCloud)
            {
                this.StartingConnect();
            }
        }

        public void ChangeActivateCloud()
        {
            // The new state is saved first. Turning cloud use off keeps isAuthenticated, so
            // turning it back on does not reconnect.
            this.SwitchCloud = !this.switchCloud;
            if (this.switchCloud && !this.isAuthenticated)
            {
                this.StartingConnect();
            }
        }

        /// <summary>
        /// Any construction error is logged and reported as false, which makes StartingConnect show
        /// its failure notice.
        /// </summary>
        private bool CreateCMK()
        {
            try
            {
                // The client is rebuilt on each connect. It signs for Tokyo (ap-northeast-1), where
                // the key must exist, and calls the KMS endpoint the settings name.
                kmsc = new AmazonKeyManagementServiceClient(accessKey, secretKey, new AmazonKeyManagementServiceConfig { ServiceURL = CommonConst.KMS_SERVICE_URL, AuthenticationRegion = RegionEndpoint.APNortheast1.SystemName });
            }
            catch (Exception ex)
            {
                cloudLogger?.Info("Failed to create kms client: " + ex);
                return false;
            }
            return true;
        }

        /// <param name="str"></param>
        private string GetCipheredByCMK(string str)
        {
            // The UTF-8 bytes are sent synchronously to KMS Encrypt with keyId, and the ciphertext
            // comes back as Base64 text; every request builder below calls this again.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(str));
            EncryptRequest request = new EncryptRequest
            {
                KeyId = keyId,
                Plaintext = stream
            };
            return Convert.ToBase64String(kmsc.Encrypt(request).CiphertextBlob.ToArray());
        }


        /// <param name="filePath"></param>
        public async void UploadFileToCloud(string filePath)
        {
            // Uploads need an authenticated session and cloud use switched on; otherwise the call
            // returns silently.
            if (!this.isAuthenticated)
            {
                return;
            }

            if (!this.switchCloud)
            {
                return;
            }

            // The comparison is exact, so only the lowercase ".mdz" extension is refused with an
            // explanatory box.
            if (Path.GetExtension(filePath) == ".mdz")
            {
                MessageBox.Show("ファイルは保存されましたが、古いファイル形式 (.mdz) のためクラウドサービスへファイルをアップロードできませんでした。" + Environment.NewLine + "クラウドサービスを利用するには \"名前を付けて保存\" を行い、新しいファイル形式 (.mdzx) に変更してください。", "クラウドサービス", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            try
            {
                // ストレージ確認
                await this._CheckStorage();
                // Storage is checked right before uploading, so a full quota (deny) stops the
                // upload early.
                if (this.Storage == StatusStorage.deny)
                {
                    if (!App.almevikMode)
                    {
                        this.Notfiy(Path.GetFileName(filePath) + "：容量超過のためアップロードできません。");
                    }
                    cloudLogger?.Info("Err: storage is full");
                    return;
                }

                // アップロード確認
                if (!this.isAutoUpdate && !App.almevikMode)
                {
                    var res = MessageBox.Show("クラウドサービスへファイルをアップロードしますか？", "クラウドサービス", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                    // Pressing Cancel or closing the box ends the upload with no notice.
                    if (res != MessageBoxResult.OK)
                    {
                        return;
                    }
                }

                // アップロード URL 取得
                await this._GetUploadURL(filePath);
                // result here comes from the upload URL request, possibly after one retry with a
                // refreshed token.
                if (!this.result)
                {
                    if (!App.almevikMode)
                    {
                        this.Notfiy(Path.GetFileName(filePath) + "：アップロード URL の取得に失敗しました。");
                    }
                    cloudLogger?.Info("Err: Failed to get uploadUrl");
                    return;
                }

                // アップロード
                await this.UploadFile(filePath);

                // 結果
                if (this.result)
                {
                    if (!App.almevikMode)
                    {
                        this.Notfiy(String.Format("{0}をクラウド({1})へアップロードしました。", Path.GetFileName(filePath), this.userName));
                    }
                    // Storage is checked again after a successful upload to refresh the use rate
                    // and status.
                    await this._CheckStorage();
                }
                else
                {
                    if (!App.almevikMode)
                    {
                        this.Notfiy("ファイルのアップロードに失敗しました。");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a parse failure in a request, leave result false and show
                // the generic failure notice.
                this.result = false;
                cloudLogger?.Warn("Err. Upload to cloud: " + ex);
                if (!App.almevikMode)
                {
                    this.Notfiy("ファイルのアップロードに失敗しました。");
                }
            }

        }

        /// <summary>
        /// Returns a Task, unlike the async void entry points, so callers can await it before
        /// reading ManagementUrl.
        /// </summary>
        public async Task GetManagementURL()
        {
            // Without a session, ManagementUrl keeps its previous value.
            if (!this.isAuthenticated)
            {
                return;
            }
            await this._GetManagePage();
        }

        private async Task AuthAPI()
        {
            cloudLogger?.Info("- Start Authentication for Cloud Service -");

            // 不測な場合
            if (String.IsNullOrEmpty(this.authID))
            {
                cloudLogger?.Info("No authID");
                result = false;
                return;
            }

            // パラメータ
            // ApiGateway
            ConnectCloud cc = new ConnectCloud(this.accessKey, this.secretKey);
            // Login uses a ConnectCloud built with the access keys and the versioned base path;
            // the ID and its KMS ciphertext go in a JSON body.
            Uri uri = new Uri(CommonConst.CLOUD_SERVICE_BASE_URL + this.versionPath + "/auth/login");

            var values = new Dictionary<string, string> { { "id", this.authID }, { "hash", this.GetCipheredByCMK(this.authID) } };

            cloudLogger?.Info("Access to Cloud for Auth");
            var res = await cc.RequestAwsAsync(uri, JsonConvert.SerializeObject(values), HttpMethod.Post) as Dictionary<string, string>;
            // On error the tokens keep their old values; on success the response must carry the
            // idToken, accessToken and refreshToken keys.
            if (cc.IsError())
            {
                this.result = false;
                cloudLogger?.Warn("Connection failed: " + cc.GetMessage());
            }
            else
            {
                // Success
                idToken = res["idToken"];
                accessToken = res["accessToken"];
                refreshToken = res["refreshToken"];
                result = true;
                cloudLogger?.Info("Successed to Auth");
            }

            cloudLogger?.Info("- End Auth -");
        }

        private async Task RefreshToken()
        {
            cloudLogger?.Info("- Start Refresh Token -");

            // ApiGateway
            ConnectCloud cc = new ConnectCloud(this.accessKey, this.secretKey);
            // Like login, the refresh uses the key-signed client, while the storage, settings and
            // upload calls send idToken instead.
            Uri uri = new Uri(CommonConst.CLOUD_SERVICE_BASE_URL + this.versionPath + "/auth/refresh");

            var param = new Dictionary<string, string> { { "token", HttpUtility.UrlEncode(this.refreshToken) } };
            // The refresh token is URL-encoded and appended as a query string.
            uri = new Uri(uri.AbsoluteUri + param.ToQueryString());

            cloudLogger?.Info("Access to Cloud for Refreshing");
            var res = await cc.RequestAwsAsync(uri, null, HttpMethod.Get) as Dictionary<string, string>;
            if (cc.IsError())
            {
                // This box appears even in almevik mode.
                MessageBox.Show(cc.GetMessage());
                result = false;
                cloudLogger?.Warn("Connection failed: " + cc.GetMessage());

            }
            else
            {
                // Success
                this.idToken = res["IdToken"];
                this.accessToken = res["AccessToken"];
                var expiresIn = res["ExpiresIn"];
                var typeToken = res["TokenType"];
                this.result = true;
                cloudLogger?.Info("Successed to Refresh token");
            }

            cloudLogger?.Info("- End Refresh Token -");
        }

        private async Task _CheckStorage()
        {
            await this.CheckStorage();
            // At most one refresh and one retry happen, so if the retry fails again, result stays
            // false.
            if (!this.result && this.expiredToken)
            {
                // token 切れ時にリトライ
                await this.RefreshToken();
                if (this.result)
                {
                    await this.CheckStorage();
                }
            }
        }

        /// <summary>
        /// Callers should use _CheckStorage, which adds the single retry after a token refresh.
        /// </summary>
        private async Task CheckStorage()
        {
            cloudLogger?.Info("- Start Check Storage -");

            // パラメータ
            ConnectCloud cc = new ConnectCloud();
            Uri uri = new Uri(CommonConst.CLOUD_SERVICE_BASE_URL + this.versionPath + "/storage/status");

            // The ID is sent as freshly encrypted Base64, URL-encoded for the query.
            var param = new Dictionary<string, string> { { "id", HttpUtility.UrlEncode(this.GetCipheredByCMK(this.authID)) } };
            uri = new Uri(uri.AbsoluteUri + param.ToQueryString());

            cloudLogger?.Info("Access to Cloud for checking storage");
            var resStorage = await cc.RequestCloudAsyncWithToken(uri, null, HttpMethod.Get, this.idToken) as Dictionary<string, string>;
            if (cc.IsError())
            {
                // Unauthorized is treated as an expired token and is only logged, while other
                // errors get a message box, so the wrapper can retry quietly.
                this.expiredToken = (cc.GetResType() == ConnectCloud.CloudResponseResultType.Unauthorized);
                if (!this.expiredToken)
                {
                    MessageBox.Show(cc.GetMessage());
                    cloudLogger?.Warn("Connection failed: " + cc.GetMessage());
                }
                else
                {
                    cloudLogger?.Warn("CheckStrorage: Expired token");
                }
                result = false;
            }
            else
            {
                // Success
                this.Storage = (StatusStorage)Enum.Parse(typeof(StatusStorage), resStorage["status"]);
                // useRate is a fraction that is turned into a whole percent, so "0.456" becomes
                // 45.6 and rounds to 46.
                this.UseRate = Convert.ToInt32(double.Parse(resStorage["useRate"]) * 100);
                this.result = true;
                cloudLogger?.Info("Connection successed, state: " + this.Storage.ToString());
            }

            cloudLogger?.Info("- End Check Storage -");
        }

        private async Task _GetManagePage()
        {
            await this.GetManagePage();
            if (!this.result && this.expiredToken)
            {
                // token 切れ時にリトライ
                await this.RefreshToken();
                if (this.result)
                {
                    await this.GetManagePage();
                }
            }
        }

        private async Task GetManagePage()
        {
            cloudLogger?.Info("- Start Getting Management URL -");

            // パラメータ
            ConnectCloud cc = new ConnectCloud();
            Uri uri = new Uri(CommonConst.CLOUD_SERVICE_BASE_URL + this.versionPath + "/settings/url");

            var param = new Dictionary<string, string> { { "id", HttpUtility.UrlEncode(this.GetCipheredByCMK(this.authID)) } };
            uri = new Uri(uri.AbsoluteUri + param.ToQueryString());

            cloudLogger?.Info("Access to Cloud fro getting management page");
            // This response is read as a plain string holding the URL.
            var resURL = await cc.RequestCloudAsyncWithToken(uri, null, HttpMethod.Get, this.idToken) as string;
            if (cc.IsError())
            {
                // On other errors the URL is cleared to null, while an expired token leaves the
                // old URL in place for the retry.
                this.expiredToken = (cc.GetResType() == ConnectCloud.CloudResponseResultType.Unauthorized);
                if (!this.expiredToken)
                {
                    MessageBox.Show(cc.GetMessage());
                    this.ManagementUrl = null;
                    cloudLogger?.Warn("Connection failed: " + cc.GetMessage());
                }
                else
                {
                    cloudLogger?.Warn("GetManagePage: Expired token");
                }
                result = false;
            }
            else
            {
                // Success
                this.ManagementUrl = resURL;
                this.result = true;
                cloudLogger?.Info("successed to get management page");
            }

            cloudLogger?.Info("- End Get Management URL -");
        }

        private async Task _GetUploadURL(string filePath)
        {
            // A missing user name is asked for first; if the dialog is cancelled, the name stays
            // blank and GetUploadURL refuses the upload.
            if (String.IsNullOrWhiteSpace(this.userName))
            {
                CloudUserNameDialog dialog = new CloudUserNameDialog();
                if ((bool)dialog.ShowDialog())
                {
                    this.UserName = dialog.ViewModel.CloudName;
                }
            }

            await this.GetUploadURL(filePath);
            if (!this.result && this.expiredToken)
            {
                // token 切れ時にリトライ
                await this.RefreshToken();
                if (this.result)
                {
                    await this.GetUploadURL(filePath);
                }
            }
        }

        /// <param name="filePath"></param>
        private async Task GetUploadURL(string filePath)
        {
            cloudLogger?.Info("- Start Get Upload URL -");

            // An empty path or a file that does not exist fails quietly with result false.
            if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                this.result = false;
                return;
            }

            if (String.IsNullOrEmpty(this.userName))
            {
                MessageBox.Show("クラウドユーザー名が設定されていないためファイルをアップロードできませんでした。", "クラウドサービス", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.result = false;
                return;
            }

            // パラメータ
            ConnectCloud cc = new ConnectCloud();
            Uri uri = new Uri(CommonConst.CLOUD_SERVICE_BASE_URL + this.versionPath + "/upload/url");

            // id and filename are URL-encoded here, while username is passed as it is to
            // ToQueryString.
            var param = new Dictionary<string, string>
            {
                { "id", HttpUtility.UrlEncode(this.GetCipheredByCMK(this.authID)) },
                { "filename", HttpUtility.UrlEncode(Path.GetFileName(filePath)) },
                { "username", this.userName }
            };
            uri = new Uri(uri.AbsoluteUri + param.ToQueryString());

            cloudLogger?.Info("Access to Cloud for getting upload url");
            var resURL = await cc.RequestCloudAsyncWithToken(uri, null, HttpMethod.Get, this.idToken) as ConnectCloud.UploadInfo;
            if (cc.IsError())
            {
                this.expiredToken = (cc.GetResType() == ConnectCloud.CloudResponseResultType.Unauthorized);
                if (!this.expiredToken)
                {
                    string message = cc.GetMessage();
                    MessageBox.Show(message);
                    // Only non-token errors clear uploadInfo, and UploadFile refuses to run
                    // without it.
                    this.uploadInfo = null;
                    cloudLogger?.Warn("Connection failed: " + message);
                }
                else
                {
                    cloudLogger?.Warn("GetUploadURL: Expired token");
                }
                result = false;
            }
            else
            {
                // Success
                this.uploadInfo = resURL;
                this.result = true;
                cloudLogger?.Info("successed to get upload url");
            }

            cloudLogger?.Info("- End Getting Upload URL -");
        }


        /// <param name="filePath"></param>
        private async Task UploadFile(string filePath)
        {
            // uploadInfo must come from a successful GetUploadURL, and its url and fields describe
            // where and how the file is sent.
            if (String.IsNullOrEmpty(filePath) || this.uploadInfo == null || !File.Exists(filePath))
            {
                this.result = false;
                return;
            }

            // パラメータ
            ConnectCloud cc = new ConnectCloud();
            // The upload goes to the URL the service returned, not to the API base URL.
            Uri uri = new Uri(this.uploadInfo.url);

            await cc.UploadFilesToServerAsync(uri, this.uploadInfo.fields, filePath);
            if (cc.IsError())
            {
                string message = cc.GetMessage();
                MessageBox.Show(message);
                this.result = false;
                cloudLogger?.Warn("Failed to upload: " + message);
            }
            else
            {
                // Success
                this.result = true;
                cloudLogger?.Info("Successed to upload");
            }
            cloudLogger?.Info("- End Upload File -");
        }

        /// <summary>
        /// Builds a popup shown for 8000 ms at 400 by 110 pixels, with a bold Meiryo body font.
        /// </summary>
        private void Notfiy(string title, string message)
        {
            Tulpep.NotificationWindow.PopupNotifier popUp = new Tulpep.NotificationWindow.PopupNotifier();
            popUp.Delay = 8000;
            popUp.Size = new System.Drawing.Size(400, 110);
            popUp.ShowGrip = false;
            popUp.HeaderHeight = 1;
            popUp.TitleText = title;
            popUp.ContentText = message;
            popUp.BodyColor = System.Drawing.Color.FloralWhite;
            popUp.ContentFont = new System.Drawing.Font("メイリオ", 11F, System.Drawing.FontStyle.Bold);
            popUp.Popup();
        }

        private void Notfiy(string message)
        {
            // Every notice from this class uses the same fixed title.
            string title = "間取りクラウド";
            this.Notfiy(title, message);
        }

        private string GetStrStrorageState()
        {
            // Each status name maps to a label: allow means under 90%, warning means 90% or more
            // and deny means over capacity, while any other value gives an empty label.
            switch (this.Storage)
            {
                case StatusStorage.allow:
                    return "90% 未満";
                case StatusStorage.warning:
                    return "90% 以上";
                case StatusStorage.deny:
                    return "超過";
                default:
                    return "";
            }
        }

    }
}
