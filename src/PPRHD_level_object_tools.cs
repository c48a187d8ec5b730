using DALDELOR.Scripts.ToolsEngine;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class PPRHD_level_object_base : MonoBehaviour
{
    public string PPRHD_level_object_tag;
}

public static class PPRHD_level_object_tools
{
    
    public static int tags_font_size = 2;
    public static Color tags_color = Color.white;
}
