/*
 * Lets the local player watch teammates. Show collects the local team's players that have a game
 * object, then turns on the scene camera and this screen. Update picks a teammate whenever none is
 * selected. ConfigurePlayer switches a player between the watched view (its cameras on, local
 * layers, head removed, name and health shown) and the remote view, and sets the scene camera to
 * the opposite state. NextPlayer steps through the list with wrap-around and drops players whose
 * Player is gone. Hide restores the watched player, then clears the list and the selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpectatorScreen : MonoBehaviour {

	public Text playerName;
	public Image playerHealth;
	
	private List<NetPlayer> playersInTeam;
	/// <summary>
	/// -1 means nobody is watched; otherwise this is an index into playersInTeam.
	/// </summary>
	private int selectedIndex = -1;

	public void Show() {
		playersInTeam = new List<NetPlayer>();

		int localTeam = Manager.Network().GetLocalPlayer().team;
		Manager.Network().EachPlayer(p => {
			if (p.team == localTeam && p.gameObject != null) {
				playersInTeam.Add(p);
			}
		});
		Manager.UI().sceneCamera.SetActive(true);
		gameObject.SetActive(true);
	}

	public void Hide() {
		if (selectedIndex != -1) {
			// The watched player gets its remote view back; the scene camera stays as it was.
			bool sceneCameraActive = Manager.UI().sceneCamera.activeSelf;
			ConfigurePlayer(playersInTeam[selectedIndex].GetPlayer(), false);
			Manager.UI().sceneCamera.SetActive(sceneCameraActive);
		}
		gameObject.SetActive(false);

		playersInTeam = null;
		selectedIndex = -1;
	}

	private void Start() {
		// Copies the material so that setting _Progress changes only this image, not the shared
		// asset.
		playerHealth.material = new Material(playerHealth.material);
	}

	private void Update() {
		if (selectedIndex != -1) {
			Player player = playersInTeam[selectedIndex].GetPlayer();

			if (player != null) {
				// The bar fill is health over max health; for example, 30 of 100 gives 0.3.
				playerHealth.material.SetFloat("_Progress", player.GetHealth() / player.GetMaxHealth());
			} else {
				// The watched player's Player is gone, so that entry is removed and the next
				// teammate is chosen.
				NextPlayer(1, true);
			}
		} else {
			// While nobody is watched this retries every frame; with an empty list the selection
			// stays -1 and the scene camera from Show stays on.
			NextPlayer(1);
		}
	}

	public void NextPlayer(int delta) {
		NextPlayer(delta, false);
	}

    public void NextPlayer(int delta, bool remove) {
		if (selectedIndex != -1) {
			ConfigurePlayer(playersInTeam[selectedIndex].GetPlayer(), false);

			if (remove) {
				// The post-decrement keeps the step relative to the removed slot: removing index 2
				// leaves 1, and delta 1 then lands on the player that moved into slot 2.
				playersInTeam.RemoveAt(selectedIndex--);
			}
		}
		if (playersInTeam.Count > 0) {
			// C# % keeps the sign of the left operand, so stepping back from 0 in a list of 3
			// gives -1, which the next lines turn into 2.
			selectedIndex = (selectedIndex + delta) % playersInTeam.Count;
			if (selectedIndex < 0) {
				selectedIndex += playersInTeam.Count;
			}
			ConfigurePlayer(playersInTeam[selectedIndex].GetPlayer(), true);
		} else {
			selectedIndex = -1;
		}
	}

	private void ConfigurePlayer(Player player, bool selected) {
		if (player != null) {
			player.isSpectated = selected;
			player.mainCamera.gameObject.SetActive(selected);
			player.weaponCamera.gameObject.SetActive(selected);
		
			playerName.text = selected ? player.netIdentity.owner.name : null;
		
			string layer = selected ? Player.LOCAL_PLAYER : Player.REMOTE_PLAYER;
			Util.SetLayer(player.gameObject, LayerMask.NameToLayer(layer), false,
				LayerMask.NameToLayer(Player.PLAYER_COLLIDER),
				LayerMask.NameToLayer(Player.IGNORE_RAYCAST)
			);

			var loadout = player.GetComponent<PlayerLoadout>();
			if (loadout != null) {
				for (int i = 0; i < loadout.GetWeaponCount(); i++) {
					var weapon = loadout.GetWeapon(i);
					if (weapon != null) {
						weapon.SetObjectLayer(selected ? "LocalWeapon" : Player.REMOTE_PLAYER);
					}
				}
			}
			var animator = player.GetComponent<PlayerAnimator>();
			if (animator != null) {
				if (selected) {
					animator.RemoveHead();
				} else {
					animator.ResetHead();
				}
			}
		}
		// These run even when player is null, so the name, health bar and scene camera still
		// switch over.
		playerName.gameObject.SetActive(selected);
		playerHealth.gameObject.SetActive(selected);

		Manager.UI().sceneCamera.SetActive(!selected);
	}
}
