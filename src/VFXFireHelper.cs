/*
 * Drives a fire VisualEffect and its child Light: each frame it forwards the static GlobalWind
 * values into the effect, sets light intensity from the effect's properties and bobs the light
 * along local Z, while a coroutine sends Crackle events at random intervals.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class VFXFireHelper : MonoBehaviour
{  
    private VisualEffect _primaryFire;
    private float _lightIntensity = 500;
    private int _steps;
    private float _flickerSpeed = 40;
    private float _lightMax;
    private float _movingSpeed = 0.5f;
    private float _distance;
    private float _distanceRange = 0.2f;
    private Vector3 _temp;
    public  Light _fireLight;
    // Use this for initialization
    void Awake()
    {             
        _primaryFire = GetComponent<VisualEffect>();
        _fireLight = GetComponentInChildren<Light>();
        _temp.x= _fireLight.transform.localPosition.x;
        _temp.y = _fireLight.transform.localPosition.y;
        StartCoroutine(Delay());
    }

    // Update is called once per frame
    void Update()
    {
        _primaryFire.SetVector3("Global Wind Direction", GlobalWind._globalWindDirection);
        _primaryFire.SetVector2("Global Wind Strength Min Max", GlobalWind._globalWindStrength);
        _primaryFire.SetFloat("Global Wind Friction", GlobalWind._globalWindFriction);
        _fireLight = GetComponentInChildren<Light>();
        if (_primaryFire.GetBool("Enable Lights"))
        {
            _fireLight.intensity = 500;
            // Chance per frame is 40 × Flicker Speed percent: with Flicker Speed 0.5, about 20
            // frames in 100 get a random intensity between about 333 and 500, and the rest stay at
            // 500.
            if (Random.Range(0, 100) < _flickerSpeed * _primaryFire.GetFloat("Flicker Speed"))
            {
              
                _fireLight.intensity = Random.Range(_lightIntensity, _lightIntensity / 1.5f);
            }
        }
        if (!_primaryFire.GetBool("Enable Lights"))
        {
            _fireLight.intensity = 0;
        }
        _temp.y = 0.1f;
        // PingPong swings z between 0 and 0.1; at _movingSpeed 0.5 one full swing out and back
        // takes 0.4 seconds.
        _temp.z  = Mathf.PingPong(Time.time * _movingSpeed, 0.1f);
        _temp.x = 0;
       _fireLight.transform.localPosition = _temp;
        // Brightness scales whichever intensity was set above, so a disabled light stays at 0.
        _fireLight.intensity = _fireLight.intensity * _primaryFire.GetFloat("Brightness");
    }
   

        IEnumerator Delay()
    {
        // If the effect has no such property, the loop ends here and no Crackle events are ever
        // sent.
        if (!_primaryFire.HasVector2("Embers Burst Time Interval")) yield break;
        Vector2 _interval = _primaryFire.GetVector2("Embers Burst Time Interval");
        // Waits a random time between the interval's x and y seconds, then fires Crackle and
        // starts a new Delay for the next burst; OnDestroy stops this chain.
        yield return new WaitForSeconds(Random.Range(_interval.x, _interval.y));
        _primaryFire.SendEvent("Crackle");
        StartCoroutine(Delay());
    }

    private void OnDestroy()
    {       
        StopAllCoroutines();
    }
}
