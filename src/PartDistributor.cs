/*
 * Scatters pickup parts along the level's terrain when the scene starts. The Start coroutine
 * resolves the level bounds from the Ferr2D terrain and places the start-area group once per team.
 * It then loads the weights into the type index and into each type's prefab index, and walks each
 * part type from the start area to the level end at random gaps. SpawnPart draws through
 * GetPartPrefab, so the weights must be set before any spawn.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class PrefabChoice
{
	public GameObject m_prefab;
	public float m_weight;
}

[Serializable]
public class PartTypeChoice
{
	public Part.ePartType m_partType;
	/// <summary>
	/// Range of x gaps, in world units, between consecutive spawns of this type.
	/// </summary>
	public float m_weight = 100.0f;
	public float m_distBetweenMin = 1.0f;
	public float m_distBetweenMax = 10.0f;
	/// <summary>
	/// Filled in Start from the prefab list that matches m_partType, not in the inspector.
	/// </summary>
	[HideInInspector]
	public WeightedShuffledIndex m_prefabWeightedIndex = new WeightedShuffledIndex();
};

public class PartDistributor : MonoBehaviour
{
	[SerializeField] private float m_releaseHeight;
	[SerializeField] private SpawnGroup m_startAreaParts;

	[WeightedArray]
	[SerializeField] private List<PartTypeChoice> m_partTypeChoices;
	[WeightedArray("m_weight", "m_prefab")]
	[SerializeField] private List<PrefabChoice> m_decorationPrefabs;			
	[WeightedArray("m_weight", "m_prefab")]
	[SerializeField] private List<PrefabChoice> m_wheelPrefabs;
	[WeightedArray("m_weight", "m_prefab")]
	[SerializeField] private List<PrefabChoice> m_chasisPrefabs;
	[WeightedArray("m_weight", "m_prefab")]
	[SerializeField] private List<PrefabChoice> m_thrusterPrefabs;
	[WeightedArray("m_weight", "m_prefab")]
	[SerializeField] private List<PrefabChoice> m_platformPrefabs;
	[WeightedArray("m_weight", "m_prefab")]
	[SerializeField] private List<PrefabChoice> m_turboPrefabs;

	/// <summary>
	/// A value of -1 means the position is derived from the terrain in Start, so a configured value
	/// of exactly -1 also counts as unset.
	/// </summary>
	[SerializeField] private float m_levelStartPos = -1.0f;
	[SerializeField] private float m_startAreaEndPos = -1.0f;
	[SerializeField] private float m_levelEndPos = -1.0f;
	[SerializeField] private float m_lateLevelItemsSpawnPos = 175.0f;
	[SerializeField] private int m_partsPer100Units = 100;

	private WeightedShuffledIndex m_partTypeWeightedIndex = new WeightedShuffledIndex();
	
	IEnumerator Start ()
	{
		Ferr2D_Path terrain = FindObjectOfType<Ferr2D_Path>();
		// Example: terrain at x 10 with a bounds xMin of -50 gives a level start of -40 and a
		// start-area end of -35.
		if ( m_levelStartPos == -1.0f )
		{
			m_levelStartPos = terrain.transform.position.x + terrain.GetBounds().xMin;
		}
		if ( m_startAreaEndPos == -1.0f )
		{
			m_startAreaEndPos = terrain.transform.position.x + terrain.GetBounds().xMin + 5.0f;
		}

		//spawn start area
		if ( m_startAreaParts != null )
		{
			// The start group is instantiated once per team, twice in versus mode, and every copy
			// is forced onto its team.
			int numTeams = Game.VersesMode ? 2 : 1;
			for ( int team = 0; team < numTeams; ++team )
			{
				GameObject[] startParts = m_startAreaParts.InstantiateObjects(transform.position, Quaternion.identity);
				foreach ( GameObject go in startParts )
				{
					Part part = go.GetComponent<Part>();
					if ( part == null ) 
					{
						continue;
					}

					// Yields one frame per part, so each part sits at the group position for a
					// frame before its team and x are set.
					yield return null;

					part.ForceTeam(team);

					float offset = UnityEngine.Random.Range(m_levelStartPos, m_startAreaEndPos);
					go.transform.position = go.transform.position.WithX(offset);
				}
			}
		}

		// set up weights
		m_partTypeWeightedIndex.SetWeights(m_partTypeChoices, delegate(PartTypeChoice item)
			{ 
				return item.m_weight;
			}
		);

		// Need to know what the weights of the parts actually are
		foreach(PartTypeChoice group in m_partTypeChoices)
		{
			switch ( group.m_partType )
			{
			case Part.ePartType.PTWheel:
				group.m_prefabWeightedIndex.SetWeights(m_wheelPrefabs, delegate(PrefabChoice item)
					{ 
						return item.m_weight;
					}
				);
				break;
			case Part.ePartType.PTThruster:
				group.m_prefabWeightedIndex.SetWeights(m_thrusterPrefabs, delegate(PrefabChoice item)
					{ 
						return item.m_weight;
					}
				);
				break;
			case Part.ePartType.PTChasis:
				group.m_prefabWeightedIndex.SetWeights(m_chasisPrefabs, delegate(PrefabChoice item)
				{ 
						return item.m_weight;
					}
				);
				break;
			case Part.ePartType.PTPlatform:
				group.m_prefabWeightedIndex.SetWeights(m_platformPrefabs, delegate(PrefabChoice item)
					{ 
						return item.m_weight;
					}
				);
				break;
			case Part.ePartType.PTDecoration:
				group.m_prefabWeightedIndex.SetWeights(m_decorationPrefabs, delegate(PrefabChoice item)
					{ 
						return item.m_weight;
					}
				);
				break;
			case Part.ePartType.PTTurbo:
				group.m_prefabWeightedIndex.SetWeights(m_turboPrefabs, delegate(PrefabChoice item)
					{ 
						return item.m_weight;
					}
				);
				break;
            default:
                break;
			}
		}

		// Spawn some parts
		if ( m_levelEndPos == -1.0f )
		{
			// The level end stops 5 units short of the terrain's right edge.
			m_levelEndPos = terrain.transform.position.x + terrain.GetBounds().xMax - 5.0f;
		}

		foreach ( PartTypeChoice group in m_partTypeChoices )
		{
			// Each type walks on its own from the start-area end, so different types overlap in x.
			// The final step can pass m_levelEndPos and is then rejected by SpawnPart. For
			// example, gaps of 1..10 over 100 units average about 18 spawns.
			float offset = m_startAreaEndPos;
			while ( offset < m_levelEndPos )
			{
				offset += UnityEngine.Random.Range(group.m_distBetweenMin, group.m_distBetweenMax);
				SpawnPart(offset, group);
			}
		}
	}
	
	/// <summary>
	/// With no choice given, picks a type from the weighted type index and then a prefab from that
	/// type's own index. A type without a case yields null, which SpawnPart treats as nothing to
	/// spawn.
	/// </summary>
	GameObject GetPartPrefab(PartTypeChoice choice = null)
	{
		if ( choice == null )
		{
			return GetPartPrefab((m_partTypeChoices[m_partTypeWeightedIndex.Next()]));
		}

		switch ( choice.m_partType )
		{
		case Part.ePartType.PTWheel:
			return m_wheelPrefabs[choice.m_prefabWeightedIndex.Next()].m_prefab;
		case Part.ePartType.PTThruster:
			return m_thrusterPrefabs[choice.m_prefabWeightedIndex.Next()].m_prefab;
		case Part.ePartType.PTChasis:
			return m_chasisPrefabs[choice.m_prefabWeightedIndex.Next()].m_prefab;
		case Part.ePartType.PTPlatform:
			return m_platformPrefabs[choice.m_prefabWeightedIndex.Next()].m_prefab;
		case Part.ePartType.PTDecoration:
			return m_decorationPrefabs[choice.m_prefabWeightedIndex.Next()].m_prefab;
		case Part.ePartType.PTTurbo:
			return m_turboPrefabs[choice.m_prefabWeightedIndex.Next()].m_prefab;
		default:
            return null;
        }
    }
    
	void SpawnPart(float offset = -1.0f, PartTypeChoice partChoice = null)
	{
		GameObject toSpawn = GetPartPrefab(partChoice);
		if ( toSpawn == null )
		{
			return;
		}

		// An offset of -1 asks for a random x anywhere between the start-area end and the level
		// end.
		if ( offset == -1.0f )
		{
			offset = UnityEngine.Random.Range(m_startAreaEndPos, m_levelEndPos);
		}

		Part part = toSpawn.GetComponent<Part>();
		// Late-only parts are skipped before m_lateLevelItemsSpawnPos (175 by default), even
		// though the prefab has already been drawn.
		if ( part && part.GetSpawnLateInLevelOnly() && offset < m_lateLevelItemsSpawnPos )
		{
			return;
		}

		if ( offset > m_levelEndPos )
		{
			return;
		}

		GameObject newPart = Instantiate(toSpawn);
		Vector3 pos = new Vector3(offset, m_releaseHeight, newPart.transform.position.z);				
		newPart.transform.position = pos;

		// In versus mode each turbo is duplicated at the same spot, with the first copy forced to
		// team 0 and the second to team 1.
		if ( partChoice.m_partType == Part.ePartType.PTTurbo && Game.VersesMode )
		{
			// spawn another for player 2
			newPart.GetComponent<Part>().ForceTeam(0);
			newPart = Instantiate(toSpawn);
			pos = new Vector3(offset, m_releaseHeight, newPart.transform.position.z);				
			newPart.transform.position = pos;			
			newPart.GetComponent<Part>().ForceTeam(1);
		}
	}
}
