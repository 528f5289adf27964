/*
 * Holds a process-wide offline-mode flag, false until set.
 */
namespace InsMan.Cmn
{
    /// <summary>
    /// オフラインモードか？
    /// </summary>
    public static class Offline
    {
        public static bool OfflineMode { get; set; }
    }
}
