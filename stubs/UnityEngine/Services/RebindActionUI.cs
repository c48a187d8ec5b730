// Stand-in for RebindActionUI (the Input System's rebinding UI sample, in the project without a namespace): a component with no device to rebind.
using UnityEngine;

public class RebindActionUI : MonoBehaviour
{
}
