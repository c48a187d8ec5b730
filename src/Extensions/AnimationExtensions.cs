/*
 * Guards Animator parameter writes by checking first that the named parameter exists, and adds
 * helpers for awaiting DOTween tweens and finding an AnimationCurve's key time range. The three
 * Set*IfExists methods go through HasParameter. On first use per RuntimeAnimatorController, it
 * builds a hash set of parameter name hashes, and later calls answer with a hash lookup. That
 * cache is static and shared by every animator using the same controller, and it is emptied at
 * subsystem registration so each play session starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace Extensions
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// Keyed by controller rather than by animator, so animators sharing a controller build the
        /// set only once; entries are removed only by the reset below.
        /// </summary>
        private static readonly Dictionary<RuntimeAnimatorController, HashSet<int>>
            ParameterHashes = new();
        
        /// <summary>
        /// SubsystemRegistration runs at play start before scenes load, so the static cache does
        /// not keep controllers from an earlier session when domain reload is disabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetParameterHashes()
        {
            ParameterHashes.Clear();
        }
        
        public static Animator SetFloatIfExists(this Animator animator, string parameterName, float value)
        {
            if (animator.HasParameter(parameterName)) 
                animator.SetFloat(parameterName, value);
            return animator;
        }
        
        public static Animator SetBoolIfExists(this Animator animator, string parameterName, bool value)
        {
            if (animator.HasParameter(parameterName)) animator.SetBool(parameterName, value);
            return animator;
        }
        
        public static Animator SetTriggerIfExists(this Animator animator, string parameterName)
        {
            if (animator.HasParameter(parameterName)) animator.SetTrigger(parameterName);
            return animator;
        }

        public static bool HasParameter(this Animator animator, string parameterName)
        {
            if (animator.parameterCount == 0) return false;
            
            var rac = animator.runtimeAnimatorController;
            
            // Without a controller there is no cache key, so names are compared directly instead.
            if (rac == null) 
                return HasParameterUncached(animator, parameterName);
            
            if (!ParameterHashes.TryGetValue(rac, out var hashes))
            {
                hashes = new HashSet<int>();
                foreach (var parameter in animator.parameters)
                    hashes.Add(parameter.nameHash);
                ParameterHashes[rac] = hashes;
            }
            // Hashing with StringToHash matches the nameHash values stored in the set above.
            var parameterHash = Animator.StringToHash(parameterName);
            return hashes.Contains(parameterHash);
        }
        
        private static bool HasParameterUncached(Animator animator, string parameterName)
        {
            return animator.parameters.Any(p => p.name == parameterName);
        }
        
        public static async UniTask AwaitCompletion(this Tween tween)
        {
            if (tween == null)
                throw new ArgumentNullException(nameof(tween));

            // Polls once per frame and returns as soon as DOTween stops reporting the tween as
            // active.
            while (tween.active)
            {
                await UniTask.Yield();
            }
        }
        
        public static float GetMinTime(this AnimationCurve curve)
        {
            // An empty curve yields 0 instead of throwing; the scan does not assume keys are
            // sorted by time.
            if (curve.length == 0) return 0f;
            
            var minTime = curve.keys[0].time;
            for (var i = 1; i < curve.length; i++)
            {
                if (curve.keys[i].time < minTime)
                    minTime = curve.keys[i].time;
            }
            return minTime;
        }
        
        public static float GetMaxTime(this AnimationCurve curve)
        {
            if (curve.length == 0) return 0f;
            
            var maxTime = curve.keys[0].time;

            for (var i = 1; i < curve.length; i++)
            {
                if (curve.keys[i].time > maxTime)
                    maxTime = curve.keys[i].time;
            }

            return maxTime;
        }
    }
}
