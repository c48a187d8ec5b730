/*
 * Swaps two groups of objects for a powered or unpowered look. turn_on_lights shows the power-on
 * group and hides the power-off group, and turn_off_lights does the reverse. turn_off_all_lights
 * hides both groups. A null entry in either list throws when reached.
 */
using System.Collections.Generic;
using UnityEngine;

public class prop_simple_power_light_swithcer : MonoBehaviour
{

    public List<GameObject> lights_power_on = new List<GameObject>();
    public List<GameObject> lights_power_off = new List<GameObject>();

    
    public void turn_off_lights()
    {
        foreach (var light in lights_power_on)
        {
            light.SetActive(false);
        }

        foreach (var light in lights_power_off)
        {
            light.SetActive(true);
        }

        
    }


    public void turn_on_lights()
    {
        foreach (var light in lights_power_on)
        {
            light.SetActive(true);

        }

        foreach (var light in lights_power_off)
        {
            light.SetActive(false);

        }


    }

    /// <summary>
    /// Unlike turn_off_lights, this leaves the power-off group hidden as well, so nothing in either
    /// list stays visible.
    /// </summary>
    public void turn_off_all_lights()
    {
        foreach (var light in lights_power_on)
        {
            light.SetActive(false);

        }

        foreach (var light in lights_power_off)
        {
            light.SetActive(false);

        }


    }
}
