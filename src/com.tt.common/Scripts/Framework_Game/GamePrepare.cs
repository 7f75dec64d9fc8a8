/*
 * Boots the game once: the first Awake keeps its object across scenes, adds a persistent
 * NativeCallBack object and starts LogicMan. Pause changes are passed to LogicMan as hide or show.
 */
using UnityEngine;

public class GamePrepare : MonoBehaviour
{
	private static bool _inited;
	private bool mPaused = false;

	void Awake()
	{
		if (!_inited)
		{
			_inited = true;
            DontDestroyOnLoad(this.gameObject);
			GameObject go = new GameObject("NativeCallBack");
			go.AddComponent<NativeCallBack>();
			GameObject.DontDestroyOnLoad(go);
			UnitySingleton<LogicMan>.Instance.StartGame();
		}
	}

	void OnApplicationFocus(bool hasFocus)
	{
		Debug.Log("OnApplicationFocus:" + hasFocus);
	}

	void OnApplicationQuit()
	{
		Debug.Log("OnApplicationQuit");
	}

	void OnApplicationPause(bool paused)
	{
		Debug.Log("OnApplicationPause:" + paused);
		// Repeated callbacks with the same value are dropped, so hide and show calls alternate.
		if (mPaused == paused)
			return;
		mPaused = paused;
		if (paused)
		{
			UnitySingleton<LogicMan>.Instance.OnGameHide();
		}
		else 
		{
			UnitySingleton<LogicMan>.Instance.OnGameShow();
		}
	}
}
