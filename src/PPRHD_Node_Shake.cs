/*
 * Flow-graph node that starts camera or player shakes through the PPRHD_player_feedback singleton,
 * in small, mid or big sizes, a continuous timed shake, or a stop. Each shake also plays sfxToPlay
 * at the player body's position unless that string is empty. Output fires as soon as the shake
 * starts. For the timed shake, TDone fires a second time later, after shakeTime seconds.
 */
using ParadoxNotion.Design;
using UnityEngine;

using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Services;
using NodeCanvas.Framework;
using UnityEngine.Video;

using DALDELOR.Scripts.ToolsEngine;

using UnityTimer;

[ColorAttribute("429ef5")]
public class PPRHD_Node_Shake : FlowControlNode
{
    public FlowInput ShakeSmall;
    public FlowInput ShakeMid;
    public FlowInput ShakeBig;
    public FlowInput ShakeTimed;
    
    public FlowOutput Output;
    public FlowOutput TimedShakeDone;
    public ValueInput<float> shakePowerMp;
    public ValueInput<float> shakeTime;
    public ValueInput<string> sfxToPlay;
    
    protected override void RegisterPorts()
    {
        Output = AddFlowOutput("");
        // This local has the same name as the field, and the timer callback below captures the
        // local, not the field.
        var TimedShakeDone = AddFlowOutput("TDone");
        
        // ShakeSmall takes no argument, so shakePowerMp has no effect on this entry.
        ShakeSmall = AddFlowInput("ShakeSmall", flow => { Singleton<PPRHD_player_feedback>.Instance.ShakeSmall(); PlaySfx(); flow.Call(Output); });
        ShakeMid = AddFlowInput("ShakeMid", flow => { Singleton<PPRHD_player_feedback>.Instance.ShakeMid(shakePowerMp.value); PlaySfx(); flow.Call(Output); });
        ShakeBig = AddFlowInput("ShakeBig", flow => { Singleton<PPRHD_player_feedback>.Instance.ShakeBig(shakePowerMp.value); PlaySfx(); flow.Call(Output); });
        ShakeTimed = AddFlowInput("ShakeContTimed", flow =>
        {
            Singleton<PPRHD_player_feedback>.Instance.ContShakeStart(shakePowerMp.value, shakeTime.value);
            PlaySfx();
            flow.Call(Output);
            
            // The UnityTimer is owned by the PPRHD_UI singleton. With the 2.2 s default, TDone
            // fires 2.2 s after Output.
            Timer.Register(
                shakeTime.value,
                () => TimedShakeDone.Call(flow), null, false, false, Singleton<PPRHD_UI>.Instance
            );
        });
        AddFlowInput("Stop Cont Shake", flow=> {Singleton<PPRHD_player_feedback>.Instance.ContShakeStop(); flow.Call(Output);});
        // The value ports are added after the flow handlers. The handlers read these fields only
        // when they are called, so this order works.
        shakePowerMp = AddValueInput<float>("shakePowerMp").SetDefaultAndSerializedValue(1);
        shakeTime = AddValueInput<float>("shakeTime").SetDefaultAndSerializedValue(2.2f);
        sfxToPlay = AddValueInput<string>("sfxToPlay").SetDefaultAndSerializedValue("event:/SFX/PROTOTYPE/Level/HordeSound");
    }

    void PlaySfx()
    {
        // Only an empty string turns the sound off. Any other text is passed to PlayOneShot as an
        // event name.
        if (sfxToPlay.value != "")
        {
            GameSounds.Instance.PlayOneShot(sfxToPlay.value, Singleton<PPRHD_player_locomotion_rb>.Instance.transform.position);
        }
    }
}
