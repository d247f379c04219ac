/*
 * Swaps the player's skin shader for a spawn shader on start and restores the saved one when the
 * component is disabled, which Stop does after 1.5 seconds. It also runs for non-local players.
 */
using UnityEngine;

public class SpawnIndication : PlayerPart
{
    private const float SPAWN_PROTECTION_TIMEOUT = 1.5f;

    Shader oldShader;
    Shader spawnShader;

    void Start() {
        spawnShader = Shader.Find("Mobile/PlayerDiffuse");

        oldShader = player.activeSkin.material.shader;
        player.activeSkin.material.shader = spawnShader;

        Invoke("Stop", SPAWN_PROTECTION_TIMEOUT);
    }

    void Stop() {
        this.enabled = false;
    }

    void OnDisable() {
        if (oldShader != null) {
            player.activeSkin.material.shader = oldShader;
        }
    }

    public override bool IsLocalPlayerOnly() {
        return false;
    }

}
