using UnityEngine;

/// <summary>
/// An entry of the mystic maze screen: one of the mazes whose clearing lights it (Init with its
/// state and key, 0 still dark), or the player's own entry into the mystic maze (Init with whether
/// it is open), which opens MazeShow in its mystic mode on the floor the screen names.
/// </summary>
public class mazeItem : MonoBehaviour
{
	public UISprite m_pobjSprite;
	public UISprite m_pobjLock;

	private bool m_bOpen;
	private GameObject m_pobjOwner;

	public void Init(int state, int key, GameObject owner)
	{
		m_pobjSprite.spriteName = "Crossing" + key;
		Init(state != 0, owner);
	}

	public void Init(bool open, GameObject owner)
	{
		m_bOpen = open;
		m_pobjOwner = owner;
		m_pobjLock.gameObject.SetActive(!open);
	}

	void OnClickItem()
	{
		if (!m_bOpen) return;

		int layer = m_pobjOwner.GetComponent<MysticMazeUI>().GetLayer();
		UISystem.Instance.CreateLayer("Maze/MazeShow", delegate(GameObject layerObject) {
			layerObject.GetComponent<MazeShow>().Init(null, layer);
		});
	}
}
