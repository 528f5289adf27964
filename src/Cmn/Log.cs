/*
 * Records installer events to a local install log and to a web log API. Each event method fills
 * one shared static LogData and then calls Post. InitUserInfo must run first to set the user
 * fields, the unique key and the endpoint. Post clones the shared record, writes it locally at
 * once, and queues the upload on a worker thread; WaitPostEnd polls that thread for pending jobs.
 * Error steps are also kept in an in-memory list until it is cleared.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using System.Threading.Tasks;
using System.Net;

namespace InsMan.Cmn
{
    public static class Log
    {
        /// <summary>
        /// Single record reused by every event method; fields set by one call carry into later
        /// posts unless the next method overwrites them.
        /// </summary>
        static LogData data = new LogData();
        /// <summary>
        /// Upload endpoint, set by InitUserInfo and null until then.
        /// </summary>
        static Uri logApi = null;
        /// <summary>
        /// Runs queued upload jobs off the caller's thread; WaitPostEnd polls it for pending work.
        /// </summary>
        static WorkerThread thread = new WorkerThread();
        /// <summary>
        /// Messages passed to InstallStep with error set, kept until ClearCashError.
        /// </summary>
        static List<string> errorList = new List<string>();

        public static bool InitUserInfo(string id, string pass, string name, LogType logtype)
        {
            data.Id = id;
            data.Pass = pass;
            // Commas become "|" because MakeLogString joins fields with commas, so a comma inside
            // a value would shift every later column.
            data.Name = name.Replace(",", "|");
            data.EnvName = System.Environment.UserName.Replace(",", "|");
            data.EnvDomain = System.Environment.UserDomainName.Replace(",", "|");
            data.Type = logtype;
            // A new GUID on each call ties all later records of this run together.
            data.UniqKey = Guid.NewGuid().ToString();
            // Webアクセス先URL
            logApi = new Uri(Config.ServerApi(WebAPI.Log));
            return true;
        }

        public static bool InitUserInfo(LogType logtype)
        {
            // 保存されているログオン情報取得
            WebLi.LoadLoginUserInfo(out string id, out string pass, out string name);
            // Returns false without touching the shared record if any stored value is missing.
            if (string.IsNullOrEmpty(id))
                return false;
            if (string.IsNullOrEmpty(pass))
                return false;
            if (string.IsNullOrEmpty(name))
                return false;
            // ログ管理ユーザー情報に保存
            return InitUserInfo(id, pass, name, logtype);
        }

        public static async Task WaitPostEndTaskAsync()
        {
            // Runs the blocking poll on a pool thread so the caller can await it.
            await Task.Run(() =>
               {
                   WaitPostEnd();
               }
            );
        }

        public static void WaitPostEnd()
        {
            int count = 0;
            // Polls once a second, and count reaches 601 after about 601 seconds, so the wait is
            // capped near ten minutes and can return with uploads still queued.
            while (thread.JobExists())
            {
                count++;
                Thread.Sleep(1000);
                if (600 < count)
                    break;
            }
        }

        public static void ModifyLogType(LogType logtype)
        {
            data.Type = logtype;
        }

        static string MakeLogString(LogData data)
        {
            if (data == null)
                return string.Empty;

            // Seventeen placeholders: a 14-digit local timestamp, the fields in fixed column
            // order, and a trailing newline so each record is one line. The password column is
            // always written as a fixed mask, never data.Pass.
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16}",
                DateTime.Now.ToString("yyyyMMddHHmmss"), data.Id, "********", data.Name, data.EnvName, data.EnvDomain,
                data.Type, data.Event, data.ProductShape, data.DataShape,
                data.Ver, data.UniqKey, data.TotalTime, data.Step, data.Error, data.AntiProduct, Environment.NewLine);
        }

        static void Post(LogData logData)
        {
            // 画面でデータを使いまわしているので設定されたログ情報のクローンを作成
            LogData data = logData.Clone();

            // The local log line is written synchronously, before the upload is queued and whether
            // or not the upload later succeeds.
            InstallLog.WriteInstallStep(MakeLogString(data));

            // The job runs later on the worker, so it must use the clone; by then the shared
            // record may already hold the next event.
            thread.Add(() =>
            {
                // With an empty user id the record stays in the local log only.
                if (string.IsNullOrEmpty(data.Id))
                    return;

                using (WebClientProxy client = new WebClientProxy() { Encoding = System.Text.Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // Any failure building or sending the JSON ends the job silently; nothing is
                    // retried or added to errorList.
                    try
                    {
                        string comLog = Json.MakeLogPostData(data);
                        client.UploadString(logApi, "POST", comLog);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            });
        }

        public static void DownloadStart(ProductShape productShape, DataShape dataShape, string ver)
        {
            // Each event method clears TotalTime, Error and Step so values left by an earlier step
            // record do not appear on this event.
            data.ProductShape = productShape;
            data.DataShape = dataShape;
            data.Event = LogEvent.DL_ST;
            data.Ver = ver;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;

            Post(data);
        }

        public static void DownloadEnd(ProductShape productShape, DataShape dataShape, string ver, string time)
        {
            data.ProductShape = productShape;
            data.DataShape = dataShape;
            data.Event = LogEvent.DL_EN;
            data.Ver = ver;
            // Only DownloadEnd, ExtractEnd and InstallEnd fill TotalTime, passing the caller's
            // text through unchanged.
            data.TotalTime = time;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void ExtractStart(ProductShape productShape, DataShape dataShape, string ver)
        {
            data.ProductShape = productShape;
            data.DataShape = dataShape;
            data.Event = LogEvent.EX_ST;
            data.Ver = ver;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void ExtractEnd(ProductShape productShape, DataShape dataShape, string ver, string time)
        {
            data.ProductShape = productShape;
            data.DataShape = dataShape;
            data.Event = LogEvent.EX_EN;
            data.Ver = ver;
            data.TotalTime = time;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void InstallStart()
        {
            // Install-wide events carry no product, so both shapes reset to Non and Ver to empty.
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.ALL_ST;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void InstallEnd(string time)
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.ALL_EN;
            data.Ver = string.Empty;
            data.TotalTime = time;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void AD1SettingCopyStart()
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_SETTING_ST;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void AD1SettingCopyEnd()
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_SETTING_EN;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void AD1BukkenCopyStart()
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_BUKEN_ST;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void AD1BukkenCopyEnd()
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_BUKEN_EN;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void AD1BukkenSkipCopyStart()
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_BUKENSKIP_ST;
            // Unlike the other events, the two skip methods also force Type to Install; because
            // data is shared, that type stays on every later record until ModifyLogType or
            // InitUserInfo changes it.
            data.Type = LogType.Install;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void AD1BukkenSkipCopyEnd()
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_BUKENSKIP_EN;
            data.Type = LogType.Install;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        public static void InstallStep(string msg, bool error = false)
        {
            // Only error steps are collected; ErrorExists and GetAllError report from this list.
            if (error)
                errorList.Add(msg);

            string trimMsg = msg.Replace(",", "|");
            // Trailing CR and LF are trimmed so the message does not break the one-line local
            // record.
            trimMsg = trimMsg.TrimEnd('\r', '\n');

            // ProductShape, DataShape and Ver are left as the last event set them, so step records
            // carry those product values.
            data.Event = LogEvent.STEP;
            data.TotalTime = string.Empty;
            // An error goes into Error with a WARNING: prefix and leaves Step empty, while a
            // normal message goes into Step; the antivirus product is read only for errors.
            data.Error = error ? "WARNING:" + trimMsg : string.Empty;
            data.Step = error ? string.Empty : trimMsg;
            data.AntiProduct = error ? WinCtrl.ReadAntiVirusProduct() : string.Empty;
            Post(data);
        }

        /// <summary>
        /// インストールログを書き込む
        /// </summary>
        /// <param name="logKey">インストールログKEY</param>
        public static void InstallationStep(string logKey, bool error)
        {
            var list = InstallLog.ReadInstallationMsg(logKey);
            foreach (var stepData in list)
                InstallStep(stepData.Msg, stepData.Error && error);
        }

        public static string UniqKey()
        {
            return data.UniqKey;
        }

        /// <summary>
        /// エラーログが発生しているかどうか？
        /// </summary>
        /// <returns></returns>
        public static bool ErrorExists()
        {
            return 0 < errorList.Count;
        }

        /// <summary>
        /// 全てのエラーログを取得
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllError()
        {
            // Returns the live list, so the caller sees later additions, and a later
            // ClearCashError empties it.
            return errorList;
        }

        public static void ClearCashError()
        {
            errorList.Clear();
        }

        public static LogData GetLogDataInfo()
        {
            // Returns the shared instance, so changes made through it appear in every later
            // record.
            return data;
        }
    }
}
