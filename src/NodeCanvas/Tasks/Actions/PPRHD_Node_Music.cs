/*
 * Flow node that drives GameMusic. StartMusic sets the region parameter to INTRO and plays the
 * chosen Music. StopMusic and StopMusicForced call Stop and ForceStop. UpdateMusicState pushes the
 * region, intensity and Ambientify inputs. Every entry fires Done right after its calls return.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_Music : FlowControlNode
    {
        public FlowInput StartMusic;
        public FlowInput StopMusic;
        public FlowInput UpdateActionParam;
        public FlowInput UpdateRegionParam;
        public FlowOutput Done;

        public FlowCanvas.ValueInput<Music> Music;

        public FlowCanvas.ValueInput<GameMusic.Region> RegionParam;
        public FlowCanvas.ValueInput<float> IntenceParam;

        protected override void RegisterPorts()
        {
            Music = AddValueInput<Music>("Music");
            RegionParam = AddValueInput<GameMusic.Region>("RegionParam");
            IntenceParam = AddValueInput<float>("IntenceParam");
            var AmbientifyParam = AddValueInput<float>("Ambientify");

            Done = AddFlowOutput("Done");
            StartMusic = AddFlowInput("StartMusic", flow =>
            {
                // The region is set before Play, so a track always starts in INTRO whatever
                // RegionParam holds. UpdateMusicState moves it afterwards.
                GameMusic.Instance.UpdateRegionParam(GameMusic.Region.INTRO);
                GameMusic.Instance.Play(Music.value);
                flow.Call(Done);
            });

            StopMusic = AddFlowInput("StopMusic", flow =>
            {
                GameMusic.Instance.Stop();
                flow.Call(Done);
            });

            AddFlowInput("StopMusicForced", flow =>
            {
                GameMusic.Instance.ForceStop();
                flow.Call(Done);
            });

            // All three parameters are sent on every entry, so each input's current value is
            // pushed even when only one of them changed.
            UpdateRegionParam = AddFlowInput("UpdateMusicState", flow =>
            {
                GameMusic.Instance.UpdateRegionParam(RegionParam.value);
                GameMusic.Instance.UpdateIntenceParam(IntenceParam.value);
                GameMusic.Instance.UpdateAmbientifyParam(AmbientifyParam.value);
                flow.Call(Done);
            });
        }
    }
}
