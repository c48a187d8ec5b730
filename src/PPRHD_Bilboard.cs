using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class PPRHD_Bilboard : MonoBehaviour {
    private Transform camTransform;
    private Quaternion originalRotation;
    // Start is called before the first frame update
    void Start()
    {
        camTransform = Singleton<PPRHD_player_camera>.Instance.transform;

        originalRotation = transform.rotation;
    }

  // Update is called once per frame
  void Update()
  {
        // Camera rotation composed with the start rotation keeps the authored offset while facing
        // the camera.
        transform.rotation = camTransform.rotation * originalRotation;

  }
}
