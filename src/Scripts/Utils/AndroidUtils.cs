/*
 * Holds one handle to the Java bridge class and calls its static methods by name, optionally
 * reading a string or int result.
 */
using UnityEngine;

public class AndroidUtils : UnitySingleton<AndroidUtils> {
    private AndroidJavaClass javaClass;

    /// <summary>
    /// Must run before any call below, since javaClass stays null until then.
    /// </summary>
    public override void SingletonInit() {
        javaClass = new AndroidJavaClass("com.galvitor.onesdk.OneSDKJNIBridge");
    }

    public void CallStatic(string methodName, params object[] args) {
        javaClass.CallStatic(methodName, args);
    }

    public string CallStaticReturnStr(string methodName, params object[] args) {
        return javaClass.CallStatic<string>(methodName, args);
    }

    public int CallStaticReturnInt(string methodName, params object[] args) {
        return javaClass.CallStatic<int>(methodName, args);
    }
}
