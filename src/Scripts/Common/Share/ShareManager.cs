/*
 * Declares a sharing singleton whose constructor and Unity callbacks have no body.
 */
using UnityEngine;

public class ShareManager : UnitySingleton<ShareManager> {
	public ShareManager() {
    }
		
	void Start () {
	}
	
	void Update () {
	
	}
}
