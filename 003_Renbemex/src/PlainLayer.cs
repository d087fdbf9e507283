using UnityEngine;

/// <summary>
/// The root of a layer that the game opens but whose screen this program does not hold (the
/// society, friend list, playground, rune collection, help, mail and card fragment views): it shows
/// its view and goes back, which refreshes the screen below.
/// </summary>
public class PlainLayer : MonoBehaviour
{
	void OnBackButton()
	{
		UISystem.Instance.Backward(gameObject);
	}
}
