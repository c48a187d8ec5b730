/*
 * Each late frame, moves the object along the line from the player camera by the depth factor and
 * multiplies its scale by the same factor, so it keeps its on-screen size while drawing in front
 * of or behind other geometry. It stops if no camera exists and restores the saved local pose when
 * disabled.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

[DefaultExecutionOrder(10000)]
public class MELDEVO_FPDepthScale : MonoBehaviour
{
    [Tooltip("больше 1 уходит за пушки, меньше 1 выходит перед ними")]
    [SerializeField] private float _depthScale = 1f;
    public float DepthScale => _depthScale;

    private Vector3 _basePosition;
    private Vector3 _baseScale;

    private Vector3 _writtenPosition;
    private Vector3 _writtenScale;
    private bool _written;

    private void OnDisable()
    {
        // Only restores if a frame has been written, so a never-adjusted object keeps its pose.
        if (_written)
        {
            transform.localPosition = _basePosition;
            transform.localScale = _baseScale;
            _written = false;
        }
    }

    private void LateUpdate()
    {
        var camera = Singleton<PPRHD_player_camera>.Instance;
        var cameraTransform = camera != null && camera.Camera != null ? camera.Camera.transform : null;
        if (cameraTransform == null)
        {
            return;
        }

        // A value differing from the last write means something else moved the object, so it
        // becomes the new base; otherwise the base stays and the factor never compounds.
        if (!_written || transform.localPosition != _writtenPosition)
        {
            _basePosition = transform.localPosition;
        }

        if (!_written || transform.localScale != _writtenScale)
        {
            _baseScale = transform.localScale;
        }

        var parent = transform.parent;
        var baseWorldPosition = parent != null ? parent.TransformPoint(_basePosition) : _basePosition;
        // Example: a base 2 m from the camera with factor 1.5 ends 3 m away, at 1.5 times its
        // scale.
        transform.position = cameraTransform.position + (baseWorldPosition - cameraTransform.position) * _depthScale;
        transform.localScale = _baseScale * _depthScale;
        _writtenPosition = transform.localPosition;
        _writtenScale = transform.localScale;
        _written = true;
    }
}
