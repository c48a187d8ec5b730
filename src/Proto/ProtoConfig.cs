/*
 * Holds prototype settings in a ScriptableObject: the input source to test, whether to reset
 * character progress, whether to save on every value change, and the resource spent on stat
 * upgrades. Instance returns the object registered by Initialize or, if none is registered, lazily
 * loads the asset named ProtoConfig from Resources.
 */
using UnityEngine;
using Controls;

namespace Proto
{
    [CreateAssetMenu(fileName = "ProtoConfig", menuName = "DALDELOR/ProtoConfig")]
    public class ProtoConfig : ScriptableObject, Zenject.IInitializable
    {
        public GameInputSource TestedInputSource;
        public bool ResetAllCharacterProgress;
        [Tooltip("Сохраняться ли в моменте покупки стата и тд, или только в в моменты, когда сохранение вызывается напрямую")]
        public bool SaveEveryValueChange;
        public PPRHD_ResourceType UpgradeStatResource = PPRHD_ResourceType.coins;

        private static ProtoConfig _instance;

        public static ProtoConfig Instance
        {
            get
            {
                if (_instance == null)
                    _instance = Resources.Load<ProtoConfig>("ProtoConfig");
                return _instance;
            }
        }

        public void Initialize()
        {
            // Overwrites any instance loaded earlier through the Resources fallback.
            _instance = this;
        }
    }
}
