/*
 * On click, sends OnClickThieveWar to this object and its ancestors; a missing receiver is not an
 * error.
 */
using UnityEngine;

public class ThieveNoticeBtnMsg : MonoBehaviour {

	private void OnClick()
	{
		SendMessageUpwards("OnClickThieveWar", SendMessageOptions.DontRequireReceiver);
	}
}
