/*
 * Tagged health entity that AI states look up by its tag; its object deactivates when death
 * finishes.
 */
using Extensions;

namespace AI
{
    public class WeakPoint : PPRHD_Entity_Health
    {
        [UnityEngine.SerializeField] private string _tag;
        public string Tag => _tag;
        protected override void DeathEnd() => this.Deactivate();
    }
}
