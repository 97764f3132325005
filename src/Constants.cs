/*
 * Keeps scene-assigned prefabs, materials, colors and a name list on a singleton that registers
 * itself when constructed and survives scene loads, next to static layer bitmasks and helpers for
 * building masks and picking player colors.
 */
using UnityEngine;
using System.Collections.Generic;

public class Constants : Singleton<Constants> {

	public GameObject m_spawnGroupContainer;
	public Material m_materialSpriteTint;
	[ReorderableArray]
	public List<Color> m_outlineHighlightColors;
	public GameObject m_partTallyEffect;
	public GameObject[] m_partTallyScoreEffect;
	public GameObject m_partTallyTooLowEffect;
	public GameObject m_prefabTextEffect;

	public TextAsset m_txtMonsterNames;

	public GameObject m_prefabMenuTransition;

	public Color m_otherTeamBackgroundColor = Color.black;

	public static ePlatform Platform
	{
		get
		{
			return ePlatform.PC;
		}
	}

	public static int LAYER_PLAYER_COLLIDE = 1 << (int)eLayers.Ground;
	public static int LAYER_PLAYER_LAND = 1 << (int)eLayers.Ground | 
			1 << 11;
	public static int LAYER_PART = 1 << 8 | 
			1 << 14 |
			1 << 15;
	public static int LAYER_PART_ENABLED = 1 << 8 | 
			1 << 15;

	public static Vector2 SCALE_FLIP_X = new Vector2(-1, 1);

	/// <summary>
	/// The color list must be non-empty. In versus mode ids are paired first, so with four colors
	/// id 5 gets index 2 in versus mode and index 1 otherwise.
	/// </summary>
	public Color GetPlayerColor(int playerId)
	{
		if (Game.VersesMode)
			return m_outlineHighlightColors[(playerId / 2) % m_outlineHighlightColors.Count];
		return m_outlineHighlightColors[playerId % m_outlineHighlightColors.Count];
	}
	
	public Constants()
	{
		SetSingleton(this);
	}

	void Awake()
	{
		DontDestroyOnLoad(this);
	}
	
	/// <summary>
	/// Sets one bit per layer; no arguments give 0, and a repeated layer changes nothing.
	/// </summary>
	public static int GetLayerMask(params eLayers[] layers)
	{
		int result = 0;
		for (int i = 0; i < layers.Length; i++)
			result |= 1 << (int)layers[i];
		return result;
	}
}
