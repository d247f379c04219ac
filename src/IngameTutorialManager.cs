/*
 * Steps the player through tutorial scenes, one GameObject per Stage, indexed by the stage value.
 * CheckStart restores the saved stage and activates the object. StageComplete then advances, and
 * NextStage hides the current scene, saves progress and shows the next scene after a delay
 * coroutine. Death hides the running stage; COMPLETE saves -1 after three seconds, which
 * CheckStart then skips.
 */
using UnityEngine;

public class IngameTutorialManager : MonoBehaviour
{
	public enum Stage : byte
	{
		SPAWN = 0,
		POSITION,
		VIEW,
		SCOPE,
		WEAPON_CHANGE,
		SHOOT,
		RELOAD,
		GRENADE,
		COMPLETE
	}

	private const float STAGE_TRANSITION_TIME = 1.0f;

	public GameObject[] scenes;

	private bool isTutorialActive;
	private bool isStageActive;
	private Stage currentStage;
	private Coroutine nextStageRoutine;

	void Awake()
	{
		// This acts only if CheckStart set the flags before this Awake runs, for example when
		// CheckStart activates an object that had not yet awoken.
		if (isTutorialActive && currentStage == Stage.SPAWN)
			NextStage(currentStage);
	}

	/*************/
	/** EVENTS  **/
	/*************/
	public void OnLocalPlayerSpawn()
	{
		if (isTutorialActive)
		{
			// A stage other than SPAWN is restarted by passing itself to NextStage. The scene
			// shows with no wait time, because death cleared isStageActive.
			if (currentStage != Stage.SPAWN)
				NextStage(currentStage);
			scenes[(byte)Stage.SPAWN].SetActive(false);
		}
	}

	public void OnLocalPlayerDeath()
	{
		if (isTutorialActive)
		{
			if (nextStageRoutine != null)
				StopCoroutine(nextStageRoutine);
			scenes[(byte)currentStage].SetActive(false);
			isStageActive = false;
		}
	}

	public void OnLocalPlayerDeathEnd()
	{
		if (isTutorialActive)
		{
			scenes[(byte)Stage.SPAWN].SetActive(true);
		}
	}
	
	/************/
	/** LOGIC  **/
	/************/
	public void CheckStart()
	{
		if (PlayerPrefs.GetInt("TUTORIAL_ACTIVE", 0) == 1)
		{
			int stage = PlayerPrefs.GetInt("INGAME_TUTORIAL_STAGE", 0);
			if (stage != -1)
			{
				isTutorialActive = true;
				currentStage = (Stage)(byte)stage;
				gameObject.SetActive(true);
			}
		}
	}

	public void StageComplete(Stage stage)
	{
		// Completions for other stages, or during a pending transition, are ignored.
		if (isStageActive && currentStage == stage)
			NextStage((Stage)((byte)currentStage + 1));
	}

	public void NextStage(Stage stage)
	{
		if (nextStageRoutine != null)
			StopCoroutine(nextStageRoutine);

		scenes[(byte)currentStage].SetActive(false);

		if (stage == Stage.GRENADE)
		{
			// Check if player has grenades - skip if not
			Player player = Manager.Network().GetLocalPlayer().GetPlayer();
			if (player != null)
			{
				PlayerLoadout loadout = player.GetComponent<PlayerLoadout>();
				if (loadout != null && loadout.GetGrenades() == 0)
					stage = Stage.COMPLETE;
			}
		}

		// The one-second pause applies only when leaving an active stage; a restart waits zero
		// seconds.
		nextStageRoutine = StartCoroutine(StartNextStage(stage, isStageActive ? STAGE_TRANSITION_TIME : 0.0f));
		isStageActive = false;

		PlayerPrefs.SetInt("INGAME_TUTORIAL_STAGE", (int)stage);
	}
	
	private System.Collections.IEnumerator StartNextStage(Stage stage, float time)
	{
		yield return new WaitForSeconds(time);

		currentStage = stage;
		scenes[(byte)stage].SetActive(true);
		isStageActive = true;

		if (stage == Stage.COMPLETE)
		{
			Invoke("EndTutorial", 3.0f);
		}
	}

	private void EndTutorial()
	{
		PlayerPrefs.SetInt("INGAME_TUTORIAL_STAGE", -1);
		isTutorialActive = false;
		gameObject.SetActive(false);
	}
}
