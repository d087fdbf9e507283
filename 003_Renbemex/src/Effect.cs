/*
 * Plays an effect prefab, with a sound named after the object when one exists. It destroys the
 * object when its sprite animation or particle system stops, or once OnFinished has been called.
 * Create loads the prefab from Effects/, follows reference prefabs and hands the Effect to the
 * caller. The caller may register a trigger that fires after m_fTriggerTime. It may also register
 * a callback that is queued once for the next tick, when m_fPreparation elapses or when the effect
 * ends, whichever comes first.
 */
using System;
using UnityEngine;

public class Effect : MonoBehaviour
{
	public delegate void OnEffectCreate(Effect effect);

	/// <summary>
	/// Seconds before the callback is queued; Start copies this into m_fTimer.
	/// </summary>
	public float m_fPreparation = 0.5f;

	protected bool m_bLooping;

	/// <summary>
	/// Counts down only while a trigger is set. A value of zero or less means the trigger never
	/// fires.
	/// </summary>
	public float m_fTriggerTime;

	protected Callback m_pfunCallback;

	protected Callback m_pfunTrigger;

	protected float m_fTimer;

	protected bool m_bPlaying = true;

	/// <summary>
	/// When set, Create destroys this instance and instantiates m_pobjRefrencePrefab in its place.
	/// </summary>
	public bool m_bReference;

	public GameObject m_pobjRefrencePrefab;

	protected bool m_bForceFinished;

	public Vector3 m_vec3Scale = Vector3.one;

	private UISpriteAnimation m_pobjSpriteAnim;

	private ParticleSystem m_pobjParticleSystem;

	private void Start()
	{
		m_bPlaying = true;
		if (base.particleSystem != null)
		{
			m_pobjParticleSystem = base.particleSystem;
			// Uses the inverse of the UI root's scale; for example, a root scale of 0.5 gives 2.
			// This cancels the root's scaling for a particle system on this object.
			base.transform.localScale = new Vector3(1f / UISystem.Instance.uiRoot.transform.localScale.x, 1f / UISystem.Instance.uiRoot.transform.localScale.y, 1f / UISystem.Instance.uiRoot.transform.localScale.z);
		}
		else
		{
			base.transform.localScale = Vector3.one;
			m_pobjParticleSystem = GetComponentInChildren<ParticleSystem>();
		}
		if (m_pobjParticleSystem != null)
		{
			Vector3 localPosition = base.transform.localPosition;
			// Effects with particles are moved 15 units toward negative z.
			localPosition.z -= 15f;
			base.transform.localPosition = localPosition;
			m_bLooping = m_pobjParticleSystem.loop;
			m_pobjParticleSystem.Play(true);
		}
		m_pobjSpriteAnim = GetComponentInChildren<UISpriteAnimation>();
		if (m_pobjSpriteAnim != null)
		{
			// A sprite animation overrides the particle system's looping flag and replaces the
			// scale with m_vec3Scale.
			m_bLooping = m_pobjSpriteAnim.loop;
			base.transform.localScale = m_vec3Scale;
		}
		m_fTimer = m_fPreparation;
		// The sound path is Sound/S plus the object's name, which Create sets to the prefab's
		// name.
		ResourceSystem.Load("Sound/S" + base.name, typeof(AudioClip), new ResourceSystem.OnResourceLoad(delegate(UnityEngine.Object asset)
		{
			if (asset != null)
			{
				NGUITools.PlaySound(asset as AudioClip);
			}
		}));
	}

	public void SetCallback(Callback cb)
	{
		// Delegates combine with +=, so every registered callback runs.
		m_pfunCallback += cb;
	}

	public void SetTrigger(Callback cb)
	{
		m_pfunTrigger += cb;
	}

	/// <summary>
	/// Each frame checks forced finish first, then the trigger countdown, then the preparation
	/// timer, then whether the animation or particles have stopped. An effect whose player keeps
	/// playing lives until OnFinished is called.
	/// </summary>
	private void Update()
	{
		if (!m_bPlaying)
		{
			return;
		}
		if (m_bForceFinished)
		{
			m_bPlaying = false;
			if (m_pfunCallback != null)
			{
				GameClient.Instance.NextTick(m_pfunCallback);
			}
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		if (m_pfunTrigger != null && m_fTriggerTime > 0f)
		{
			m_fTriggerTime -= Time.deltaTime;
			if (m_fTriggerTime <= 0f)
			{
				m_fTriggerTime = 0f;
				m_pfunTrigger();
				m_pfunTrigger = null;
			}
		}
		if (m_fTimer > 0f)
		{
			m_fTimer -= Time.deltaTime;
			if (m_fTimer <= 0f)
			{
				if (m_pfunCallback != null)
				{
					GameClient.Instance.NextTick(m_pfunCallback);
				}
				// Cleared after queuing so the end-of-effect branches below do not queue it a
				// second time.
				m_pfunCallback = null;
			}
		}
		if (m_pobjSpriteAnim != null && !m_pobjSpriteAnim.isPlaying)
		{
			m_bPlaying = false;
			if (m_pfunCallback != null)
			{
				GameClient.Instance.NextTick(m_pfunCallback);
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else if (m_pobjParticleSystem != null && !m_pobjParticleSystem.isPlaying)
		{
			m_bPlaying = false;
			if (m_pfunCallback != null)
			{
				GameClient.Instance.NextTick(m_pfunCallback);
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void OnFinished()
	{
		m_bForceFinished = true;
	}

	/// <summary>
	/// A missing prefab is reported to the caller as null.
	/// </summary>
	public static void Create(string effectName, OnEffectCreate cb)
	{
		ResourceSystem.Load("Effects/" + effectName, delegate(UnityEngine.Object prefab)
		{
			if (prefab == null)
			{
				cb(null);
			}
			else
			{
				Effect effect = Create(prefab);
				cb(effect);
			}
		});
	}

	private static Effect Create(UnityEngine.Object prefab)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
		gameObject.name = prefab.name;
		Effect effect = gameObject.GetComponent<Effect>();
		if (effect == null)
		{
			effect = gameObject.AddComponent<Effect>();
		}
		else if (effect.m_bReference)
		{
			// Recurses on the referenced prefab, following a chain of references until it reaches
			// a prefab without the flag.
			prefab = effect.m_pobjRefrencePrefab;
			UnityEngine.Object.Destroy(gameObject);
			return Create(prefab);
		}
		return effect;
	}
}
