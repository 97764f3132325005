/*
 * Text list menu entry that mirrors the base item's states onto a TextMesh, changing colour and
 * font size on select, deselect, enable and disable. When a QuestText is found in the children it
 * receives the text; otherwise the TextMesh is written directly. A successful press also starts a
 * flashing coroutine that alternates action and selected colours until OnActionWaitEnd stops it by
 * name and restores the colour for the current state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using InControl;

public class ListMenuItemText : ListMenuItem
{
	[SerializeField]
	protected float m_actionFlashSpeed = 0.1f;

	[SerializeField]
	protected Color m_textColor = Color.yellow;
	[SerializeField]
	protected Color m_textColorSelected = Color.white;
	[SerializeField]
	protected Color m_textColorDisabled = Color.grey;
	[SerializeField]
	protected Color m_textColorAction = Color.white;

	[SerializeField]
	protected int m_textSize = 10;
	[SerializeField]
	protected int m_textSizeSelected = 14;
	/// <summary>
	/// A value of zero or less means disabled items keep m_textSize.
	/// </summary>
	[SerializeField]
	protected int m_textSizeDisabled = -1;

	protected TextMesh m_textComponent;
	protected QuestText m_questTextComponent;

	string m_text = string.Empty;

	public override void Initialise(GameObject messageObject, ListMenuItemData data, PlayerData playerData)
	{
		base.Initialise(messageObject, data, playerData);
		
		m_text = data.m_text;

		// Awake may already have found a TextMesh on this object; only when it did not are the
		// children searched.
		if (m_textComponent == null)
		{
			m_textComponent = GetComponentInChildren<TextMesh>();
		}

		if (m_questTextComponent == null)
		{
			m_questTextComponent = GetComponentInChildren<QuestText>();
		}

		// Without a TextMesh nothing is written, even when a QuestText exists.
		if (m_textComponent != null)
		{
			if (m_questTextComponent != null)
			{
				m_questTextComponent.SetText(m_text);
			}
			else
			{
				m_textComponent.text = m_text;
			}

			m_textComponent.color = m_textColor;
			m_textComponent.fontSize = m_textSize;
		}
	}

	public override string GetText()
	{
		return m_text;
	}

	public override void SetText(string text)
	{
		m_text = text;

		if (m_textComponent == null)
		{
			m_textComponent = GetComponent<TextMesh>();
		}

		if (m_textComponent != null)
		{
			if (m_questTextComponent != null)
			{
				m_questTextComponent.SetText(m_text);
			}
			else
			{
				m_textComponent.text = m_text;
			}
		}
	}

	public override void SetEnabled(bool enabled)
	{
		base.SetEnabled(enabled);

		if (m_textComponent != null)
		{
			if (enabled)
			{
				// Re-enabling keeps the selected colour for a selected item but resets the size to
				// the normal size, not the selected one.
				m_textComponent.color = (m_selected) ? m_textColorSelected : m_textColor;
				m_textComponent.fontSize = m_textSize;
			}
			else
			{
				m_textComponent.color = m_textColorDisabled;
				// Example: with the default of -1 the disabled size falls back to m_textSize, 10.
				m_textComponent.fontSize = (m_textSizeDisabled > 0) ? m_textSizeDisabled : m_textSize;
			}
		}
	}	

	public override void OnSelect(bool instant)
	{
		base.OnSelect(instant);
		if (m_textComponent != null)
		{
			m_textComponent.color = m_textColorSelected;
			m_textComponent.fontSize = m_textSizeSelected;
		}
	}
	public override void OnDeselect()
	{
		base.OnDeselect();
		if (m_textComponent != null)
		{
			m_textComponent.color = m_textColor;
			m_textComponent.fontSize = m_textSize;
		}
	}

	public override bool OnAction(PlayerInput playerInput, eInputButton button = eInputButton.MenuOk)
	{
		bool actioned = base.OnAction(playerInput, button);
		if (actioned)
		{
			// Started only after the base accepted the press, so rejected presses never flash.
			StartCoroutine("CoroutineOnAction");
		}

		return actioned;
	}

	protected override void OnActionWaitEnd(eInputButton button = eInputButton.MenuOk)
	{
		base.OnActionWaitEnd(button);

		// The flash loop is stopped before the colour is reset; otherwise its next step would
		// overwrite the restored colour.
		StopCoroutine("CoroutineOnAction");
		if (m_textComponent != null)
		{
			if (m_enabled)
			{
				m_textComponent.color = (m_selected) ? m_textColorSelected : m_textColor;
			}
			else
			{
				m_textComponent.color = m_textColorDisabled;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		
		// Only this object is checked here; Initialise searches the children when this finds
		// nothing.
		m_textComponent = GetComponent<TextMesh>();
	}
	
	protected IEnumerator CoroutineOnAction()
	{
		if (m_textComponent != null)
		{
			m_textComponent.color = m_textColorAction;
			// Never ends by itself; each colour holds for m_actionFlashSpeed seconds, so 0.1 gives
			// one action-to-selected cycle every 0.2 seconds.
			while (true)
			{
				yield return new WaitForSeconds(m_actionFlashSpeed);
				m_textComponent.color = m_textColorSelected;
				yield return new WaitForSeconds(m_actionFlashSpeed);
				m_textComponent.color = m_textColorAction;
			}
		}
	}
}
