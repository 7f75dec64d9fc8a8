using UnityEngine;

public class Config : UnitySingleton<Config> {

    // Start is called before the first frame update
    void Start() {}

    // Update is called once per frame
    void Update() {}
}
