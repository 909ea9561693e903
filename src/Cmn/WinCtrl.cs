/*
 * Calls the Win32 SetThreadExecutionState to keep the system from sleeping during an install, and
 * to lift that request again.
 */
using System.Runtime.InteropServices;

namespace InsMan.Cmn
{
    /// <summary>
    /// Windowsの制御
    /// </summary>
    public static class WinCtrl
    {
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        private const uint ES_CONTINUOUS = 0x80000000;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// インストール中のスリープを抑止
        /// </summary>
        public static void DeterWindowsSleepON()
        {
            // ES_CONTINUOUS makes the request last until the next call instead of resetting the
            // idle timer only once.
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
        }

        /// <summary>
        /// スリープの抑止を解除
        /// </summary>
        public static void DeterWindowsSleepOFF()
        {
            // ES_CONTINUOUS alone clears the earlier request; the state belongs to the calling
            // thread, so OFF should run on the thread that called ON.
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}
