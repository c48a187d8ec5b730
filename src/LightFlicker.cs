/*
 * Randomly changes the intensity of the Light on this same GameObject, which Start looks up once
 * and Update then uses every frame.
 */
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    public float _lightMax;
    public float _lightMin;
    public float _flickerSpeed;
    public float _movingSpeed;
    public float _distance;
    public Vector3 _temp;
    private Light _fireLight;

    // Use this for initialization
    void Start()
    {
        _fireLight = GetComponent<Light>();
    }
   
    // Update is called once per frame
    void Update()
    {
         // _flickerSpeed acts as a per-frame percent chance: with 30, the int roll is 0–99, so
         // about 30 frames in 100 pick a new intensity.
         if (Random.Range(0, 100) < _flickerSpeed)
         {
             _fireLight.intensity = Random.Range(_lightMin, _lightMax);
         }
         _temp.x = _fireLight.transform.position.x;
         _temp.y = _fireLight.transform.position.y;
         _temp.z = _fireLight.transform.position.z;
         _fireLight.transform.position = _temp;
    }
}
