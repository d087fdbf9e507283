/*
 * Uses the same lazy singleton scheme as PPServiceManagerController: GetInstance creates a named
 * GameObject in play mode, and Awake overwrites the static reference. The component itself holds
 * no state or behavior beyond its name.
 */
using UnityEngine;

public class PlatformCallback : MonoBehaviour {
    private static PlatformCallback instance_ = null;
    private static bool initialized=false;
	void Awake()
    {
        instance_ = this;
        initialized = true;
    }

	// Use this for initialization
	void Start () {
        this.name = "PlatformCallback";
	}
    public static PlatformCallback GetInstance()
    {
        if (!initialized &&Application.isPlaying)
        {
            initialized=true;
            GameObject controller= new GameObject("PlatformCallback");
            instance_=controller.AddComponent<PlatformCallback>();
        }
        return instance_;
    }
}
