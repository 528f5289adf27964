/*
 * Builds JSON request bodies for server calls and converts JSON text to and from the program's
 * data types, all through Newtonsoft's JsonConvert. The list and dictionary request builders hold
 * ids and values as strings and serialize without indentation, so their numbers travel as JSON
 * strings. The ...ToString methods write indented JSON, and the To... methods read it back into
 * the matching type. The class holds no state, so its methods can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace InsMan.Cmn
{
	public static class Json {

		//---------------------------
		// リクエスト時に使用

		//アップデート情報を取得
		public static string MakeUpdateConfigPostData(List<InstallProduct> productList) {
			// Each product contributes its dataId as a string, so ids 3 and 7 serialize as
			// ["3","7"], a JSON array rather than an object.
			List<string> idList = new List<string>();
			foreach (InstallProduct ip in productList) {
				idList.Add(ip.dataId.ToString());
			}

			return JsonConvert.SerializeObject(idList);
		}

		//アップデート情報を取得
		public static string MakeUpdateConfigPostData(List<PRData> productList) {

			// Gives the same array shape as the InstallProduct overload, so either list type can
			// feed the same request.
			var idList = productList.Select(d =>  d.dataId.ToString()).ToList();

			return JsonConvert.SerializeObject(idList);
		}



		//ダウンロード済データIDを取得
		public static string MakeDownloadConfigPostData(int productId) {
			
			Dictionary<string, string> data = new Dictionary<string, string>();

			// The id is converted to text, so productId 12 becomes {"productId":"12"} rather than
			// a JSON number.
			data.Add("productId", productId.ToString());

			return JsonConvert.SerializeObject(data);
		}

		//インストーラーのアップデート情報を取得
		public static string MakeOwnUpdatePostData(int installerId) {

			Dictionary<string, string> data = new Dictionary<string, string>();

			data.Add("installerId", installerId.ToString());

			return JsonConvert.SerializeObject(data);
		}

		//ダウンロード直後のインストール関連情報を送信
		public static string MakeInstallationPostData(int productId, string ver) {

			Dictionary<string, string> data = new Dictionary<string, string>();

			data.Add("productId", productId.ToString());
			// A null ver is still added and serializes as a JSON null under the ver key.
			data.Add("ver", ver);

			return JsonConvert.SerializeObject(data);
		}

		// 新機能のお知らせ情報取得
		public static string MakeNewFeatureNotePostData(ProductShape shape)
		{
			Dictionary<string, string> data = new Dictionary<string, string>();

			// The enum is cast to its underlying int, so the number, not the member name, is sent
			// as productId.
			data.Add("productId", ((int)shape).ToString());

			return JsonConvert.SerializeObject(data);
		}

		// 企業IDを登録
		public static string MakeRegistCompanyInfoPostData(string id, string password, string companyName)
		{
			Dictionary<string, string> data = new Dictionary<string, string>();

			// This request uses dealer_id and dealer_name keys instead of the camel-case keys of
			// the other builders; the password is placed in the body as given.
			data.Add("dealer_id", id);
			data.Add("password", password);
			data.Add("dealer_name", companyName);

			return JsonConvert.SerializeObject(data);
		}
		//---------------------------
		// 受信結果を確認する

		//インストール情報が格納されたjson
		public static EmbeddedData ToEmbedded(string json) {
			return JsonConvert.DeserializeObject<EmbeddedData>(json);
		}

		//インストール情報が格納されたjson
		public static string EmbeddedToString(EmbeddedData embedded) {
			return JsonConvert.SerializeObject(embedded, Formatting.Indented);
		}

		//個々のプロダクト情報
		public static InstallProduct ToInstallProduct(string json) {
			return JsonConvert.DeserializeObject<InstallProduct>(json);
		}

		//アップデート情報
		public static UpdateInfo ToUpdateInfo(string json) {
			return JsonConvert.DeserializeObject<UpdateInfo>(json);
		}

		//アップデート情報
		public static string UpdateInfoToString(UpdateInfo info) {
			return JsonConvert.SerializeObject(info, Formatting.Indented);
		}

        //インストール対象プロダクト一覧
        public static string InstallProductListToStirng(List<InstallProduct> list)
        {
            return JsonConvert.SerializeObject(list, Formatting.Indented);
        }
        //インストール済プロダクト一覧
        public static List<InstallProduct> ToInstallProductList(string json)
        {
            // Null or empty input returns null instead of reaching the deserializer, so callers
            // must handle a null list as well as an empty one.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<List<InstallProduct>>(json);
        }


        //フルインストール情報格納json ※migrate
        public static string LocalInstallDataToString(List<LocalInstallData> data) {
			return JsonConvert.SerializeObject(data, Formatting.Indented);
		}

		//フルインストール情報格納 ※migrate
		public static List<LocalInstallData> ToLocalInstallData(string json) {
			// Same guard as ToInstallProductList: missing stored text yields null, not an empty
			// list.
			if (string.IsNullOrEmpty(json)) {
				return null;
			}
			return JsonConvert.DeserializeObject<List<LocalInstallData>>(json);
		}

		//インストーラーアップデート情報
		public static InstallerUpdate ToInstallerUpdate(string json) {
			return JsonConvert.DeserializeObject<InstallerUpdate>(json);
		}

		//インストール設定情報
		public static InstallationConfig ToInstallationConfig(string json) {
			return JsonConvert.DeserializeObject<InstallationConfig>(json);
		}

		//メンテナンス情報
		public static MaintenanceInfo ToMaintenanceInfo(string json) {
			return JsonConvert.DeserializeObject<MaintenanceInfo>(json);
		}

		//ログ送信データ生成
		public static string MakeLogPostData(LogData data) {
			JsonSerializerSettings serializerSettings = new JsonSerializerSettings();
			// The camel-case resolver lowercases the first letter of each property name, so a
			// property named ErrorCode is written as errorCode; unlike the other request builders
			// this one is indented.
			serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
			serializerSettings.Formatting = Formatting.Indented;

			return JsonConvert.SerializeObject(data, serializerSettings);
		}

		//アップデートモジュール情報リクエスト
		public static string MakeUpdateModulePostData(int productId) {

			Dictionary<string, string> data = new Dictionary<string, string>();

			data.Add("productId", productId.ToString());

			return JsonConvert.SerializeObject(data);
		}

		//アップデートモジュール情報
		public static UpdateModuleInfo ToUpdateModuleInfo(string json) {
			return JsonConvert.DeserializeObject<UpdateModuleInfo>(json);
		}

		//パス情報格納
		public static LocalPaths ToLocalPaths(string json) {
			return JsonConvert.DeserializeObject<LocalPaths>(json);
		}

		//パス情報格納json
		public static string LocalPathsToString(LocalPaths paths) {
			return JsonConvert.SerializeObject(paths, Formatting.Indented);
		}

		//リリースノートデータ一覧
		public static List<ReleaseNoteData> ToReleaseNoteDataList(string json) {
			return JsonConvert.DeserializeObject<List<ReleaseNoteData>>(json);
		}

        //新機能お知らせデータ一覧
        public static List<NewFeatureNoteData> ToNewFeatureNoteDataList(string json)
        {
            return JsonConvert.DeserializeObject<List<NewFeatureNoteData>>(json);
        }

        //PRコンテンツデータ一覧
        public static PRContentsData ToPRContentsDataList(string json)
        {
            // Despite the list name, this reads a single PRContentsData object, so the JSON must
            // be an object, not an array.
            return JsonConvert.DeserializeObject<PRContentsData>(json);
        }

        //レジュームデータ格納json
        public static string ResumeDataToString(ResumeData data) {
			return JsonConvert.SerializeObject(data, Formatting.Indented);
		}

		//レジュームデータ
		public static ResumeData ToResumeData(string json) {
			return JsonConvert.DeserializeObject<ResumeData>(json);
		}
	}
}
