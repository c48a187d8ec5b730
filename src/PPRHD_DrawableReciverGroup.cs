/*
 * Fires OnAllRecieversOperational when every wire receiver under this object is powered on. Start
 * collects the child receivers and subscribes to their power events. Each power-on adds one to a
 * counter and each power-off takes one away. The event fires whenever the counter reaches the
 * receiver total.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class PPRHD_DrawableReciverGroup : MonoBehaviour
{
    public UnityEvent OnAllRecieversOperational;
    public List<PPRHD_DrawableWireReciever> Recievers;

    private int recieverCount;
    private int recieverCountOperational;
    
    void Start()
    {
        GetAllChildren();
        recieverCount = Recievers.Count;
        foreach (PPRHD_DrawableWireReciever reciever in Recievers)
        {
            reciever.OnPoweredOn.AddListener(CountPowerPlus);
            reciever.OnPoweredOff.AddListener(CountPowerMinus);
        }
    }

    public void GetAllChildren()
    {
        Recievers = GetComponentsInChildren<PPRHD_DrawableWireReciever>().ToList();
    }

    void CountPowerPlus()
    {
        Debug.Log("power plus");
        recieverCountOperational++;
        // With 3 receivers, the third power-on brings the counter to 3 and fires the event. A
        // later power-off followed by a power-on fires it again.
        if(recieverCount == recieverCountOperational)
        {
            OnAllRecieversOperational?.Invoke();
            Debug.Log("ALL RESTORED");
        }
    }
    
    void CountPowerMinus()
    {
        Debug.Log("power minus");
        recieverCountOperational--;
    }
}
