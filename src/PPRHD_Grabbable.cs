/*
 * Keeps a physics prop recoverable. Start records its spawn position, layer and rigidbodies, and
 * Update puts the body back two units above the start once it falls to a y of -200 or below.
 * RestoreLayer resets the layer saved at Start.
 */
using Extensions;
using UnityEngine;

public class PPRHD_Grabbable : MonoBehaviour
{
    public MELDEVO_Rigidbody PprhdRB => _pprhdRigidbody;

    private MELDEVO_Rigidbody _pprhdRigidbody;
    
    public bool meGrabbed;
    public bool alwaysRotateToPlayer;
    
    private float _impulseThreshold = 100f;
    private int ogLayer;

    private Vector3 _startPosition;
    private Rigidbody _rigidbody;
    
    private void Start()
    {
        _startPosition = transform.position;
        ogLayer = gameObject.layer;
        if (GetComponent<MELDEVO_Rigidbody>())
        {
            _pprhdRigidbody = GetComponent<MELDEVO_Rigidbody>();   
        }
        _rigidbody = GetComponent<Rigidbody>();
    }

    private void Update()
    {
        if (_rigidbody.position.y <= -200f)
        {
            _rigidbody.position = _startPosition.WithY(_startPosition.y + 2f);
        }
        
    }

    public void RestoreLayer()
    {
        gameObject.layer = ogLayer;
    }
}
