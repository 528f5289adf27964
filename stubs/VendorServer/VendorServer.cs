// スタンドイン: ベンダーのインストーラーサーバー（Config.ServerUrl の先、Config.ServerApi の各 API）の代わり。
// 127.0.0.1 の HttpListener で、渡されたデータフォルダのファイルから答える。ライセンス API は常に拒否する。
// 起動: VendorServer.exe <データフォルダ> <ポート>（テストは new VendorServer(dataDir, port) で同じプロセス内に起動）
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public sealed class VendorServer : IDisposable
	{
		// S3 の既定のマルチパート分割（これを超えるファイルの ETag は「<md5>-<分割数>」）
		private const long multipartSize = 8 * 1024 * 1024;

		private readonly HttpListener listener = new HttpListener();
		private readonly string dataDir;
		private readonly object fileLock = new object();

		/// <summary>サーバーの URL（Config.ServerUrl に設定する値。データ JSON 内の {ServerUrl} もこれに置き換える）</summary>
		public string Url { get; }

		public VendorServer(string dataDir, int port)
		{
			this.dataDir = dataDir;
			Url = $"http://127.0.0.1:{port}";
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			Task.Run(ListenAsync);
		}

		public static void Main(string[] args)
		{
			using (var server = new VendorServer(args[0], int.Parse(args[1])))
			{
				Console.WriteLine($"{server.Url} で待機中（データ: {args[0]}）");
				Thread.Sleep(Timeout.Infinite);
			}
		}

		public void Dispose()
		{
			listener.Close();
		}

		private async Task ListenAsync()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			var req = context.Request;
			var res = context.Response;
			try
			{
				string body;
				using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
				string path = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/');
				if (req.HttpMethod == "GET" && path.StartsWith("files/"))
				{
					SendFile(res, Path.Combine(dataDir, path.Replace('/', Path.DirectorySeparatorChar)));
					return;
				}
				switch (req.HttpMethod + " " + path)
				{
					case "GET Maintenance":
						SendJson(res, ReadData("maintenance.json"));
						break;
					case "POST Installation":
						// productId と ver が一致する InstallationConfig
						var post = JObject.Parse(body);
						var config = JArray.Parse(ReadData("installation.json") ?? "[]").FirstOrDefault(c => (string)c["productId"] == (string)post["productId"] && (string)c["ver"] == (string)post["ver"]);
						SendJson(res, config?.ToString());
						break;
					case "POST TreeInfo":
						SendJson(res, ReadData($"treeinfo_{(int)JObject.Parse(body)["productId"]}.json"));
						break;
					case "POST PRInfo":
						SendJson(res, ReadData($"prinfo_{(int)JObject.Parse(body)["productId"]}.json") ?? "[]");
						break;
					case "POST Update":
						// 全製品のツリーから、送られたデータIDの InstallProduct を集める
						var ids = JsonConvert.DeserializeObject<List<string>>(body);
						var found = new JArray();
						foreach (var file in Directory.GetFiles(dataDir, "treeinfo_*.json"))
						{
							CollectProducts(found, JObject.Parse(ReadData(Path.GetFileName(file))), ids);
						}
						SendJson(res, found.ToString());
						break;
					case "GET ReleaseNotes":
						SendJson(res, ReadData("releasenotes.json") ?? "[]");
						break;
					case "POST Log":
						// 1 件 1 行で追記
						lock (fileLock)
						{
							File.AppendAllText(Path.Combine(dataDir, "log.txt"), JToken.Parse(body).ToString(Formatting.None) + "\n");
						}
						SendJson(res, "{}");
						break;
					case "PUT AsCloudRegistCompanyInfo":
						// dealer_id ごとに保存（同じ ID は上書き）
						var company = JObject.Parse(body);
						lock (fileLock)
						{
							var companies = JObject.Parse(ReadData("companies.json") ?? "{}");
							companies[(string)company["dealer_id"]] = company;
							File.WriteAllText(Path.Combine(dataDir, "companies.json"), companies.ToString());
						}
						SendJson(res, "{}");
						break;
					case "POST License":
						// ライセンスサーバーとして認証を常に拒否する
						res.StatusCode = 403;
						res.Close();
						break;
					default:
						res.StatusCode = 404;
						res.Close();
						break;
				}
			}
			catch (Exception)
			{
				// クライアントの切断（ETag だけ読んで閉じる）など
				res.Abort();
			}
		}

		private static void CollectProducts(JArray found, JObject product, List<string> ids)
		{
			if (ids.Contains((string)product["dataId"]))
			{
				found.Add(product);
			}
			foreach (JObject child in product["children"] as JArray ?? new JArray())
			{
				CollectProducts(found, child, ids);
			}
		}

		private string ReadData(string name)
		{
			string path = Path.Combine(dataDir, name);
			if (!File.Exists(path))
			{
				return null;
			}
			lock (fileLock)
			{
				return File.ReadAllText(path).Replace("{ServerUrl}", Url);
			}
		}

		private static void SendJson(HttpListenerResponse res, string json)
		{
			if (json == null)
			{
				res.StatusCode = 404;
				res.Close();
				return;
			}
			res.ContentType = "application/json; charset=utf-8";
			res.Close(Encoding.UTF8.GetBytes(json), false);
		}

		private static void SendFile(HttpListenerResponse res, string path)
		{
			if (!File.Exists(path))
			{
				res.StatusCode = 404;
				res.Close();
				return;
			}
			res.Headers["ETag"] = $"\"{ETag(path)}\"";
			using (var stream = File.OpenRead(path))
			{
				res.ContentLength64 = stream.Length;
				stream.CopyTo(res.OutputStream);
			}
			res.Close();
		}

		/// <summary>S3 と同じ ETag: MD5、分割アップロードされる大きさなら各部の MD5 をつないだ MD5 と分割数</summary>
		private static string ETag(string path)
		{
			using (var md5 = MD5.Create())
			using (var stream = File.OpenRead(path))
			{
				if (stream.Length <= multipartSize)
				{
					return Hex(md5.ComputeHash(stream));
				}
				var reader = new BinaryReader(stream);
				var parts = new List<byte>();
				int count = 0;
				byte[] part;
				while ((part = reader.ReadBytes((int)multipartSize)).Length > 0)
				{
					parts.AddRange(md5.ComputeHash(part));
					++count;
				}
				return $"{Hex(md5.ComputeHash(parts.ToArray()))}-{count}";
			}
		}

		private static string Hex(byte[] hash)
		{
			return string.Concat(hash.Select(b => b.ToString("x2")));
		}
	}
}
