/*
 * Copies every AutosplitData field into public serialized fields each frame, so the values show on
 * a component that DontDestroyOnLoad keeps across scene loads.
 */
using UnityEngine;

public class AutosplitDataViewer : MonoBehaviour
{
	public AutosplitData.State state;
	public string stateName;
	public int stateID;

	public double inGameTime;
	public int levelID;
	public string levelName;
	public int isRunning;

	private void Awake()
	{
		DontDestroyOnLoad(this);
	}

	private void Update()
	{
		state = AutosplitData.state;
		stateName = AutosplitData.stateName;
		stateID = AutosplitData.stateId;
		
		inGameTime = AutosplitData.inGameTime;
		levelID = AutosplitData.levelID;
		levelName = AutosplitData.levelName;
		isRunning = AutosplitData.isRunning;
	}
}
