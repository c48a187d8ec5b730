/*
 * Scripts a level's power sequence. Two socket receivers each shake the scene and play a power-on
 * sound; the first also lights Lights1 one by one, and relays chain those events into door
 * unlocking. When Lights2_AllEnabled fires, Phase2_Start arms a trigger whose entry opens a door.
 * After staged delays it then cuts the lights, locks the doors and finally sends a ZombieEncounter
 * event to the flow graph on this object.
 */
using System.Collections.Generic;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using Pathfinding;
using Sigtrap.Relays;
using TMPro;
using UniRx;
using UnityEngine;

public class level2_script : TalriRia_base
{
    public PPRHD_SocketReciever Reciever1;
    public PPRHD_SocketReciever Reciever2;
    
    public List<PPRHD_Door> Doors1;
    public List<GameObject> Lights1;
    public Relay Lights1_AllEnabled = new();
    
    public List<PPRHD_Door> Doors2;
    public List<GameObject> Lights2;
    public Relay Lights2_AllEnabled = new();
    
    public TextMeshPro NoPowerSign;
    public Light NoPowerLight;
    
    public MELDEVO_Trigger PlayerGotPistolAndOut;
    
    public PPRHD_Door afterDoor;

    public List<PPRHD_Door> allDoors;
    public List<GameObject> LightsAdd;

    public Transform ExplosionPoint1;
    public GameObject Door1;
    public PPRHD_AI_Spawner Spawner1;
    public GameObject Door2;
    public PPRHD_AI_Spawner Spawner2;
    public List< GameObject> Doors34;
    public List<PPRHD_AI_Spawner> Spawner34;
    public List<GameObject> Other3Doors;
    public PPRHD_Door FinalDoor;

    Relay<int> actionCount = new Relay<int>();
	protected override void OnLevelStart()
	{
        
        base.OnLevelStart();
		// AddOnce listeners run on the first dispatch only, so a repeated socket event does not
		// replay the sequence.
		Reciever1.OnSocketReceived.AddOnce(() =>
		{
            LS_Shake();
            GameSounds.Instance.PlayOneShot("event:/SFX/PROTOTYPE/Level/PowerOn");
            LS_Delay(1,()=>EnableLights1());
        });
        
        // This is registered before the lights can finish. Lights1_AllEnabled is the relay handed
        // to the one-by-one activation in EnableLights1.
        Lights1_AllEnabled.AddOnce(() =>
        {
           LS_Delay(1,()=>{ UnlockDoors(Doors1); });
        });
        
        Reciever2.OnSocketReceived.AddOnce(() =>
        {
            LS_Shake();
            GameSounds.Instance.PlayOneShot("event:/SFX/PROTOTYPE/Level/PowerOn");
        });
        
        // Phase 2 starts only from this listener, on the first dispatch of Lights2_AllEnabled.
        Lights2_AllEnabled.AddOnce(() =>
        {
          UnlockDoors(Doors2);
          NoPowerSign.text = "مفتوح";
          NoPowerLight.color = Color.green;
          Phase2_Start();
        });
    }
    
    void ForceOpenDoors(List<PPRHD_Door> doors)
    {
       LS_Shake();
        foreach (var door in doors)
        {
            // The five flags go unchanged to DoorOpen. Other calls in this class use different
            // patterns, so compare them before editing one.
            door.DoorOpen(true, true, false, false, true);
        }
    }
    
    void UnlockDoors(List<PPRHD_Door> doors)
    {
        foreach (var door in doors)
        {
            door.SetUsable(true);
        }
    }
    
    void EnableLights1()
    {
        // The final argument, Lights1_AllEnabled, is what links the lights to the door unlock
        // registered in OnLevelStart.
        LS_ActivateObjectsOneByOneWithDelay(true, Lights1, .2f,  .5f,null,Lights1_AllEnabled);
    }

    private void Phase2_Start()
    {
        // The trigger is enabled here so that it can fire once Phase 2 begins.
        PlayerGotPistolAndOut.gameObject.SetActive(true);
        
        LS_OnPlayerEnterTrigger(PlayerGotPistolAndOut,true,() =>
        {
            afterDoor.DoorOpen(false, false, true, false, true);
            
            // Each later stage is scheduled only inside the previous callback, so the delay
            // arguments add up: 5, then 10, then 3, making 18 after trigger entry.
            LS_Delay(5, () =>
            {
                NoPowerSign.text = "لا طاقة";
                LS_Shake();
                NoPowerLight.gameObject.SetActive(false);
                
                foreach (var light in Lights1)
                {
                    light.SetActive(false);
                }
                
                foreach (var light in Lights2)
                {
                    light.SetActive(false);
                }
                
                foreach (var light in LightsAdd)
                {
                    light.SetActive(false);
                }
                
                // Unlike UnlockDoors, this revokes usability on every door in allDoors, not just
                // on one group.
                foreach (var door in allDoors)
                {
                    door.SetUsable(false);
                    door.DoorOpen(false, true, false, false, true);
                }
                
                LS_Delay(10, () =>
                {
                    NoPowerSign.text = "??????";
                    NoPowerLight.gameObject.SetActive(true);
                    NoPowerLight.color = Color.red;
                    
                LS_Shake();
                    LS_Delay(3,()=>
                    {
                        // This relies on a FlowScriptController component on the same GameObject,
                        // and the event name must match the one the flow graph listens for.
                        GetComponent<FlowScriptController>()
                            .SendEvent("ZombieEncounter"); 
                    });
                });
            });
        });
    }

}
