/*
 * Declares a store singleton whose constructor, Start and Update have no body.
 */
using UnityEngine;

public class StoreManager : UnitySingleton<StoreManager> {
	public StoreManager() {
    }
		
	void Start () {
	}
	
	void Update () {

	}
}
