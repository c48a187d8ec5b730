/*
 * Base ability behavior unchanged; Type is never assigned, so it stays default.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

public class PPRHD_ability_ledgegrab : PPRHD_ability_base
{
	public override AbilityType Type { get; }
}
