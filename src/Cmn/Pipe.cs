/*
 * Passes a list of InstallProduct between processes as a single JSON line over one named local
 * pipe. A server side sends through PostUpdateInfo, which waits for a client without limit, or
 * through PostUpdateInfoTaskAsync, which gives up after about twelve seconds. The other side reads
 * with ReceiveUpdateInfo. The reader reads to end of stream, so it depends on the server closing
 * its writer after the one line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;


namespace InsMan.Cmn
{
    public static class Pipe
    {
        const string pipeName = "c_installer_pipe";

        /// <summary>
        /// インストーラメインからリクエストがあった時返却する関数
        /// </summary>
        /// <param name="updateInfoList"></param>
        public static void PostUpdateInfo(List<InstallProduct> updateInfoList)
        {
            // Output-only server; WaitForConnection blocks the calling thread until a client
            // connects.
            using (var pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.Out))
            {
                pipeServer.WaitForConnection();
                string json = Json.InstallProductListToStirng(updateInfoList);

                // Disposing the writer closes the pipe, and that is what ends the client's
                // ReadToEnd.
                using (var sw = new StreamWriter(pipeServer))
                {
                    sw.AutoFlush = true;
                    sw.WriteLine(json);
                }
            }
        }
        
        /// <summary>
        /// インストーラメインからリクエストがあった時返却する関数
        /// 対象PCに、違うアカウントでログインしている場合ここは失敗する「クライアント接続を待機しているときにタスクがキャンセルされました。」
        /// 処理の実施を失敗させない為に、クライアント側に接続要求を投げる前に、該当のTaskを並行処理として実行を開始していなかればならない
        /// ここではタイムアウトを作る。
        /// </summary>
        /// <param name="updateInfoList"></param>
        public static bool PostUpdateInfoTaskAsync(List<InstallProduct> updateInfoList)
        {
            // With maxNumberOfServerInstances set to 1, only one server with this name can exist
            // at a time.
            using (var pipeServer = 
                new NamedPipeServerStream(
                    pipeName:pipeName, direction: PipeDirection.InOut, maxNumberOfServerInstances: 1,
                    transmissionMode: PipeTransmissionMode.Byte, options: PipeOptions.Asynchronous))
            {
                // タスク実行をキャンセルする為の準備期間
                var result = pipeServer.BeginWaitForConnection(null,null);

                // 待機し続けるのも問題なので、うまく受信できない行儀の悪いクライアントの場合は、クライアント側に接続要求を投げ送信する機会をあたえないために、
                // 送受信が始まっている場合は行儀よく送信するのを待つ時間は設けて置いてあげる
                for (int i = 0; i < 12; ++i)
                {
                    // Twelve polls one second apart bound the wait to about twelve seconds, and
                    // the calling thread is blocked throughout.
                    if(result.IsCompleted)
                    {
                        // Completes the asynchronous wait before anything is written to the
                        // stream.
                        pipeServer.EndWaitForConnection(result);

                        // PipeStream.HasWaiters は　netFramework4.5 以下では正常に判定されないので監視を中断させない為にちゃんと送信完了させる
                        using (var sw = new StreamWriter(pipeServer))
                        {
                            sw.AutoFlush = true;
                            string json = Json.InstallProductListToStirng(updateInfoList);
                            sw.WriteLine(json);
                        }
                        return true;
                    }
                    Thread.Sleep(1000);
               }
            }
            // 一定タイムアウトを過ぎて、それでももう実行されているまたは実行できないタスク
            return false;
        }

        public static bool ReceiveUpdateInfo(out List<InstallProduct> updateInfoList)
        {
            updateInfoList = null;
            using (var pipeClient =
                    new NamedPipeClientStream(".", pipeName, PipeDirection.In))
            {
                try
                {
                    // Connects on the local machine (".") with a 5000 ms timeout; a timeout or any
                    // other connect error returns false with the list left null.
                    pipeClient.Connect(5 * 1000);
                }
                catch(Exception)
                {
                    return false;
                }

                if(!pipeClient.IsConnected)
                    return false;

                using (var sr = new StreamReader(pipeClient))
                {
                    // Reads until the server closes the pipe, not just one line.
                    string json = sr.ReadToEnd();
                    updateInfoList = Json.ToInstallProductList(json);
                }
                // True only when the parse result is non-null.
                return (updateInfoList != null);
            }
        }
    }
}
