using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class MELDEVO_GibTrail : MonoBehaviour
{
	public float EmitSeconds = 4f;
	public float RestartSpeed = 3f; // Если гиб снова разогнался, то VFX заново подожжёт
    
	private ParticleSystem _system;
	private Rigidbody _body;
	private float _stopTime;
	private bool _emitting; // Свой флаг, потому что доигрывающие частицы не считаются

	private void Awake()
	{
		_system = GetComponent<ParticleSystem>();
	}

	private void OnEnable()
	{
		// Looked up on every enable. Without a Rigidbody the trail never restarts.
		_body = GetComponentInParent<Rigidbody>();
		StartEmitting();
	}

	private void Update()
	{
		if (_emitting)
		{
			// Each portion lasts EmitSeconds.
			if (Time.time >= _stopTime)
			{
				StopEmitting();
			}
			return;
		}

		// Летит - вернулась кинетика? Тогда ещё порцию
		if (_body && !_body.isKinematic && _body.linearVelocity.sqrMagnitude
		    > RestartSpeed * RestartSpeed)
		{
			// Only a non-kinematic body faster than RestartSpeed restarts it. The squared compare
			// means 3 m/s is checked as 9.
			StartEmitting();
		}
	}

	private void StartEmitting()
	{
		_emitting = true;
		// Restarting while emitting pushes the stop time EmitSeconds from now.
		_stopTime = Time.time + EmitSeconds;

		// Уже играет - заново поджигать дым незачем
		if (!_system.isEmitting)
		{
			_system.Play();
		}
	}

	private void StopEmitting()
	{
		_emitting = false;
		// StopEmittingAndClear оборвал бы то, что ещё долетело сзади, а оно тут и ждёт
		_system.Stop(true, ParticleSystemStopBehavior.StopEmitting);
	}
}
