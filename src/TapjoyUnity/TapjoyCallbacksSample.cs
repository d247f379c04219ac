using UnityEngine;

namespace TapjoyUnity {
    /// <summary>
    /// Runtime callbacks that return an empty string as the user id.
    /// </summary>
    public class TapjoyCallbacksSample : TapjoyRuntimeCallbacks {
        public override string GetFyberUserId() {
            return string.Empty;
        }
    }
}
