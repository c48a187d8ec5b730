using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class enable_trail_after_n_sec : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
