/*
 * Shows a floating name and health bar for remote players. For the local player, Start hides the
 * canvas and disables the component. For other players the canvas appears only while the player is
 * on screen, coloured relative to the local player.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerIngameInfo : PlayerPart
{
    public GameObject canvas;
    public Text playerName;
    public Image healthBar;

    private NetPlayer localPlayer = null;

    public override bool IsLocalPlayerOnly()
    {
        return false;
    }

    private void Start()
    {
        if (player.isLocalPlayer)
        {
            canvas.SetActive(false);
            enabled = false;
        }
        else
        {
            // Each player gets its own material copy, so setting progress and colour does not
            // change the shared asset for everyone.
            healthBar.material = new Material(healthBar.material);
        }
    }

    private void Update()
    {
        if (localPlayer == null)
        {
            // The local player is looked up each frame until it is found, because the name colour
            // depends on it.
            localPlayer = Manager.Network().GetLocalPlayer();
        }

        if (player.isOnScreen)
        {
            if (!canvas.activeInHierarchy)
            {
                canvas.SetActive(true);
            }

            Color playerColor = Util.HexToColor(player.GetPlayerColor(localPlayer));

            PerformantUI.PerformantSetText(playerName, player.netIdentity.owner.name);
            PerformantUI.PerformantSetColor(playerName, playerColor);

            healthBar.material.SetFloat("_Progress", player.GetHealth() / player.GetMaxHealth());
            healthBar.material.SetColor("_Color", playerColor);

        }
        else if (canvas.activeInHierarchy)
        {
            // player is not on screen, disable
            canvas.SetActive(false);
        }
    }
}
