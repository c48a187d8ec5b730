/*
 * Map marker icon that hides both arrows on start and, when KeepInScreenRange is set, clamps the
 * icon 40 pixels inside the screen edges each late update.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapMarkerUIInstance : MonoBehaviour
{
    public Image IconImage;
    public GameObject UpArrow;
    public GameObject DownArrow;
    public CanvasGroup CanvasGroup;
    public bool KeepInScreenRange;

    RectTransform _rectTransform;

    private void Start()
    {
	  UpArrow.SetActive(false);
	  DownArrow.SetActive(false);
    }

    private void LateUpdate()
    {
	  if (!KeepInScreenRange)
		return;

	  if (_rectTransform == null)
		_rectTransform = GetComponent<RectTransform>();
	  
	  Vector3 retPos = _rectTransform.position;
	  // Only IconImage moves, so this object's own position stays unclamped and is re-read each
	  // frame; on a 1920-wide screen, x 2000 becomes 1880.
	  Vector3 pos = new Vector3(Mathf.Clamp(retPos.x, 40, Screen.width - 40), Mathf.Clamp(retPos.y, 40, Screen.height - 40), retPos.z);
	  IconImage.rectTransform.position = pos;
    }
}
