/*
 * Component whose Start and Update methods are empty.
 */
using UnityEngine;

public class PPRHD_destructible_objToHide : MonoBehaviour
{
	void Start()
	{
		
	}

	
	void Update()
	{
		
	}
}
