using Zenject;
using Zenject;

using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using AI.Agents;
using DALDELOR.Scripts.ToolsEngine;
using UnityTimer;

public class PPRHD_combat_director : MonoBehaviour
{
	[Inject] private PPRHD_EnemyManager _enemyManager;

	public bool autoStartDirectingOnStart = false;
	[HideInInspector] public bool is_directing;
	[HideInInspector] public List<Transform> spawn_points;
	[TooltipAttribute("wave/difficulty")]  public AnimationCurve difficultyDistribution = AnimationCurve.Linear(0, 1, 30, 5);
	[HideInInspector] public int wave = 0;
	[HideInInspector] public int enemyInWaveCount = 0;
	[HideInInspector] public int cooldownTimer = 0;
	[HideInInspector] public float playerStress = 0; //if player stress is too big, we reduce the waves and send less of mobs
	[HideInInspector] public PPRHD_player_locomotion_rb player; //caching player object

	public static PPRHD_combat_director Instance;

	Coroutine directing;
	[HideInInspector] public List<IAgent> directorEnemies = new List<IAgent>();
	[HideInInspector] public UnityEvent OnFinalCompleted;


	void Awake()
	{
		if (Instance != null)
		{
			Debug.LogError(gameObject.name + " already has Instance in the scene! Try removing this or " + Instance.gameObject.name);
			return;
		}
		Instance = this;
	}
	void Start()
	{
		is_directing = false;
		//loop through all child objects ang get points
		foreach (Transform i in this.transform)
		{
			spawn_points.Add(i);
		}

		player = Singleton<PPRHD_player_locomotion_rb>.Instance;

		StartCoroutine(timerReducer());
		StartCoroutine(stressReducer());

		if (autoStartDirectingOnStart)
			StartDirecting();
	}

	public void StartDirecting()
	{
		is_directing = true;
		directing = StartCoroutine(DirectingFight());
	}

	public void StopDirecting()
	{
		is_directing = false;
		StopCoroutine(directing);
		killAllDirectorEnemies();
		cooldownTimer = 0;
	}

	/// <summary>
	/// A new wave starts only when the counted wave is cleared and the cooldown has reached 0; both
	/// are checked once per second.
	/// </summary>
	IEnumerator DirectingFight()
	{
		while (true)
		{
			yield return new WaitForSeconds(1);
			//first wave
			if (wave == 0)
			{
				// The first wave spawns after 5 seconds, and its count is only set when the timer
				// fires.
				Timer.Register(5.0f, () =>
				{
					SpawnEnemiesAtAllPoints(PPRHD_EnemyType.Zombie, Random.Range(0, 2), true);
				});

				cooldownTimer += 15;
				wave++;
			}

			if (wave >= 1)
			{
				if (enemyInWaveCount == 0)
				{
					if (cooldownTimer == 0)
					{
						//spawn amount
						int amount = (int)(3f * difficultyDistribution.Evaluate(wave));
						//delay 
						int delay = Random.Range(13,20) - Mathf.Clamp(wave, 0, 5);

						//check if player is stressed so we need to send less mobs to kill him more often
						if (wave >= 3 && playerStress <= 10)
						{
							amount += 15;

							if (playerStress <= 5)
							{
								amount += 15;
							}
							//also send mobs with shorter delay
							delay -= Random.Range(10, 15);
						}


						//reducing
						if (playerStress > 80)
						{
							amount -= 15;
							// The cast applies before the division. Example: stress 90 gives
							// (int)10 / 2 = 5 extra seconds.
							delay += (int)(100f - playerStress) / 2;
						}

						//clamping
						amount = Mathf.Clamp(amount, 3, 50);
						delay = Mathf.Clamp(delay, 0, 30);

						SpawnEnemiesAtAllPoints(PPRHD_EnemyType.Zombie, amount, true);

						cooldownTimer += delay;
						wave++;
					}

				}
			}
		}
	}

	//smoothly reduces cooldown timer
	IEnumerator timerReducer()
	{
		while (true)
		{
			yield return new WaitForSeconds(1);
			// Counts down one per second, but only once the counted wave is empty.
			if (cooldownTimer > 0)
			{
				//We dont reduce timer if we still have enemies left in the wave (not only spawned by director)
				if (enemyInWaveCount <= 0)
				{
					cooldownTimer--;
				}
			}
		}
	}

	IEnumerator stressReducer()
	{
		while (true)
		{
			// Decays about 1 stress per second.
			yield return new WaitForSeconds(0.1f);
			if (playerStress > 0)
			{
				playerStress -= 0.1f;
			}
		}
	}

	List<AI.Agents.IAgent> SpawnEnemiesAtAllPoints(PPRHD_EnemyType enemyType, int count, bool autoCount)
	{
		List<AI.Agents.IAgent> summonedEnemies = new List<AI.Agents.IAgent>();
		int remainingCount = count;
		while (remainingCount > 0)
		{
			//if random more than 50% continue, while so if chose less than 50% will skip that path
			if (Random.value > 0.5)
			{
				remainingCount--;
				continue;
			}
			else
			{
				foreach (Transform point in spawn_points)
				{
					//if enemies fulfill remaining count - then teleport to another location
					if (remainingCount <= 0)
					{
						break;
					}

					//спавним врага
					AI.Agents.IAgent agent = _enemyManager.SpawnEnemy(enemyType, point.position, Quaternion.identity);
					agent.Rotation = point.rotation;
					summonedEnemies.Add(agent);

					remainingCount--;
				}
			}
		}

		//auto summon
		if (autoCount)
		{
			CountEnemies(summonedEnemies);
		}

		return summonedEnemies;
	}

	void CountEnemies(List<AI.Agents.IAgent> enemiesList)
	{
		foreach (var enemy in enemiesList)
		{
			enemy.Health.OnDied.AddListener((damage) =>
			{
				int stressAdder = 0;

				enemyInWaveCount--;

				//calculating how much stress should be given to player
				//for near kill
				if (Vector3.Distance(enemy.Position, player.transform.position) <= 5)
				{
					stressAdder += 10;
				}

				//if player killed enemy while moving really fast
				if (player.IsPlayerReachedMaxSpeed())
				{
					stressAdder -= 5;
				}

				// Negative totals are clamped to 0, so stress never drops here.
				playerStress += Mathf.Clamp(stressAdder, 0, 100);

			});
		}

		// Overwrites rather than adds, so only the latest counted batch gates the next wave.
		enemyInWaveCount = enemiesList.Count;

		//add to the list director enemies, so we could kill them
		foreach (var enemy in enemiesList)
		{
			directorEnemies.Add(enemy);
		}
	}

	public void killAllDirectorEnemies()
	{
		directorEnemies.RemoveAll(x => x == null);

		if (directorEnemies.Count <= 0) return;

		foreach (var enemy in directorEnemies)
		{
			PPRHD_Damage damage = new PPRHD_Damage()
			{
				DamageAmount = 9999
			};
			enemy.Health.Damage(damage);
			playerStress = 0;
		}
	}


	/// <summary>
	/// After 10 seconds, five ticks 10 seconds apart each try to spawn one uncounted enemy that is
	/// not added to directorEnemies.
	/// </summary>
	public void InitialiseFinal()
	{
		StopDirecting();
		Timer.Register(10, () =>
		{
			
			int part1WaveCount = 5;
			Timer part1Timer = null;
			part1Timer = Timer.Register(10.0f, () => {
				part1WaveCount--;
				SpawnEnemiesAtAllPoints(PPRHD_EnemyType.Zombie, 1, false);
				if (part1WaveCount <= 0)
				{
					Timer.Cancel(part1Timer);
				}
			}, isLooped: true);
		});
	}

	//force wave that will not count player stress
	public void forceNormalWave()
	{
		// Set to 1 so the next one-second tick brings it to 0 once the wave is clear.
		cooldownTimer = 1;
	}
	//force dram with max stress reset
	public void forceHardestWave()
	{
		// Zero stress makes later waves take the low-stress bonus: more enemies and a shorter
		// delay.
		playerStress = 0;
		forceNormalWave();
	}
}
