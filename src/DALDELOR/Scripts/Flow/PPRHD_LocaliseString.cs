/*
 * Graph node that takes a string key, logs it, passes it through LocalizationService.Localized,
 * logs the result and returns the localized text.
 */
using FlowCanvas.Nodes;
using Localization;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace DALDELOR.Scripts.Flow
{
    public class PPRHD_LocaliseString : PureFunctionNode<string, string>
    {
        public override string Invoke(string a)
        {
            Debug.Log(a);
            a = LocalizationService.Localized(a);
            Debug.Log(a);
            return a;
        }
    }
}
