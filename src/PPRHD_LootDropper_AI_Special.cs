/*
 * Exposes the AI loot dropper unchanged under its own type; it adds no members.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class PPRHD_LootDropper_AI_Special : PPRHD_LootDropper_AI
{
}
