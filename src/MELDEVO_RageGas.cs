using AI.Behaviours;
using UnityEngine;

public class MELDEVO_RageGas : MonoBehaviour
{
	// Config — inspector
	public PPRHD_RageCloud CloudPrefab;
    
	// Cache
	private const float CHECK_INTERVAL = 0.15f;
    
	// Privates
	private float _time; // Сколько газа уже вышло
	private float _checkTimer; // Таймер до очередной проверки
    
	// Publics
	public float Radius = 7f;
	[Tooltip("Метров в секунду, облако растёт от центра до Radius")]
	public float GrowSpeed = 8f; // Скорость роста. 0 — считается мгновенным
	[Tooltip("Сколько секунд газ сводит с ума тех, кто в него зашёл")]
	public float Duration = 4f;
	
	private void Update()
	{
		// Once Duration has passed, the gas stops checking for good, so nobody new goes mad after
		// that.
		if (_time > Duration)
		{
			return;
		}
        
		_time += Time.deltaTime;
        
		// Checks run every CHECK_INTERVAL seconds. The timer starts at zero, so the first Update
		// already checks.
		_checkTimer -= Time.deltaTime;
		if (_checkTimer > 0f)
		{
			return;
		}
		_checkTimer = CHECK_INTERVAL;

		MaddenEnemiesInside();
	}

	// Сводит с ума всех кто внутри текущего радиуса и не за стеной
	private void MaddenEnemiesInside()
	{
		Vector3 center = transform.position;
		// Radius grows as GrowSpeed * _time, capped at Radius. With 8 and 7 it reaches full size
		// after 0.875 s. The buffer is shared and holds 64; extra colliders are dropped.
		int hitCount = Physics.OverlapSphereNonAlloc(center, CurrentRadius, Hits, MobLayers, QueryTriggerInteraction.Ignore);
		for (int i = 0; i < hitCount; i++)
		{
			AggroEnemy enemy = Hits[i].GetComponentInParent<AggroEnemy>();
			if (enemy && enemy.CanGoMad)
			{
				// Enemies with Default geometry between them and the centre are skipped.
				if (!Physics.Linecast(center, enemy.CenterPosition, WallLayers, QueryTriggerInteraction.Ignore))
				{
					enemy.GoMad();

					// Облако над головой
					if (CloudPrefab)
					{
						PPRHD_RageCloud.Spawn(CloudPrefab, enemy);
					}
				}
			}
		}
	}
	
	// Сфера газа
	// Растёт от центра до Radius
	private float CurrentRadius => GrowSpeed > 0f
		? Mathf.Min(Radius, GrowSpeed * _time)
		: Radius;

	// Общий буфер попаданий и маски слоёв
	private static readonly Collider[] Hits = new Collider[64];
	/// <summary>
	/// Zero means the mask has not been looked up yet.
	/// </summary>
	private static int _mobLayers, _wallLayers;
	private static int MobLayers => _mobLayers != 0
		? _mobLayers
		: _mobLayers = LayerMask.GetMask("MELDEVO_AI");
	private static int WallLayers => _wallLayers != 0
		? _wallLayers
		: _wallLayers = LayerMask.GetMask("Default");
}
