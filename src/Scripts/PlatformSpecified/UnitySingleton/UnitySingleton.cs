/*
 * Gives each subclass one shared instance: Instance finds an existing component or creates a
 * hidden, unsaved GameObject for it. Awake keeps the first instance across scene loads and runs
 * SingletonInit for it, and it destroys the objects of duplicates.
 */
using UnityEngine;

public class UnitySingleton<T> : MonoBehaviour where T : Component {
    private static T _instance;

    public static T Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(T)) as T;

                if (_instance == null) {
                    GameObject singletonObject = new GameObject();
                    singletonObject.hideFlags = HideFlags.HideAndDontSave;
                    _instance = singletonObject.AddComponent(typeof(T)) as T;
                }
            }

            return _instance;
        }
    }

    public virtual void Awake() {
        DontDestroyOnLoad(gameObject);

        if (_instance == null || _instance == this) {
            _instance = this as T;
            SingletonInit ();
        } else {
            // Destroys the whole duplicate GameObject, including any other components on it.
            Destroy(gameObject);
        }
    }

    public virtual void SingletonInit() {
        
    }
}
