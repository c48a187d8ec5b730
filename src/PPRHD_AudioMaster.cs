/*
 * An empty singleton marked Obsolete that adds no members.
 */
using System;
using FMODUnity;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.Serialization;

[Obsolete]
public class PPRHD_AudioMaster : Singleton<PPRHD_AudioMaster>
{
}
