/*
 * Clicking this object opens the award interface layer over the current UI.
 */
using UnityEngine;

public class AwardHint : MonoBehaviour
{
	private void OnClick()
	{
		UISystem.Instance.CreateLayer("MainInterface/Award/AwardInterface");
	}
}
