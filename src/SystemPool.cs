/// <summary>
/// Keeps per-prefab lists of reusable GameObject instances, so spawning a pooled prefab reactivates
/// an inactive copy instead of instantiating, while prefabs without a pool are instantiated plainly
/// and destroyed on despawn. Every Spawn overload goes through SpawnInternal, which picks or
/// creates an instance, records the instance→prefab pair that DespawnInternal later uses to decide
/// between recycling and destroying, and sends the PreSpawn/OnSpawn/Recycle messages. SpawnBegin
/// defers those messages by queuing the instance in m_objectsToFinalize until SpawnFinalize; the
/// queue count is reset in LateUpdate, so finalizing must happen earlier in the same frame. On
/// every scene load all instances are destroyed and the bookkeeping is cleared, and in game scenes
/// the pools listed in m_poolData are rebuilt by coroutine. The extension class forwards to the
/// same static API.
/// </summary>
public class SystemPool : Singleton<SystemPool>
{
	[System.Serializable]
	public class PoolData
	{
		public UnityEngine.GameObject m_prefab;
		/// <summary>
		/// Number of inactive instances created ahead of use. Zero still registers the prefab as
		/// pooled, so its spawns grow the pool instead of taking the unpooled path.
		/// </summary>
		public System.Int32 m_preallocate;
	}
	/// <summary>
	/// Links a live spawned instance to its prefab. An entry whose m_instance is null is a free
	/// slot that AddInstancePrefabPair reuses.
	/// </summary>
	private class InstancePrefabPair
	{
		public UnityEngine.GameObject m_prefab;
		public UnityEngine.GameObject m_instance;
	}
	private class InstanceData
	{
		public UnityEngine.GameObject m_object;
		/// <summary>
		/// True while the instance waits for SpawnFinalize. SpawnInternal's reuse search skips it
		/// until SpawnFinalizeInternal clears the flag.
		/// </summary>
		public bool m_activating;
		/// <summary>
		/// False for preallocated and freshly instantiated copies. Together with whether the copy
		/// is new, it selects which messages SpawnInternal sends.
		/// </summary>
		public bool m_everSpawned;
		// If set to true, we only ensure that the object has PreSpawn called as the final call - but not OnSpawn.
		public bool m_callPreSpawnOnly;
	}
	private static readonly System.Boolean DBG_PRINT_UNPOOLED = false;
	[UnityEngine.SerializeField]
	public System.Collections.Generic.List<PoolData> m_poolData;
	/// <summary>
	/// Presence of a key marks the prefab as pooled. A missing key sends spawns down the plain
	/// Instantiate path.
	/// </summary>
	private System.Collections.Generic.Dictionary<UnityEngine.GameObject,System.Collections.Generic.List<InstanceData>> m_pools = new System.Collections.Generic.Dictionary<UnityEngine.GameObject,System.Collections.Generic.List<InstanceData>>();
	private System.Collections.Generic.List<InstancePrefabPair> m_instancePrefabPairs = new System.Collections.Generic.List<InstancePrefabPair>(100);
	/// <summary>
	/// Number of leading entries in m_objectsToFinalize that are valid this frame. Entries beyond
	/// it are stale and are overwritten rather than removed, so the list is not reallocated.
	/// </summary>
	private System.Int32 m_objectsToFinalizeCount;
	private System.Collections.Generic.List<InstanceData> m_objectsToFinalize = new System.Collections.Generic.List<InstanceData>(30);
	private static readonly System.String MSG_RECYCLE = "Recycle";
	private static readonly System.String MSG_PRESPAWN = "PreSpawn";
	private static readonly System.String MSG_ONSPAWN = "OnSpawn";
	/// <summary>
	/// Only created in Start when the debug flag is on and the build is a debug build.
	/// </summary>
	private TimedList<string> m_dbgUnpooledPrefabs;
	private TimedList<string> m_dbgPooledPrefabsUse;
	/// <summary>
	/// Despawned and preallocated instances are parented here. Because this object survives loads,
	/// they stay alive until OnGameLevelDeload destroys its children.
	/// </summary>
	private UnityEngine.Transform m_transform;

	public SystemPool()
	{
	}

	/// <summary>
	/// Destroys every spawned instance still recorded in a pair, then every child of the pool
	/// object, meaning idle pooled copies, and finally clears all bookkeeping.
	/// </summary>
	public static void OnGameLevelDeload()
	{
		if (!GetValid())
		{
			return;
		}
		for (int i = 0; i < m_instance.m_instancePrefabPairs.Count; i++)
		{
			InstancePrefabPair pair = m_instance.m_instancePrefabPairs[i];
			if (pair != null && pair.m_instance != null)
			{
				UnityEngine.Object.DestroyImmediate(pair.m_instance);
			}
		}
		// DestroyImmediate is required here: Destroy would be deferred, childCount would never
		// drop, and the loop would not end.
		while (m_instance.transform.childCount > 0)
		{
			UnityEngine.Object.DestroyImmediate(m_instance.transform.GetChild(0).gameObject);
		}
		m_instance.m_objectsToFinalize.Clear();
		m_instance.m_objectsToFinalizeCount = 0;
		m_instance.m_pools.Clear();
		m_instance.m_instancePrefabPairs.Clear();
		if (DBG_PRINT_UNPOOLED && UnityEngine.Debug.isDebugBuild)
		{
			System.Text.StringBuilder unpooled = new System.Text.StringBuilder();
			unpooled.AppendLine("Unpooled prefabs:");
			foreach (TimedList<string>.TimedListItem item in m_instance.m_dbgUnpooledPrefabs.GetList())
			{
				unpooled.AppendFormat("   {0:0000} {1}\n", item.m_TimeRemaining, item.m_Source);
			}
			UnityEngine.Debug.Log(unpooled.ToString());
			System.Text.StringBuilder pooledUse = new System.Text.StringBuilder();
			pooledUse.AppendLine("Pooled prefabs instances needed");
			foreach (TimedList<string>.TimedListItem item in m_instance.m_dbgPooledPrefabsUse.GetList())
			{
				pooledUse.AppendFormat("   {0:0000} {1}\n", item.m_TimeRemaining, item.m_Source);
			}
			UnityEngine.Debug.Log(pooledUse.ToString());
		}
	}

	/// <summary>
	/// Every static entry point logs an error and returns null before the singleton exists.
	/// Overloads without a position take the prefab's own position and rotation.
	/// </summary>
	public static UnityEngine.GameObject Spawn(UnityEngine.GameObject prefab)
	{
		if (m_instance == null)
		{
			UnityEngine.Debug.LogError("Tried to spawn before SystemPool is created");
			return null;
		}
		UnityEngine.Transform prefabTransform = prefab.transform;
		return m_instance.SpawnInternal(prefab, prefabTransform.position, prefabTransform.rotation, null, false);
	}

	public static UnityEngine.GameObject Spawn(UnityEngine.GameObject prefab, UnityEngine.Transform parent)
	{
		if (m_instance == null)
		{
			UnityEngine.Debug.LogError("Tried to spawn before SystemPool is created");
			return null;
		}
		UnityEngine.Transform prefabTransform = prefab.transform;
		return m_instance.SpawnInternal(prefab, prefabTransform.position, prefabTransform.rotation, parent, false);
	}

	public static UnityEngine.GameObject Spawn(UnityEngine.GameObject prefab, UnityEngine.Vector3 position)
	{
		if (m_instance == null)
		{
			UnityEngine.Debug.LogError("Tried to spawn before SystemPool is created");
			return null;
		}
		return m_instance.SpawnInternal(prefab, position, UnityEngine.Quaternion.identity, null, false);
	}

	public static UnityEngine.GameObject Spawn(UnityEngine.GameObject prefab, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
	{
		if (m_instance == null)
		{
			UnityEngine.Debug.LogError("Tried to spawn before SystemPool is created");
			return null;
		}
		return m_instance.SpawnInternal(prefab, position, rotation, null, false);
	}

	public static UnityEngine.GameObject Spawn(UnityEngine.GameObject prefab, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, UnityEngine.Transform parent)
	{
		if (m_instance == null)
		{
			UnityEngine.Debug.LogError("Tried to spawn before SystemPool is created");
			return null;
		}
		return m_instance.SpawnInternal(prefab, position, rotation, parent, false);
	}

	/// <summary>
	/// Same as Spawn, but messages for an already-used instance are held back until SpawnFinalize
	/// is called with the returned object.
	/// </summary>
	public static UnityEngine.GameObject SpawnBegin(UnityEngine.GameObject prefab)
	{
		if (m_instance == null)
		{
			UnityEngine.Debug.LogError("Tried to spawn before SystemPool is created");
			return null;
		}
		return m_instance.SpawnInternal(prefab, prefab.transform.position, prefab.transform.rotation, null, true);
	}

	public static UnityEngine.GameObject SpawnBegin(UnityEngine.GameObject prefab, UnityEngine.Vector3 position)
	{
		if (m_instance == null)
		{
			UnityEngine.Debug.LogError("Tried to spawn before SystemPool is created");
			return null;
		}
		return m_instance.SpawnInternal(prefab, position, UnityEngine.Quaternion.identity, null, true);
	}

	public static UnityEngine.GameObject SpawnBegin(UnityEngine.GameObject prefab, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
	{
		if (m_instance == null)
		{
			UnityEngine.Debug.LogError("Tried to spawn before SystemPool is created");
			return null;
		}
		return m_instance.SpawnInternal(prefab, position, rotation, null, true);
	}

	public static void SpawnFinalize(UnityEngine.GameObject instance)
	{
		if (m_instance == null)
		{
			UnityEngine.Debug.LogError("Tried to spawnfinalize before SystemPool is created");
			return;
		}
		m_instance.SpawnFinalizeInternal(instance);
	}

	/// <summary>
	/// Without a pool there is no bookkeeping, so the object is simply destroyed.
	/// </summary>
	public static void Despawn(UnityEngine.GameObject instance)
	{
		if (m_instance == null)
		{
			UnityEngine.Object.Destroy(instance);
		}
		else
		{
			m_instance.DespawnInternal(instance);
		}
	}

	/// <summary>
	/// DontDestroyOnLoad keeps the pool object, and every instance parented under it, alive across
	/// scene loads.
	/// </summary>
	private void Awake()
	{
		SetSingleton();
		UnityEngine.Object.DontDestroyOnLoad(this);
		m_transform = transform;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
	}

	private void Start()
	{
		if (DBG_PRINT_UNPOOLED && UnityEngine.Debug.isDebugBuild)
		{
			m_dbgUnpooledPrefabs = new TimedList<string>();
			m_dbgPooledPrefabsUse = new TimedList<string>();
		}
	}

	/// <summary>
	/// StopAllCoroutines halts a pool build from the previous scene, so it cannot keep adding into
	/// a cleared dictionary. The clears are repeated because OnGameLevelDeload returns early when
	/// GetValid() fails.
	/// </summary>
	private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
	{
		StopAllCoroutines();
		OnGameLevelDeload();
		m_instance.m_objectsToFinalize.Clear();
		m_instance.m_objectsToFinalizeCount = 0;
		m_instance.m_pools.Clear();
		m_instance.m_instancePrefabPairs.Clear();
		if (DBG_PRINT_UNPOOLED && UnityEngine.Debug.isDebugBuild)
		{
			if (m_dbgUnpooledPrefabs != null)
			{
				m_dbgUnpooledPrefabs.Clear();
			}
			if (m_dbgPooledPrefabsUse != null)
			{
				m_dbgPooledPrefabsUse.Clear();
			}
		}
		// Outside game scenes m_pools stays empty, so every spawn takes the unpooled path.
		if (SystemMain.GetIsGameScene())
		{
			StartCoroutine(m_instance.CoroutineCreatePools());
		}
	}

	/// <summary>
	/// Invalidates the whole finalize queue each frame. A SpawnFinalize arriving after this point
	/// finds nothing.
	/// </summary>
	private void LateUpdate()
	{
		m_objectsToFinalizeCount = 0;
	}

	/// <summary>
	/// Resolves a spawn in three stages. First, a prefab carrying SpawnGroup components bypasses
	/// the pool entirely. Next, an unpooled prefab is instantiated. Otherwise a pooled instance is
	/// reused or created, then positioned, parented, registered and messaged.
	/// </summary>
	private UnityEngine.GameObject SpawnInternal(UnityEngine.GameObject prefab, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, UnityEngine.Transform parent, System.Boolean waitForSpawnFinalize)
	{
		if (prefab == null)
		{
			return null;
		}
		// GetComponents returns an empty array when there are none, which skips the loop. With
		// three groups, groups 0 and 1 instantiate, and group 2's result is returned.
		SpawnGroup[] groups = prefab.GetComponents<SpawnGroup>();
		if (groups != null)
		{
			int groupCount = groups.Length;
			for (int i = 0; i < groupCount; i++)
			{
				if (i < groupCount - 1)
				{
					groups[i].InstantiateGroup(position, rotation, parent);
				}
				else
				{
					return groups[i].InstantiateGroup(position, rotation, parent);
				}
			}
		}
		System.Collections.Generic.List<InstanceData> pool = null;
		// Unpooled objects get no instance→prefab pair, so DespawnInternal destroys them rather
		// than recycling them.
		if (!m_pools.TryGetValue(prefab, out pool))
		{
			if (DBG_PRINT_UNPOOLED && UnityEngine.Debug.isDebugBuild)
			{
				m_dbgUnpooledPrefabs.AddAdditive(prefab.name, 1f);
			}
			UnityEngine.GameObject unpooled = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(prefab, position, rotation);
			if (parent != null)
			{
				unpooled.transform.SetParent(parent, true);
			}
			return unpooled;
		}
		// A reusable entry is the first one whose object still exists, is inactive, and is not
		// waiting to be finalized.
		InstanceData instanceData = pool.Find(listInstance => listInstance.m_object != null && !listInstance.m_activating && !listInstance.m_object.activeSelf);
		bool isNew = instanceData == null;
		// Pool growth: the new copy comes out of Instantiate already placed and active, so only
		// the reused branch below resets its transform.
		if (isNew)
		{
			instanceData = new InstanceData
			{
				m_object = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(prefab, position, rotation),
				m_everSpawned = false,
				m_activating = false
			};
			pool.Add(instanceData);
		}
		if (instanceData != null && instanceData.m_object != null)
		{
			UnityEngine.Transform instanceTransform = instanceData.m_object.transform;
			if (isNew)
			{
				if (DBG_PRINT_UNPOOLED && UnityEngine.Debug.isDebugBuild)
				{
					m_dbgPooledPrefabsUse.AddAdditive(prefab.name, 1f);
				}
			}
			else
			{
				// Parent is cleared first, so position and rotation are applied in world space.
				// Scale is restored from the prefab in case it changed while the copy was in use.
				instanceTransform.parent = null;
				instanceTransform.localScale = prefab.transform.localScale;
				instanceTransform.position = position;
				instanceTransform.rotation = rotation;
				instanceData.m_object.SetActive(true);
			}
			if (parent != null)
			{
				// Setting Transform.parent keeps the world position just applied.
				instanceTransform.parent = parent;
			}
			AddInstancePrefabPair(instanceData.m_object, prefab);
			// Message table: a previously spawned copy gets PreSpawn and OnSpawn, either now or at
			// finalize. A preallocated copy on first use gets Recycle, then only PreSpawn. A newly
			// instantiated copy gets no message, so SpawnFinalize finds nothing queued for it.
			if (instanceData.m_everSpawned)
			{
				if (waitForSpawnFinalize)
				{
					AddObjectToFinalize(instanceData);
				}
				else
				{
					instanceData.m_object.SendMessage(MSG_PRESPAWN, UnityEngine.SendMessageOptions.DontRequireReceiver);
					instanceData.m_object.SendMessage(MSG_ONSPAWN, UnityEngine.SendMessageOptions.DontRequireReceiver);
				}
			}
			else if (!isNew)
			{
				instanceData.m_object.SendMessage(MSG_RECYCLE, prefab, UnityEngine.SendMessageOptions.DontRequireReceiver);
				if (waitForSpawnFinalize)
				{
					instanceData.m_callPreSpawnOnly = true;
					AddObjectToFinalize(instanceData);
				}
				else
				{
					instanceData.m_object.SendMessage(MSG_PRESPAWN, UnityEngine.SendMessageOptions.DontRequireReceiver);
				}
			}
			// Set after the messages, so the branch above sees the state before this spawn.
			instanceData.m_everSpawned = true;
		}
		else
		{
			UnityEngine.Debug.LogError("Failed to spawn from prefab" + prefab.name);
		}
		return instanceData == null ? null : instanceData.m_object;
	}

	/// <summary>
	/// Searches only the first m_objectsToFinalizeCount entries. An unknown or already finalized
	/// instance does nothing. The matched slot is nulled but the count is not lowered, so the slot
	/// is reused only after the LateUpdate reset.
	/// </summary>
	private void SpawnFinalizeInternal(UnityEngine.GameObject instance)
	{
		for (int i = 0; i < m_objectsToFinalizeCount; i++)
		{
			InstanceData instanceData = m_objectsToFinalize[i];
			if (instanceData != null && instanceData.m_object == instance)
			{
				instanceData.m_object.SendMessage(MSG_PRESPAWN, UnityEngine.SendMessageOptions.DontRequireReceiver);
				if (!instanceData.m_callPreSpawnOnly)
				{
					instanceData.m_object.SendMessage(MSG_ONSPAWN, UnityEngine.SendMessageOptions.DontRequireReceiver);
				}
				instanceData.m_activating = false;
				instanceData.m_callPreSpawnOnly = false;
				m_objectsToFinalize[i] = null;
				return;
			}
		}
	}

	/// <summary>
	/// Recorded instances are recycled: they get a Recycle message, are deactivated and are moved
	/// under the pool object, with their children left untouched. Unrecorded ones have each child
	/// despawned first, then are destroyed.
	/// </summary>
	private void DespawnInternal(UnityEngine.GameObject instance)
	{
		if (instance == null)
		{
			return;
		}
		UnityEngine.GameObject prefab = m_instance.RemoveInstancePrefabPair(instance);
		UnityEngine.Transform instanceTransform = instance.transform;
		if (prefab == null)
		{
			// Iterates backwards because a recycled child is reparented under the pool, which
			// removes it from this transform and shifts the indices of later children.
			for (int i = instanceTransform.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Transform child = instanceTransform.GetChild(i);
				if (child && child.gameObject)
				{
					DespawnInternal(child.gameObject);
				}
			}
			if (instance != null)
			{
				UnityEngine.Object.Destroy(instance);
			}
		}
		else
		{
			instance.SendMessage(MSG_RECYCLE, prefab, UnityEngine.SendMessageOptions.DontRequireReceiver);
			instance.SetActive(false);
			instanceTransform.parent = m_transform;
		}
	}

	/// <summary>
	/// Linear lookup of the prefab recorded for a live instance, returning null when there is none.
	/// </summary>
	private UnityEngine.GameObject GetInstancePrefab(UnityEngine.GameObject instance)
	{
		int count = m_instancePrefabPairs.Count;
		for (int i = 0; i < count; i++)
		{
			if (instance == m_instancePrefabPairs[i].m_instance)
			{
				return m_instancePrefabPairs[i].m_prefab;
			}
		}
		return null;
	}

	/// <summary>
	/// Fills the first free slot before appending, so the list stays as long as the peak number of
	/// simultaneously live instances.
	/// </summary>
	private void AddInstancePrefabPair(UnityEngine.GameObject instance, UnityEngine.GameObject prefab)
	{
		InstancePrefabPair freePair = m_instancePrefabPairs.Find(listPair => listPair.m_instance == null);
		if (freePair == null)
		{
			m_instancePrefabPairs.Add(new InstancePrefabPair { m_instance = instance, m_prefab = prefab });
		}
		else
		{
			freePair.m_instance = instance;
			freePair.m_prefab = prefab;
		}
	}

	/// <summary>
	/// Only m_instance is cleared, which frees the slot. The stale m_prefab is overwritten on the
	/// slot's next reuse.
	/// </summary>
	private UnityEngine.GameObject RemoveInstancePrefabPair(UnityEngine.GameObject instance)
	{
		int count = m_instancePrefabPairs.Count;
		for (int i = 0; i < count; i++)
		{
			if (instance == m_instancePrefabPairs[i].m_instance)
			{
				UnityEngine.GameObject prefab = m_instancePrefabPairs[i].m_prefab;
				m_instancePrefabPairs[i].m_instance = null;
				return prefab;
			}
		}
		return null;
	}

	/// <summary>
	/// Builds a whole pool in one frame. Dictionary.Add throws if the prefab already has a pool.
	/// </summary>
	private void CreatePool(PoolData data)
	{
		System.Collections.Generic.List<InstanceData> instances = new System.Collections.Generic.List<InstanceData>(data.m_preallocate);
		for (int i = 0; i < data.m_preallocate; i++)
		{
			UnityEngine.GameObject newObj = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(data.m_prefab);
			newObj.SetActive(false);
			newObj.transform.parent = m_transform;
			instances.Add(new InstanceData { m_object = newObj, m_everSpawned = false });
		}
		m_pools.Add(data.m_prefab, instances);
	}

	/// <summary>
	/// Registers the list before filling it, so spawns during the build already count as pooled and
	/// grow the list. One copy is created per frame. A prefab listed twice in m_poolData makes Add
	/// throw.
	/// </summary>
	private System.Collections.IEnumerator CoroutineCreatePool(PoolData data)
	{
		System.Collections.Generic.List<InstanceData> instances = new System.Collections.Generic.List<InstanceData>(data.m_preallocate);
		m_pools.Add(data.m_prefab, instances);
		for (int i = 0; i < data.m_preallocate; i++)
		{
			UnityEngine.GameObject newObj = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(data.m_prefab);
			newObj.SetActive(false);
			newObj.transform.parent = m_transform;
			instances.Add(new InstanceData { m_object = newObj, m_everSpawned = false });
			yield return new UnityEngine.WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Pools are built one after another: each waits for the previous coroutine to finish.
	/// </summary>
	private System.Collections.IEnumerator CoroutineCreatePools()
	{
		foreach (PoolData poolData in m_poolData)
		{
			yield return StartCoroutine(CoroutineCreatePool(poolData));
		}
	}

	/// <summary>
	/// Overwrites a stale slot when one exists, otherwise appends. For example, with three leftover
	/// entries and a count of 0 after LateUpdate, the first SpawnBegin writes index 0 and the count
	/// becomes 1.
	/// </summary>
	private void AddObjectToFinalize(InstanceData instanceData)
	{
		instanceData.m_activating = true;
		if (m_objectsToFinalizeCount < m_objectsToFinalize.Count)
		{
			m_objectsToFinalize[m_objectsToFinalizeCount] = instanceData;
		}
		else
		{
			m_objectsToFinalize.Add(instanceData);
		}
		m_objectsToFinalizeCount++;
	}
}
/// <summary>
/// Extension forms of the static API, so a prefab or instance can be spawned or despawned directly.
/// </summary>
public static class ExtentionsMethodsPool
{
	public static UnityEngine.GameObject Spawn(this UnityEngine.GameObject prefab)
	{
		UnityEngine.Transform prefabTransform = prefab.transform;
		return SystemPool.Spawn(prefab, prefabTransform.position, prefabTransform.rotation);
	}
	public static UnityEngine.GameObject Spawn(this UnityEngine.GameObject prefab, UnityEngine.Transform parent)
	{
		return prefab == null ? null : SystemPool.Spawn(prefab, parent);
	}
	public static UnityEngine.GameObject Spawn(this UnityEngine.GameObject prefab, UnityEngine.Vector3 position)
	{
		return SystemPool.Spawn(prefab, position, UnityEngine.Quaternion.identity);
	}
	public static UnityEngine.GameObject Spawn(this UnityEngine.GameObject prefab, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
	{
		return SystemPool.Spawn(prefab, position, rotation);
	}
	public static UnityEngine.GameObject Spawn(this UnityEngine.GameObject prefab, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, UnityEngine.Transform parent)
	{
		return SystemPool.Spawn(prefab, position, rotation, parent);
	}
	/// <summary>
	/// 2D form: the position gets z = 0, and the angle in degrees turns about the Z axis, so 90
	/// gives a quarter turn counterclockwise. A null prefab returns null before any lookup.
	/// </summary>
	public static UnityEngine.GameObject Spawn(this UnityEngine.GameObject prefab, UnityEngine.Vector2 position, System.Single angle = 0)
	{
		return prefab == null ? null : Spawn(prefab, (UnityEngine.Vector3)position, UnityEngine.Quaternion.Euler(0f, 0f, angle));
	}
	public static UnityEngine.GameObject Spawn(this UnityEngine.GameObject prefab, UnityEngine.Transform parent, UnityEngine.Vector2 position, System.Single angle = 0)
	{
		return prefab == null ? null : Spawn(prefab, (UnityEngine.Vector3)position, UnityEngine.Quaternion.Euler(0f, 0f, angle), parent);
	}
	public static UnityEngine.GameObject SpawnBegin(this UnityEngine.GameObject prefab)
	{
		UnityEngine.Transform prefabTransform = prefab.transform;
		return SystemPool.SpawnBegin(prefab, prefabTransform.position, prefabTransform.rotation);
	}
	public static UnityEngine.GameObject SpawnBegin(this UnityEngine.GameObject prefab, UnityEngine.Vector3 position)
	{
		return SystemPool.SpawnBegin(prefab, position, UnityEngine.Quaternion.identity);
	}
	public static UnityEngine.GameObject SpawnBegin(this UnityEngine.GameObject prefab, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
	{
		return SystemPool.SpawnBegin(prefab, position, rotation);
	}
	/// <summary>
	/// Must be called in the same frame as the matching SpawnBegin, before the pool's LateUpdate.
	/// </summary>
	public static void SpawnFinalize(this UnityEngine.GameObject instance)
	{
		SystemPool.SpawnFinalize(instance);
	}
	/// <summary>
	/// Recycles pooled instances and destroys all others.
	/// </summary>
	public static void Despawn(this UnityEngine.GameObject instance)
	{
		SystemPool.Despawn(instance);
	}
}
