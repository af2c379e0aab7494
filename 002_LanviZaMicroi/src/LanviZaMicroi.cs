/*
 * Lazily builds one shared LanviZa instance, wired to the Kamahi microcontroller, UI camera and
 * focus ring stack singletons, and hands it out through Instance.
 */
using LanviZa.Interfaces.Api;
using LanviZa.MicroController.Kamahi;
using LanviZa.Stacking;
using LanviZa.UICamera;

namespace LanviZa.Microi {
    public class LanviZaMicroi : LanviZa {
        private static ILanviZa _Instance;

        /// <summary>
        /// Private, so Instance is the only way to construct one.
        /// </summary>
        LanviZaMicroi() : base(global::LanviZa.MicroController.Kamahi.MicroController.Instance, global::LanviZa.UICamera.Camera.Instance, FocusRingStack.Instance) { }

        private static object instanceSyncLock = new object();
        public static ILanviZa Instance {
            get {
                if (_Instance == null) {
                    lock (instanceSyncLock) {
                        // Rechecked under the lock so that two threads that both saw null build
                        // only one instance.
                        if (_Instance == null) {
                            _Instance = new LanviZaMicroi();
                        }
                    }
                }
                return _Instance;
            }
        }
    }
}
