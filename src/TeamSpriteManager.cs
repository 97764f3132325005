/*
 * In versus mode, hides a part's sprite renderer and draws two tinted child copies instead. Start
 * builds the copies, SetTeam puts them on layers chosen by the team, and LateUpdate copies the
 * current animation frame onto them. SetTeam may run before Start, so the team is stored and
 * reapplied once the copies exist.
 */
using UnityEngine;
using System;

public class TeamSpriteManager : MonoBehaviour
{
	private SpriteRenderer m_originalSprite;
	private SpriteRenderer m_teamSprite;
	private SpriteRenderer m_teamSpriteOther;
	private bool m_animated = false;
	private int m_originalLayer;

	// team actually is either 0 or 1, but TeamSpriteManager.SetTeam is getting called before it's Updated so need to use
	// an invalid value by default so that we don't set anything on the first call
	private int m_team = -1;

	public void SetTeam(int team)
	{
		m_team = team;
		if ( Systems.Game.GetVersesMode() )
		{
			if ( m_teamSprite != null )
			{
				// Team -1 returns the main copy to its original layer and hides the other copy.
				if ( team == -1 )
				{
					m_teamSprite.gameObject.layer = m_originalLayer;
					m_teamSpriteOther.gameObject.SetActive(false);
				}
				else
				{
					// Team 0 puts the main copy on layer 16 and the other copy on 17; team 1 swaps
					// them.
					m_teamSprite.gameObject.layer = 16 + team;
					m_teamSpriteOther.gameObject.layer = 17 - team;
					m_teamSpriteOther.gameObject.SetActive(true);
				}
			}
		}
	}

	void Start()
	{
		if ( Systems.Game.GetVersesMode() )
		{
			m_originalSprite = GetComponent<SpriteRenderer>();
			if ( m_originalSprite != null )
			{			
				// The original renderer stays as the frame source for the copies; only its drawing
				// is turned off.
				m_originalSprite.enabled = false;
				m_originalLayer = m_originalSprite.gameObject.layer;

				var go = new GameObject("TeamSprite", new Type[]
					{
						typeof(SpriteRenderer),
						typeof(SpriteTinter)
					});
				if ( m_originalSprite.GetComponent<PartDepthHelper>() != null )
				{
					go.AddComponent<PartDepthHelper>();
				}

				go.transform.SetParent(transform, false);
				m_teamSprite = go.GetComponent<SpriteRenderer>();
				m_teamSprite.sprite = m_originalSprite.sprite;
				go.layer = 14;
				m_teamSprite.sortingOrder = m_originalSprite.sortingOrder;
				m_teamSprite.material = Singleton<Constants>.Get.m_materialSpriteTint;

				go = new GameObject("TeamSpriteOther", new Type[]
					{
						typeof(SpriteRenderer),
						typeof(SpriteTinter),
					});
				go.transform.SetParent(transform, false);
				m_teamSpriteOther = go.GetComponent<SpriteRenderer>();
				m_teamSpriteOther.sprite = m_originalSprite.sprite;
				m_teamSpriteOther.material = Singleton<Constants>.Get.m_materialSpriteTint;
				go.GetComponent<SpriteTinter>().AddTint(Singleton<Constants>.Get.m_otherTeamBackgroundColor);
				go.layer = 14;
				m_teamSpriteOther.gameObject.SetActive(false);
				// The other copy gets the other-team background tint and sorting order 1, and
				// stays hidden until SetTeam assigns a team.
				m_teamSpriteOther.sortingOrder = 1;

				m_animated = GetComponent<PowerTools.SpriteAnim>() != null;
			}
		}

		if ( m_team >= 0 )
		{
			SetTeam(m_team);
		}
	}

	void LateUpdate()
	{
		// Runs after animation has set this frame's sprite; the other copy is skipped while it is
		// hidden.
		if ( m_animated )
		{
			m_teamSprite.sprite = m_originalSprite.sprite;
			if ( m_teamSpriteOther.gameObject.activeSelf )
			{
				m_teamSpriteOther.sprite = m_originalSprite.sprite;
			}
		}
	}
}
