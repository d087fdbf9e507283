/*
 * Forwards a click up the hierarchy as OnClickBossWar, requiring a receiver.
 */
using UnityEngine;

public class bossNoticeBtnMsg : MonoBehaviour
{
    void OnClick()
    {
        SendMessageUpwards("OnClickBossWar", SendMessageOptions.RequireReceiver);
    }
}
