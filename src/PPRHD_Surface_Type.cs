/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;

public class PPRHD_Surface_Type : MonoBehaviour
{
	
}
