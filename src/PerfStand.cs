/*
 * A debug-build-only helper, created once after the first scene loads and kept across scene loads,
 * that drives repeatable performance captures through a PerfProbe on the same object. It stores
 * two player positions with camera directions per scene in PlayerPrefs. It also runs a seeded
 * "post fight" coroutine that spawns enemy batches around the player and kills them with heavy
 * mixed-type damage. A measurement coroutine waits for the level, moves to the field view, runs
 * the post fight, then records each view for a fixed time and writes a completion file. The two
 * coroutine handles double as the running flags, and both routines make the player immortal and
 * restore the previous value at the end. An IMGUI window, toggled by a key in the game's debug
 * mode, exposes every action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using AI.Agents;
using Gameplay;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Random = System.Random;

public class PerfStand : MonoBehaviour
{
	/// <summary>
	/// Slot indices for the saved views; ViewName treats any value other than WallView as "field".
	/// </summary>
	public const int WallView = 0;
	public const int FieldView = 1;

	/// <summary>
	/// The weights add up to 100 to match random.Next(100) in PickDamageType, and the last entry is
	/// also the default pick there.
	/// </summary>
	private static readonly (int chance, PPRHD_damage_type type)[] DamageMix = new[]
	{
		(45, PPRHD_damage_type.BulletGeneric),
		(25, PPRHD_damage_type.ShotgunPellet),
		(15, PPRHD_damage_type.Explosion),
		(15, PPRHD_damage_type.PlayerMelee)
	};

	public static PerfStand Instance { get; private set; }

	/// <summary>
	/// Target counts only kills where the damage left the enemy dead; enemies removed silently are
	/// tallied separately and do not count.
	/// </summary>
	[Header("Post fight")]
	public int EnemiesToKill = 60;
	/// <summary>
	/// Both System.Random and UnityEngine.Random are reseeded with this value at the start of every
	/// post fight, so the random draws restart from the same sequence each run.
	/// </summary>
	public int Seed = 7;
	/// <summary>
	/// Spawn points are picked on a ring between MinRadius and MaxRadius metres around the player's
	/// position at the start of the run.
	/// </summary>
	public float MinRadius = 12f;
	public float MaxRadius = 25f;
	/// <summary>
	/// Upper bound on spawn attempts per batch; fewer enemies are spawned when spawn points or
	/// spawns fail.
	/// </summary>
	public int BatchSize = 6;
	public float SpawnToKillDelay = 0.6f;
	public float KillInterval = 0.12f;

	public List<PPRHD_EnemyType> EnemyTypes = new()
	{
		PPRHD_EnemyType.Zombie,
		PPRHD_EnemyType.SlowZombie,
		PPRHD_EnemyType.RedZombie,
		PPRHD_EnemyType.ZombieShooter,
		PPRHD_EnemyType.Shooter,
		PPRHD_EnemyType.Shotgunner,
		PPRHD_EnemyType.Chaingunner,
		PPRHD_EnemyType.CannibalRocket,
		PPRHD_EnemyType.Berserker,
		PPRHD_EnemyType.Brute
	};

	/// <summary>
	/// Toggles the window, but only while the game reports DEBUG_MODE.
	/// </summary>
	[Header("Window")] public KeyCode WindowKey = KeyCode.F8;

	/// <summary>
	/// Realtime seconds spent at each view before the probe takes a census.
	/// </summary>
	[Header("Measure")] public float MeasureSecondsPerView = 16f;
	/// <summary>
	/// Unscaled seconds MeasureRoutine waits for IsLevelReady before giving up.
	/// </summary>
	public float MeasureReadyTimeout = 180f;

	private PerfProbe _probe;
	private string _status = string.Empty;
	private Coroutine _postFight;
	private Coroutine _measure;
	private bool _windowShown;

	public PerfProbe Probe => _probe;
	/// <summary>
	/// True from SpawnPostFight until PostFightRoutine clears its handle, which is also what
	/// MeasureRoutine polls.
	/// </summary>
	public bool IsSpawning => _postFight != null;

	/// <summary>
	/// Runs after the first scene load; it does nothing in non-debug builds or when an instance
	/// exists, and it adds PerfStand and its PerfProbe to one object that survives later scene
	/// loads.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	private static void Bootstrap()
	{
		if (Instance || !Debug.isDebugBuild)
		{
			return;
		}

		GameObject go = new("[PerfStand]");
		DontDestroyOnLoad(go);
		Instance = go.AddComponent<PerfStand>();
		Instance._probe = go.AddComponent<PerfProbe>();
	}

	public static string ViewName(int slot) => slot == WallView ? "wall" : "field";

	/// <summary>
	/// The key includes the active scene name, so each scene keeps its own views, e.g. scene
	/// "Level1" slot 0 gives "perf_view_Level1_wall".
	/// </summary>
	private static string ViewKey(int slot) => $"perf_view_{SceneManager.GetActiveScene().name}_{ViewName(slot)}";

	public void SaveView(int slot)
	{
		PPRHD_player_locomotion_rb player = Singleton<PPRHD_player_locomotion_rb>.Instance;
		PPRHD_player_camera playerCamera = Singleton<PPRHD_player_camera>.Instance;

		if (!player || !playerCamera)
		{
			SetStatus("no player in this scene");
			return;
		}

		Vector3 position = player.transform.position;
		Vector3 forward = playerCamera.Forward;
		float[] values = { position.x, position.y, position.z, forward.x, forward.y, forward.z };
		// Round-trip "R" format with the invariant culture lets GoToView parse the six
		// semicolon-separated numbers back to the same floats in any locale.
		string raw = string.Join(";", Array.ConvertAll(values, v => v.ToString("R", CultureInfo.InvariantCulture)));

		PlayerPrefs.SetString(ViewKey(slot), raw);
		PlayerPrefs.Save();
		SetStatus($"view {ViewName(slot)} saved");
	}

	public bool GoToView(int slot)
	{
		PPRHD_player_locomotion_rb player = Singleton<PPRHD_player_locomotion_rb>.Instance;
		PPRHD_player_camera playerCamera = Singleton<PPRHD_player_camera>.Instance;
		// An unsaved key returns the empty default, which splits into one part and fails the
		// six-part check below.
		string[] parts = PlayerPrefs.GetString(ViewKey(slot), string.Empty).Split(';');

		if (!player || !playerCamera || parts.Length != 6)
		{
			SetStatus($"view {ViewName(slot)} is not saved for this scene");
			return false;
		}

		float[] values = Array.ConvertAll(parts, p => float.Parse(p, CultureInfo.InvariantCulture));
		player.transform.position = new Vector3(values[0], values[1], values[2]);
		playerCamera.Forward = new Vector3(values[3], values[4], values[5]);
		// Tags the probe with this view's name and restarts its window after the teleport.
		_probe.ViewLabel = ViewName(slot);
		_probe.RestartWindow();

		SetStatus($"at view {ViewName(slot)}");
		return true;
	}

	// ---- measure

	public bool IsMeasuring => _measure != null;

	/// <summary>
	/// Null when the probe has no output folder, in which case FinishMeasurement writes no file.
	/// </summary>
	public static string MeasureDoneFile => PerfProbe.OutputFolder == null
		? null
		: Path.Combine(PerfProbe.OutputFolder, "measure_done.txt");

	/// <summary>
	/// A call while a measurement is already running is ignored.
	/// </summary>
	public void RunMeasurement()
	{
		if (_measure != null)
		{
			return;
		}

		_measure = StartCoroutine(MeasureRoutine());
	}

	private IEnumerator MeasureRoutine()
	{
		float waited = 0f;
		// The wait is counted in unscaled time, so a zero time scale does not stretch the timeout.
		while (!IsLevelReady() && waited < MeasureReadyTimeout)
		{
			waited += Time.unscaledDeltaTime;
			yield return null;
		}

		// The loop ends either on readiness or on timeout, so readiness is checked again to tell
		// the two apart.
		if (!IsLevelReady())
		{
			FinishMeasurement("measure failed: the level never reached play state");
			yield break;
		}

		// measuring should not end the run
		PPRHD_Player_Health health = Singleton<PPRHD_player_locomotion_rb>.Instance.Health;
		bool wasImmortal = health.Immortal;
		health.Immortal = true;

		if (!GoToView(FieldView))
		{
			health.Immortal = wasImmortal;
			// Waits a frame, so StartCoroutine has stored the handle before it is cleared.
			yield return null;
			FinishMeasurement("measure failed: field view is not saved for this scene");
			yield break;
		}

		// One scaled second after the teleport the post fight starts, and the loop polls each
		// frame until PostFightRoutine clears its handle.
		yield return new WaitForSeconds(1f);
		SpawnPostFight();
		while (_postFight != null)
		{
			yield return null;
		}

		// Three more scaled seconds pass before the probe begins recording.
		yield return new WaitForSeconds(3f);

		_probe.Begin();

		// Wall first, then field, with each view held MeasureSecondsPerView realtime seconds
		// before its census.
		foreach (int slot in new[] { WallView, FieldView })
		{
			GoToView(slot);
			yield return new WaitForSecondsRealtime(MeasureSecondsPerView);
			_probe.Census();
		}

		_probe.Stop();

		// Unity's null check covers the health component being destroyed during the long run.
		if (health)
		{
			health.Immortal = wasImmortal;
		}

		FinishMeasurement("measure done");
	}

	/// <summary>
	/// The level counts as ready when the player, the player camera and the game object exist and
	/// the game's CountTime is true.
	/// </summary>
	private static bool IsLevelReady() =>
		Singleton<PPRHD_player_locomotion_rb>.Instance &&
		Singleton<PPRHD_player_camera>.Instance &&
		Singleton<PPRHD_Game>.Instance &&
		Singleton<PPRHD_Game>.Instance.CountTime;

	/// <summary>
	/// The handle is cleared first so IsMeasuring turns false and a new run may start, even on the
	/// failure paths.
	/// </summary>
	private void FinishMeasurement(string status)
	{
		_measure = null;
		SetStatus(status);

		string path = MeasureDoneFile;
		if (path == null)
		{
			return;
		}

		Directory.CreateDirectory(PerfProbe.OutputFolder);
		// Overwrites the file each time with the local time and the final status.
		File.WriteAllText(path, $"{DateTime.Now:HH:mm:ss} {status}");
	}

	// ---- post fight

	public void SpawnPostFight()
	{
		// A call while a post fight is running is ignored.
		if (_postFight != null)
		{
			return;
		}

		_postFight = StartCoroutine(PostFightRoutine());
	}

	private IEnumerator PostFightRoutine()
	{
		PPRHD_EnemyManager enemyManager = FindAnyObjectByType<PPRHD_EnemyManager>();
		PPRHD_player_locomotion_rb player = Singleton<PPRHD_player_locomotion_rb>.Instance;

		// An empty EnemyTypes list is rejected here because the type pick below draws an index in
		// [0, Count).
		if (!enemyManager || !player || EnemyTypes.Count == 0)
		{
			SetStatus("post fight needs a level with an enemy manager and a player");
			// Waits a frame, so StartCoroutine has stored the handle before it is cleared. Clearing
			// it makes IsSpawning false and releases MeasureRoutine's wait.
			yield return null;
			_postFight = null;
			yield break;
		}

		Random random = new(Seed);
		UnityEngine.Random.InitState(Seed);

		// The ring centre is fixed at the player's position when the run starts; later player
		// movement does not shift it.
		Vector3 center = player.transform.position;
		PPRHD_Player_Health playerHealth = player.Health;
		bool wasImmortal = playerHealth.Immortal;
		playerHealth.Immortal = true;

		List<IAgent> spawned = new();
		List<IAgent> batch = new(BatchSize);
		int killed = 0;
		int removed = 0;
		int failedBatches = 0;

		// Stops at the gore-kill target, after five failed batches in total (not only in a row),
		// or once the player object is gone.
		while (killed < EnemiesToKill && failedBatches < 5 && player)
		{
			int killedBefore = killed;
			batch.Clear();

			// The second condition keeps the batch from overshooting the target: with
			// EnemiesToKill 60, 57 killed and BatchSize 6, at most 3 enemies are spawned.
			for (int i = 0; i < BatchSize && killed + batch.Count < EnemiesToKill; i++)
			{
				// A missing spawn point still uses up one of the batch's slots.
				if (!TryGetSpawnPoint(random, center, out Vector3 point))
				{
					continue;
				}

				PPRHD_EnemyType type = EnemyTypes[random.Next(EnemyTypes.Count)];
				Quaternion rotation = Quaternion.Euler(0f, random.Next(360), 0f);
				IAgent agent = TrySpawn(enemyManager, type, point, rotation);

				if (agent != null)
				{
					batch.Add(agent);
					spawned.Add(agent);
				}
			}

			// An empty batch counts as a failure and loops again without waiting.
			if (batch.Count == 0)
			{
				failedBatches++;
				continue;
			}

			// Spawned agents stay in the scene for SpawnToKillDelay seconds before any of them is
			// hit.
			yield return new WaitForSeconds(SpawnToKillDelay);

			foreach (IAgent agent in batch)
			{
				if (!player)
				{
					break;
				}

				KillResult result = Kill(agent, random, player);
				// Gore adds to the kill target, Removed to the separate tally, and None to
				// neither.
				killed += result == KillResult.Gore ? 1 : 0;
				removed += result == KillResult.Removed ? 1 : 0;
				yield return new WaitForSeconds(KillInterval);
			}

			// A batch that spawned enemies but produced no gore kill still counts as a failure.
			if (killed == killedBefore)
			{
				failedBatches++;
			}

			SetStatus($"post fight {killed}/{EnemiesToKill} removed without gore {removed}");
		}

		// Any spawned agent still alive after the loop, for example when it stopped early, is
		// killed silently and counted as removed.
		foreach (IAgent agent in spawned)
		{
			PPRHD_AI_Health health = agent?.Health;
			if (health && !health.IsDead)
			{
				agent.SilentKill();
				removed++;
			}
		}

		// Immortality stays on for two more scaled seconds before the earlier value is restored.
		yield return new WaitForSeconds(2f);

		if (playerHealth)
		{
			playerHealth.Immortal = wasImmortal;
		}

		// Clearing the handle lets MeasureRoutine's wait loop continue on its next frame.
		_postFight = null;
		SetStatus(failedBatches >= 5
			? $"post fight stopped at {killed} kills removed without gore {removed}: no navmesh {MinRadius}-{MaxRadius} m around the player or kills fail, see console"
			: $"post fight done {killed} kills removed without gore {removed}");
	}

	/// <summary>
	/// Makes up to eight attempts, each with a uniform angle and a distance uniform between the
	/// radii, snapped to the navmesh within 3 m; e.g. radii 12 and 25 with a draw of 0.5 aim 18.5 m
	/// from the centre.
	/// </summary>
	private bool TryGetSpawnPoint(Random random, Vector3 center, out Vector3 point)
	{
		for (int attempt = 0; attempt < 8; attempt++)
		{
			double angle = random.NextDouble() * Mathf.PI * 2;
			double distance = MinRadius + random.NextDouble() * (MaxRadius - MinRadius);
			Vector3 target = center + new Vector3((float)(Math.Cos(angle) * distance), 0f, (float)(Math.Sin(angle) * distance));

			if (NavMesh.SamplePosition(target, out NavMeshHit hit, 3f, NavMesh.AllAreas))
			{
				point = hit.position;
				return true;
			}
		}

		point = default;
		return false;
	}

	/// <summary>
	/// Exceptions from the enemy manager are logged and turned into null, so one bad spawn only
	/// shrinks the batch and the coroutine goes on.
	/// </summary>
	private static IAgent TrySpawn(PPRHD_EnemyManager enemyManager, PPRHD_EnemyType type, Vector3 point,
		Quaternion rotation)
	{
		try
		{
			return enemyManager.SpawnEnemy(type, point, rotation);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return null;
		}
	}

	/// <summary>
	/// None means no live health to hit, Gore means the damage killed the enemy, and Removed means
	/// it survived and was killed silently.
	/// </summary>
	private enum KillResult
	{
		None,
		Gore,
		Removed
	}

	private static KillResult Kill(IAgent agent, Random random, PPRHD_player_locomotion_rb player)
	{
		PPRHD_AI_Health health = agent?.Health;
		if (!health || health.IsDead)
		{
			return KillResult.None;
		}

		health.FinalBlow = false;

		PPRHD_player_weapon_manager weaponManager = Singleton<PPRHD_player_weapon_manager>.Instance;
		Vector3 origin = agent.CenterPosition;
		// Direction runs from the player to the enemy's centre, and the hit position is set one
		// unit back from the centre toward the player.
		Vector3 direction = (origin - player.transform.position).normalized;

		// A 9999-point hit that ignores armour, credited to the player object and the equipped
		// weapon when a weapon manager exists.
		PPRHD_Damage damage = new(9999f, origin, direction, 15f, player.gameObject, null, false,
				PickDamageType(random, health))
			{ PositionOfGettingDamage = origin - direction, IgnoreArmor = true, UsedWeapon = weaponManager ? weaponManager.EquippedWeapon : null };

		try
		{
			// A throwing damage handler is only logged; IsDead below decides between Gore and
			// Removed either way.
			health.Damage(damage);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		if (health.IsDead)
		{
			return KillResult.Gore;
		}

		agent.SilentKill();
		return KillResult.Removed;
	}

	/// <summary>
	/// A weighted pick: a roll from 0 to 99 is reduced by each weight until it falls below one,
	/// e.g. 62 passes BulletGeneric (62-45=17) and lands on ShotgunPellet since 17 &lt; 25.
	/// </summary>
	private static PPRHD_damage_type PickDamageType(Random random, PPRHD_AI_Health health)
	{
		int roll = random.Next(100);
		PPRHD_damage_type type = DamageMix[^1].type;

		foreach ((int chance, PPRHD_damage_type candidate) in DamageMix)
		{
			if (roll < chance)
			{
				type = candidate;
				break;
			}

			roll -= chance;
		}

		// If the enemy would ignore the rolled type, the first type in table order that it does
		// not ignore is used; if it ignores every type, the rolled one is returned anyway.
		if (!health.GetPotentialDamageHandleResult(type).IsIgnored())
		{
			return type;
		}

		foreach ((_, PPRHD_damage_type candidate) in DamageMix)
		{
			if (!health.GetPotentialDamageHandleResult(candidate).IsIgnored())
			{
				return candidate;
			}
		}

		return type;
	}

	/// <summary>
	/// The status is shown as the window's label and also logged through PerfProbe.Log.
	/// </summary>
	private void SetStatus(string status)
	{
		_status = status;
		PerfProbe.Log($"[PerfStand] {status}");
	}

	private void Update()
	{
		if (Input.GetKeyDown(WindowKey) && Singleton<PPRHD_Game>.Instance &&
		    Singleton<PPRHD_Game>.Instance.DEBUG_MODE)
		{
			SetWindowShown(!_windowShown);
		}
	}

	/// <summary>
	/// While the window is shown, the IMGUI manager's cursor is switched on and the weapon manager
	/// gets SwitchWeaponState(false); hiding the window reverses both.
	/// </summary>
	private void SetWindowShown(bool shown)
	{
		_windowShown = shown;

		if (ImguiManager.Instance)
		{
			ImguiManager.Instance.SetCursor(shown);
		}

		if (Singleton<PPRHD_player_weapon_manager>.Instance)
		{
			Singleton<PPRHD_player_weapon_manager>.Instance.SwitchWeaponState(!shown);
		}
	}

	/// <summary>
	/// Lays out a 220-pixel column 10 pixels from the screen's right edge in 22-pixel rows, with
	/// the 33- and 11-pixel steps adding gaps between button groups.
	/// </summary>
	private void OnGUI()
	{
		if (!_windowShown)
		{
			return;
		}

		const float width = 220f;
		float x = Screen.width - width - 10f;
		float y = 10f;

		if (GUI.Button(new Rect(x, y, width, 22f), _probe.IsRunning ? "PROBE STOP" : "PROBE START"))
		{
			_probe.Toggle();
		}

		y += 22f;
		if (GUI.Button(new Rect(x, y, width, 22f), "CENSUS"))
		{
			_probe.Census();
		}

		y += 22f;
		if (GUI.Button(new Rect(x, y, width, 22f), IsSpawning ? "POST FIGHT RUNNING" : $"POST FIGHT {EnemiesToKill} KILLS"))
		{
			SpawnPostFight();
		}

		y += 22f;
		if (GUI.Button(new Rect(x, y, width, 22f), IsMeasuring ? "MEASURE RUNNING" : "MEASURE AUTO"))
		{
			RunMeasurement();
		}

		y += 33f;
		// Each view slot gets one row, with the save button on the left half and the go button on
		// the right half.
		for (int slot = WallView; slot <= FieldView; slot++)
		{
			if (GUI.Button(new Rect(x, y, width / 2f, 22f), "SAVE " + ViewName(slot).ToUpperInvariant()))
			{
				SaveView(slot);
			}

			if (GUI.Button(new Rect(x + width / 2f, y, width / 2f, 22f), "GO " + ViewName(slot).ToUpperInvariant()))
			{
				GoToView(slot);
			}

			y += 22f;
		}

		y += 11f;
		if (GUI.Button(new Rect(x, y, width, 22f), "RESET DOTWEEN LOG STATS"))
		{
			DOTweenLogGuard.ResetStats();
		}

		y += 22f;
		GUI.Label(new Rect(x, y, width, 88f), _status);
	}
}
