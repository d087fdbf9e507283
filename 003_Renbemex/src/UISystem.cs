using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's UI root. Layers (views opened by path) are stacked as its children, message boxes
/// and guide dialogs above them; a layer that reports it is loading keeps the loading overlay up
/// until it calls OnLoadOK. The layers a scene already holds are its first layers.
/// </summary>
public class UISystem : MonoBehaviour
{
	public enum Layer
	{
		Layer_MessageBox_Low,
		Layer_MessageBox_High,
	}

	public delegate void OnLayerCreate(GameObject layer);

	public class LoadOperation
	{
		/// <summary>Set by a layer in OnLoad or OnRefresh to keep the loading overlay up until OnLoadOK.</summary>
		public bool bInLoading = false;
		public bool bResetSprite = false;
	}

	public UIRoot m_pobjRoot;

	public UICamera m_pobjCamera;

	public LoadingUI m_pobjLoading;

	private static UISystem _instance = null;

	private List<GameObject> m_listLayers = new List<GameObject>();

	private List<GameObject> m_listMessageBoxes = new List<GameObject>();

	private List<GameObject> m_listLoading = new List<GameObject>();

	public static UISystem Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(UISystem)) as UISystem;
			}
			return _instance;
		}
	}

	public UIRoot uiRoot
	{
		get { return m_pobjRoot; }
	}

	public UICamera uiCamera
	{
		get { return m_pobjCamera; }
	}

	/// <summary>The bottom layer, the scene's own screen.</summary>
	public GameObject Root
	{
		get { return m_listLayers.Count > 0 ? m_listLayers[0] : gameObject; }
	}

	private void Awake()
	{
		m_pobjLoading.gameObject.SetActive(false);
	}

	private void Start()
	{
		foreach (Transform child in transform)
		{
			if (child == m_pobjRoot.transform || child == m_pobjCamera.transform || child == m_pobjLoading.transform)
			{
				continue;
			}
			Open(child.gameObject);
		}
	}

	private GameObject Spawn(string strPath)
	{
		GameObject prefab = Resources.Load(strPath, typeof(GameObject)) as GameObject;
		GameObject obj = (GameObject)Instantiate(prefab);
		obj.name = prefab.name;
		obj.transform.parent = transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		return obj;
	}

	private void Open(GameObject layer)
	{
		if (m_listLayers.Count > 0)
		{
			m_listLayers[m_listLayers.Count - 1].SendMessage("OnHide", SendMessageOptions.DontRequireReceiver);
		}
		m_listLayers.Add(layer);
		LoadOperation op = new LoadOperation();
		layer.SendMessage("OnLoad", op, SendMessageOptions.DontRequireReceiver);
		if (op.bInLoading)
		{
			ShowLoading(layer);
		}
	}

	public void CreateLayer(string strPath)
	{
		CreateLayer(strPath, null);
	}

	/// <summary>Opens the view on top; it gets OnLoad before the callback runs.</summary>
	public void CreateLayer(string strPath, OnLayerCreate callback)
	{
		GameObject layer = Spawn(strPath);
		Open(layer);
		if (callback != null)
		{
			callback(layer);
		}
	}

	/// <summary>Closes the layer and refreshes the one now on top, which it returns.</summary>
	public GameObject Backward(GameObject layer)
	{
		m_listLayers.Remove(layer);
		m_listLoading.Remove(layer);
		Destroy(layer);
		UpdateLoading();
		if (m_listLayers.Count == 0)
		{
			return null;
		}
		GameObject top = m_listLayers[m_listLayers.Count - 1];
		LoadOperation op = new LoadOperation();
		top.SendMessage("OnRefresh", op, SendMessageOptions.DontRequireReceiver);
		if (op.bInLoading)
		{
			ShowLoading(top);
		}
		return top;
	}

	public void CreateMessageBox(string strPath, OnLayerCreate callback)
	{
		CreateMessageBox(strPath, Layer.Layer_MessageBox_Low, callback);
	}

	public void CreateMessageBox(string strPath, Layer layer, OnLayerCreate callback)
	{
		GameObject box = Spawn(strPath);
		// A high box stays above the low ones that come after it.
		box.transform.localPosition = new Vector3(0f, 0f, layer == Layer.Layer_MessageBox_High ? -20f : -10f);
		m_listMessageBoxes.Add(box);
		if (callback != null)
		{
			callback(box);
		}
	}

	/// <summary>Closes the box that holds the object (the box itself or one of its children).</summary>
	public void DestroyMessageBox(GameObject obj)
	{
		foreach (GameObject box in m_listMessageBoxes.ToArray())
		{
			if (box == null || obj.transform.IsChildOf(box.transform))
			{
				m_listMessageBoxes.Remove(box);
				if (box != null)
				{
					Destroy(box);
				}
			}
		}
	}

	public void CreateDialogGuideBox(string strPath, OnLayerCreate callback)
	{
		CreateMessageBox(strPath, Layer.Layer_MessageBox_High, callback);
	}

	public void DestroyGuideDialog(GameObject dialog)
	{
		DestroyMessageBox(dialog);
	}

	public void ShowLoading()
	{
		ShowLoading(null);
	}

	public void ShowLoading(GameObject layer)
	{
		if (layer == null)
		{
			layer = gameObject;
		}
		if (!m_listLoading.Contains(layer))
		{
			m_listLoading.Add(layer);
		}
		UpdateLoading();
	}

	public void OnLoadOK()
	{
		OnLoadOK(null);
	}

	public void OnLoadOK(GameObject layer)
	{
		m_listLoading.Remove(layer == null ? gameObject : layer);
		UpdateLoading();
	}

	private void UpdateLoading()
	{
		m_listLoading.RemoveAll(obj => obj == null);
		m_pobjLoading.gameObject.SetActive(m_listLoading.Count > 0);
	}
}
