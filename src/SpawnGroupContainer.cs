/*
 * Self-clearing parent for grouped spawns. Whenever it is enabled, it starts a loop that, after
 * each Wait.WaitForTime(this, 2), despawns this object if it has no children or none of them is
 * activeSelf. Disabling stops the loop, so a pooled container starts a fresh check each time it is
 * reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpawnGroupContainer : MonoBehaviour {

    void OnEnable()
    {
        StartCoroutine(CoroutineCheckChildren());
    }
	
	void OnDisable () 
    {
        StopAllCoroutines();
	
	}   

    IEnumerator CoroutineCheckChildren()
    {
        while(true)
        {
            yield return Wait.WaitForTime(this, 2);
            if (transform.childCount == 0)
            {
                ExtentionsMethodsPool.Despawn(gameObject);
                yield break;
            }
            else
            {
                bool hasActiveChildren = false;
                for(int i=0; i<transform.childCount;i++)  
                {
                    hasActiveChildren = transform.GetChild(i).gameObject.activeSelf;
                    if(hasActiveChildren)
                        break;
                }
                if(!hasActiveChildren)
                {
                    ExtentionsMethodsPool.Despawn(gameObject);
                    yield break;
                }
            }
        }
    }
}
