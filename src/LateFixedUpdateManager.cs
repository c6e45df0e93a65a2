/*
 * Raises sigLateFixedUpdate after each physics step, using a coroutine that OnEnable starts and
 * that loops on WaitForFixedUpdate until OnDisable stops it.
 */
using System.Collections;
using UnityEngine;

public class LateFixedUpdateManager : SingletonBehaviour<LateFixedUpdateManager>
{
    public event System.Action sigLateFixedUpdate;

    void OnEnable()
    {
       StartCoroutine(LateFixedUpdate());
    }

	void OnDisable()
	{	    
	    StopAllCoroutines();
	}
	
	IEnumerator LateFixedUpdate()
	{
	    while (true)
	    {
	        yield return new WaitForFixedUpdate();
	        if (sigLateFixedUpdate != null)
	        {
                sigLateFixedUpdate();
	        }
	    }
	}
}
