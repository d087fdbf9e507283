/*
 * On start, creates the loading effect and parents it at this object's origin.
 */
using UnityEngine;

public class LoadingUI : MonoBehaviour {
    void Start()
    {
        Effect.Create("fx_ui_loading", delegate(Effect effect){
            effect.transform.parent = transform;
            effect.transform.localPosition = Vector3.zero;
        });
    }
}
