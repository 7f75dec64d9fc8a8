/*
 * Declares a storage singleton with only an empty public constructor.
 */
using UnityEngine;

public class StorageManager : UnitySingleton<StorageManager> {
	public StorageManager() {
    }
}
