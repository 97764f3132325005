/*
 * Weighted random spawning: each SpawnItem carries a prefab, a relative chance weight, and min/max
 * ranges for offset, z angle and x/y scale. A SpawnGroup picks either all of its items or a count
 * taken from m_numToSpawn. Every entry point refreshes m_totalChance through UpdateChances before
 * GetSpawnItemInternal reads it. An item whose prefab itself has a SpawnGroup is a nested group,
 * resolved recursively by GetObject and InstantiateObjects. Placed in a scene, the component
 * spawns its picks in Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


[Serializable]
public class SpawnItem 
{
	[HideInInspector]
	public GameObject m_object = null;
	[HideInInspector]
	public float m_chance = 100f;
	public MinMaxRange m_offsetX = new MinMaxRange(0);
	public MinMaxRange m_offsetY = new MinMaxRange(0);
	public MinMaxRange m_angle =  new MinMaxRange(0);
	public MinMaxRange m_scaleX = new MinMaxRange(1);
	public MinMaxRange m_scaleY = new MinMaxRange(1);
}



public class SpawnGroup : MonoBehaviour {
    /// <summary>
    /// Standalone copy of a group's item list that can be trimmed without touching the component's
    /// m_items; the SpawnItem objects themselves are shared.
    /// </summary>
    public class SpawnGroupList
    {
        private List<SpawnItem> m_items;
        private float m_totalChance;

		public SpawnGroupList()
		{
			m_items = new List<SpawnItem>();
		}
        public SpawnGroupList(List<SpawnItem> items)
        {
            m_items = new List<SpawnItem>(items);
        }

        public int Count
        {
            get { return m_items.Count;}
        }

        public GameObject GetObject()
        {

            UpdateChances();

            float r = UnityEngine.Random.Range(0.0f, m_totalChance);
            float chanceRange = 0;

            SpawnItem item = null;
            for (int i = 0; i < m_items.Count; i++)
            {
                item = m_items[i];
                chanceRange += item.m_chance;
                if (r <= chanceRange)
                    break;
            }

            if (item != null)
            {
                SpawnGroup group = item.m_object.GetComponent<SpawnGroup>();
                if (group != null)
                    return group.GetObject();
                else
                    return item.m_object;
            }

            return null;
        }

		public void Add( SpawnItem item)
		{
			m_items.Add(item);
		}

        public void RemoveAll(GameObject obj)
        {
            // Also drops every item with zero or negative chance, whatever its object; Remove
            // below drops only the first match for obj.
            m_items.RemoveAll(item=>item.m_object == obj || item.m_chance <=0);

        }

		public void Remove(GameObject obj)
		{
			int index = m_items.FindIndex( item=>item.m_object == obj);
			if(index>=0)
				m_items.RemoveAt(index);
		}
     

        public void UpdateChances()
        {

            //calculate total chance
            m_totalChance = 0;
            foreach (SpawnItem item in m_items)
            {
                m_totalChance += item.m_chance;
            }

            // An all-zero total is raised to 1 so Random.Range still has a range; the pick then
            // usually runs through to the last item.
            if (m_totalChance <= 0)
                m_totalChance = 1;

        }
    }


    public List<SpawnItem> m_items;
	public MinMaxRange m_numToSpawn = new MinMaxRange(1);
	/// <summary>
	/// Derived by UpdateChances, so any value set in the Inspector is overwritten.
	/// </summary>
	public float m_totalChance;
	public bool m_spawnAll;
	public AudioCue m_soundOnSpawn;


    public int GetNumToSpawn()
    {
        return Mathf.RoundToInt(m_numToSpawn.GetRandom());
    } 

    private GameObject InstaniateGroupInternal(SpawnItem item,Vector3 position, Quaternion rotation, Transform parent)
    {
        if(item ==null || item.m_object == null)
            return null;

        // Casting to Vector2 drops position.z, so the object is spawned at z = 0.
        Vector2 offsetPos =   (Vector2)position +  new Vector2(item.m_offsetX.GetRandom(), item.m_offsetY.GetRandom());
        GameObject inst = ExtentionsMethodsPool.SpawnBegin(item.m_object, offsetPos, rotation);
        
        if(inst != null)
        {
            // Angle, scale and parent are all set after SpawnBegin and before SpawnFinalize; scale
            // replaces the prefab's own, with z fixed at 1.
            inst.transform.eulerAngles = inst.transform.eulerAngles + Vector3.forward *  item.m_angle.GetRandom();
            inst.transform.localScale = new Vector3(item.m_scaleX.GetRandom(),item.m_scaleY.GetRandom(),1);

            if( parent)
                    inst.transform.parent = parent;
            ExtentionsMethodsPool.SpawnFinalize(inst);
        }

        return inst;
    }//end InstaniateGroupInternal


    public GameObject InstantiateGroup(Vector3 position, Quaternion rotation, Transform parent)
    {
        UpdateChances();

        GameObject inst = null;
        // A container is used only when more than one object may come out: spawnAll with two or
        // more items, or a count above 1. Otherwise the single spawned object itself is returned.
        if (((m_spawnAll)&&(m_items.Count >1) ) || ((!m_spawnAll)&&((int)m_numToSpawn>1)))
        {
            //spawn children within a container to allow sub spawn groups
            inst = ExtentionsMethodsPool.Spawn(Singleton<Constants>.Get.m_spawnGroupContainer, position, rotation, parent);
        }

        // Plays only if a SystemAudio instance already exists; GetValid never creates one the way
        // Get would.
        if (m_soundOnSpawn && SingletonAuto<SystemAudio>.GetValid())
            m_soundOnSpawn.Play();

        if(m_spawnAll)
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                SpawnItem item = m_items[i];
                // With no container, the return inside the loop ends it after the first item, so
                // exactly one object is spawned.
                GameObject go = InstaniateGroupInternal(item, position, rotation, inst!=null ? inst.transform : null);

                //return first spawned if no container
                if(inst == null)
                    return go;
            }
        }
        else
        {
            // Read after UpdateChances has called Randomise on m_numToSpawn; InstantiateObjects
            // instead rounds GetRandom().
            int numSpawn = (int)m_numToSpawn;
            for(int i=0; i<numSpawn; i++)
            {
                SpawnItem item = GetSpawnItemInternal();
                GameObject go = InstaniateGroupInternal(item, position, rotation, inst!=null ? inst.transform : null);

                //return first spawned if no container
                if(inst == null)
                    return go;
            }
        }
        return inst;

    }//end InstantiateGroup

    public int Count {get{return m_items.Count;}}



    /// <summary>
    /// GetSpawnItemInternal reads m_totalChance without refreshing it, so every pick and spawn path
    /// calls this first. A null m_items leaves the total at 0.
    /// </summary>
    public void UpdateChances()
    {
        //calculate total chance
        m_numToSpawn.Randomise();
        m_totalChance = 0;
        if (m_items == null)
            return;

        foreach (SpawnItem item in m_items)
        {
            m_totalChance += item.m_chance;
        }

        if (m_totalChance <= 0)
            m_totalChance = 1;
    }

    public GameObject GetObject()
    {

        UpdateChances();

        // With chances 30 and 70 the total is 100; r = 45 passes the first item (running sum 30)
        // and stops at the second (sum 100). An empty list leaves item null, so the method returns
        // null.
        float r = UnityEngine.Random.Range(0.0f, m_totalChance);
        float chanceRange = 0;

        SpawnItem item = null;
        for (int i = 0; i < m_items.Count; i++)
        {
            item = m_items[i];
            chanceRange += item.m_chance;
            if (r <= chanceRange)
                break;
        }

        if (item != null)
        {
            // A chosen prefab that holds a SpawnGroup is resolved recursively, so a non-null
            // result is a prefab with no SpawnGroup component.
            SpawnGroup group = item.m_object.GetComponent<SpawnGroup>();
            if (group != null)
                return group.GetObject();
            else
                return item.m_object;
        }

        return null;
    }//end GetObject


    public SpawnItem GetSpawnItem()
    {
        UpdateChances();

        return GetSpawnItemInternal();
    }//end GetSpawnItem

    /// <summary>
    /// Flattens nested groups: every spawned leaf object goes into one list, and no container or
    /// parent is used.
    /// </summary>
    public GameObject[] InstantiateObjects(Vector3 position, Quaternion rotation)
    {
        List<GameObject> objects = new List<GameObject>();

        InstantiateObjectsInternal(position, rotation, ref objects);

        return objects.ToArray();
    }//end InstantiateObjects



    public SpawnGroupList CopyToSpawnGroupList()
    {
        return new SpawnGroupList(m_items);
    }


    private void InstantiateObjectsInternal(Vector3 position, Quaternion rotation, ref List<GameObject> objects)
    {
        UpdateChances();
        if(m_spawnAll)
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                SpawnItem item = m_items[i];
                InstantiateItemInternal(item, position, rotation, ref objects);
            }
        }
        else
        {
            int numSpawn = Mathf.RoundToInt(m_numToSpawn.GetRandom());
            for(int i=0; i<numSpawn; i++)
            {
                SpawnItem item = GetSpawnItemInternal();
                InstantiateItemInternal(item, position, rotation, ref objects);
            }
        }
    }//end InstantiateObjectsInternal
   
    private void InstantiateItemInternal(SpawnItem item, Vector3 position, Quaternion rotation,  ref List<GameObject> objects)
    {
        if (item == null)
            return;

        SpawnGroup group = item.m_object.GetComponent<SpawnGroup>();
        if (group != null)
        {
            // For a nested group, this item's offset and angle shift the origin passed down, and
            // the nested items add their own; its scale ranges go unused on this path.
            Vector2 offsetPos = (Vector2)position + new Vector2(item.m_offsetX.GetRandom(), item.m_offsetY.GetRandom());
            Quaternion offsetRotation = Quaternion.Euler(rotation.eulerAngles + Vector3.forward * item.m_angle.GetRandom());
            group.InstantiateObjectsInternal(offsetPos, offsetRotation, ref objects);

        }
        else
        {
            Vector2 offsetPos = (Vector2)position + new Vector2(item.m_offsetX.GetRandom(), item.m_offsetY.GetRandom());
            // Unlike InstaniateGroupInternal, this spawn passes position.z through WithZ.
            GameObject inst = ExtentionsMethodsPool.Spawn(item.m_object, offsetPos.WithZ(position.z), rotation);
            
			inst.transform.eulerAngles = inst.transform.eulerAngles + Vector3.forward *  item.m_angle.GetRandom();
            inst.transform.localScale = new Vector3(item.m_scaleX.GetRandom(),item.m_scaleY.GetRandom(),1);

            objects.Add(inst);
        }

    }//end InstantiateItemInternal

    /// <summary>
    /// Parents the result to this object's parent, so it becomes a sibling of the spawner rather
    /// than its child.
    /// </summary>
    private void SpawnInternal(SpawnItem item)
    {
        Vector2 offsetPos = (Vector2)transform.position + new Vector2(item.m_offsetX.GetRandom(), item.m_offsetY.GetRandom());
        GameObject inst = ExtentionsMethodsPool.SpawnBegin(item.m_object, offsetPos, transform.rotation);

        inst.transform.eulerAngles = inst.transform.eulerAngles + Vector3.forward *  item.m_angle.GetRandom();
        inst.transform.localScale = new Vector3(item.m_scaleX.GetRandom(),item.m_scaleY.GetRandom(),1);
        
        inst.transform.parent = transform.parent;
        ExtentionsMethodsPool.SpawnFinalize(inst);
    }//end SpawnInternal


    private SpawnItem GetSpawnItemInternal()
    {
        float r = UnityEngine.Random.Range(0.0f, m_totalChance);
        float chanceRange = 0;

        SpawnItem item = null;
        for (int i = 0; i < m_items.Count; i++)
        {
            item = m_items[i];
            chanceRange += item.m_chance;
            if (r <= chanceRange)
                break;
        }

        return item;
    }



    /// <summary>
    /// Spawns around this object's own transform when the component starts, picking by the same
    /// all-or-count rule as InstantiateGroup.
    /// </summary>
    void Start () 
    {
        UpdateChances();

        if (m_spawnAll)
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                SpawnItem item = m_items[i];
                SpawnInternal(item);
            }
        }
        else
        {
            int numSpawn = (int)m_numToSpawn;
            for (int i = 0; i < numSpawn; i++)
            {
                SpawnItem item = GetSpawnItemInternal();
                if (item != null)
                {
                    SpawnInternal(item);
                }
            }
        }
	
	}//end Start
	

    void Update () 
    {
         // If spawnAll is unset and m_numToSpawn is zero, this object is never despawned here.
         // Otherwise it goes back to the pool as soon as it has no child transforms.
         if( m_spawnAll || (!m_numToSpawn.IsZero()))
         {
             if(transform.childCount==0)
             {
                 ExtentionsMethodsPool.Despawn(gameObject);
             }
         }
	
	}//end Update


	

	
}//end SpawnGroup
