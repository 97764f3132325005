/*
 * Base behaviour for one entry in a list menu: it holds the entry's data, tracks enabled, visible
 * and selected state, and turns a button press into a delayed message. Initialise must run before
 * the getters, setters or OnAction that read m_data. OnAction checks the press against the entry's
 * input type, plays a sound and starts a coroutine that marks the item as actioning for
 * m_actionWaitTime seconds. When the wait ends, OnActionWaitEnd sends the entry's message name to
 * a given object or up the hierarchy, and subclasses override the virtual hooks to add visuals.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using InControl;

public class ListMenuItem : MonoBehaviour
{
	[SerializeField]
	protected AudioCue m_soundOnSelect;
	[SerializeField]
	protected AudioCue m_soundOnAction;
	[SerializeField]
	protected float m_actionWaitTime = 0.25f;
	
	protected bool m_enabled = false;
	protected bool m_visible = false;

	protected bool m_selected;
	protected ListMenuItemData m_data;

	private bool m_actioning;
	private PlayerInput m_actionedPlayerInput;
	private bool m_menuActive = true;
	
	protected PlayerData m_playerData;

	protected GameObject m_messageObject;

	public bool GetEnabled()
	{
		// An item counts as enabled only while it is also visible, so a hidden item reads as
		// disabled whatever m_enabled holds.
		return m_enabled && m_visible;
	}
	
	public bool GetVisible()
	{
		return m_visible;
	}

	public bool GetSelected()
	{
		return m_selected;
	}

	public virtual bool GetActioning()
	{
		return m_actioning;
	}

	public PlayerInput GetLastActionPlayerInput()
	{
		return m_actionedPlayerInput;
	}

	public void SetPlayerData(PlayerData playerData)
	{
		m_playerData = playerData;
	}

	public ListMenuItemData GetData()
	{
		return m_data;
	}

	public void SetName(string name)
	{
		m_data.m_name = name;
	}
	public string GetName()
	{
		return m_data.m_name;
	}

	public void SetDescription(string text)
	{
		m_data.m_description = text;
	}
	public virtual string GetDescription()
	{
		return m_data.m_description;
	}

	public void SetMenuActive(bool menuActive)
	{
		m_menuActive = menuActive;
	}

	public virtual void Initialise(GameObject messageObject, ListMenuItemData data, PlayerData playerData)
	{
		// The data is stored first because SetEnabled and SetVisible overrides may read it; the
		// starting states come from the data's own flags.
		m_data = data;
		
		m_messageObject = messageObject;
		SetPlayerData(playerData);

		SetEnabled(data.m_enabled);
		SetVisible(data.m_visible);
	}

	public virtual string GetText() { return string.Empty; }
	public virtual void SetText(string text) { }
	public virtual Vector3 GetOffset() { return Vector3.zero; }

	public virtual void SetEnabled(bool enabled)
	{
		m_enabled = enabled;

	}

	public virtual void SetVisible(bool visible)
	{
		// Hiding the item while it is selected deselects it first, so a hidden entry never stays
		// highlighted.
		if (!visible && m_visible && m_selected)
		{
			OnDeselect();
		}

		m_visible = visible;
	}
	
	public virtual void OnSelect(bool instant)
	{
		m_selected = true;
		
		// An instant select skips the select sound.
		if (!instant && m_soundOnSelect)
		{
			m_soundOnSelect.Play();
		}
	}

	public virtual void OnDeselect()
	{
		m_selected = false;
	}

	public virtual bool OnAction(PlayerInput playerInput, eInputButton button = eInputButton.MenuOk)
	{
		bool actioned = false;

		// OK fires unless the item takes left/right only; any other button fires unless it takes
		// OK only. Example: OkOnly with Left is false on both sides, so nothing happens.
		bool valid = (button == eInputButton.MenuOk && m_data.m_inputType != ListMenu.eActionInput.LeftRightOnly) || /* only fire on ok button */
				(button != eInputButton.MenuOk && m_data.m_inputType != ListMenu.eActionInput.OkOnly); /* only fire on left or right */
		
		if (m_selected && valid)
		{
			actioned = true;
			m_actionedPlayerInput = playerInput;

			// Left/right presses reuse the select sound as a step cue; other buttons use the
			// action sound.
			if (button == eInputButton.Left || button == eInputButton.Right)
			{
				SystemAudio.Play(m_soundOnSelect);
			}
			else
			{
				SystemAudio.Play(m_soundOnAction);
			}
			
			// Unity will not start a coroutine on an inactive object, so the object is activated
			// before StartCoroutine.
			gameObject.SetActive(true);

			StartCoroutine(CoroutineOnAction(button));
		}

		return actioned;
	}

	protected virtual void OnActionWaitEnd(eInputButton button = eInputButton.MenuOk)
	{
		// An empty message name means the item sends nothing when the wait ends.
		if (!string.IsNullOrEmpty(m_data.m_message))
		{
			string actionName = m_data.m_message;
			// Left/right presses send a suffixed name; for example a message of OnVolume with
			// Right sends OnVolumeRight.
			if (button == eInputButton.Left) actionName += "Left";
			if (button == eInputButton.Right) actionName += "Right";

			if (m_messageObject != null)
			{
				// RequireReceiver makes Unity log an error if no script on the target handles the
				// name.
				m_messageObject.SendMessage(actionName, SendMessageOptions.RequireReceiver);
			}
			else
			{
				// With no message object, the name goes to this object's scripts and then its
				// parents.
				SendMessageUpwards(actionName, SendMessageOptions.RequireReceiver);
			}
		}
	}

	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
	}

	/// <summary>
	/// Disabling the object stops its coroutines, so the reset at the end of CoroutineOnAction may
	/// never run; clearing the flag on enable and disable keeps the item from staying stuck as
	/// actioning.
	/// </summary>
	protected virtual void OnEnable()
	{
		m_actioning = false;
	}
	
	protected virtual void OnDisable()
	{
		m_actioning = false;
	}

	protected virtual void OnUpdate()
	{
	}

	/// <summary>
	/// Holds m_actioning true across the wait, clears it, then hands off to OnActionWaitEnd, which
	/// subclasses extend.
	/// </summary>
	IEnumerator CoroutineOnAction(eInputButton button = eInputButton.MenuOk)
	{
		m_actioning = true;
		
		yield return new WaitForSeconds(m_actionWaitTime);
		
		m_actioning = false;

		OnActionWaitEnd(button);
	}
}
