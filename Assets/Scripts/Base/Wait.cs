using System.Collections;
using UnityEngine;

namespace Melberel.Mobile.Util
{
    /// <summary>
    /// Coroutine waits measured in real time (not scaled by Time.timeScale).
    /// </summary>
    public static class Wait
    {
        public static IEnumerator WaitForSecRealtime(float seconds)
        {
            // The end time is fixed once from real time, so the wait still ends while timeScale is
            // 0.
            float end = Time.realtimeSinceStartup + seconds;
            // With seconds at zero or below the loop never runs and no frame passes.
            while (Time.realtimeSinceStartup < end) {
                yield return null;
            }
        }
    }
}
