/*
 * A pickup that bobs and spins its hover object. When a collider with a PlayerLoadout enters while
 * the pickup is visible, it applies its type: refill every weapon, refill grenades, or, for the
 * local player, send a heal packet carrying healAmount. It then hides and reappears after idleTime
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// This script handles the items given to us when moving over pickups of the game
/// </summary>
public class ItemSpawner : MonoBehaviour
{

    public GameObject hoverObject;
    public GameObject objectPrefab;
    public Type type;
    public float idleTime;

    [Header("Only health type")]
    public float healAmount;

    private bool isVisible = true;
    private float startY;

	void Start ()
    {
        // The resting height is saved before bobbing starts, and the prefab is parented using
        // local coordinates.
        startY = hoverObject.transform.localPosition.y;
        Instantiate(objectPrefab, hoverObject.transform, false);
    }
	void Update ()
    {
        Vector3 position = hoverObject.transform.localPosition;
        // The hover object bobs ±0.1 units around its resting height on a sine of twice the time,
        // and spins at 26 degrees per second.
        position.y = startY + Mathf.Sin(Time.time * 2.0f) * 0.1f;
        hoverObject.transform.localPosition = position;
        hoverObject.transform.Rotate(0.0f, Time.deltaTime * 26.0f, 0.0f);
	}

    void OnTriggerEnter(Collider collider)
    {
        if(isVisible)
        {

            // Only the HEALTH branch reads player.
            Player player = collider.GetComponent<Player>();
            PlayerLoadout playerLoadout = collider.GetComponent<PlayerLoadout>();

            if (playerLoadout != null)
            {
                switch (type)
                {
                    case Type.AMMO:
                        // Empty weapon slots are skipped.
                        for (int i = 0; i < playerLoadout.GetWeaponCount(); i++)
                        {
                            Weapon weapon = playerLoadout.GetWeapon(i);
                            if (weapon == null)
                            {
                                continue;
                            }
                            weapon.Refill();
                        }
                    break;
                    case Type.GRENADES:
                        playerLoadout.RefillGrenades();
                    break;
                    case Type.HEALTH:
                        // Only the local player's copy sends the heal packet, writing the packet
                        // ID byte followed by the heal amount as a float.
                        if (player.isLocalPlayer)
                        {
                            player.netIdentity.connection.SendReliable(NetUtil.QuickWrite(delegate (BinaryWriter w)
                            {
                                 w.Write((byte)NetworkManager.PacketId.PLAYER_HEAL);
                                 w.Write(healAmount);
                            }));
                        }
                        break;
                    default:
                    break;

                }

                // Every type, including an unmatched one, hides the pickup and starts the respawn
                // timer; isVisible blocks further triggers until then.
                SetVisible(false);
                StartCoroutine("Respawn");

            }

        }
    }

    private void SetVisible(bool visible)
    {
        isVisible = visible;
        hoverObject.SetActive(visible);
    }

    private IEnumerator Respawn()
    {
        yield return new WaitForSeconds(idleTime);
        SetVisible(true);
    }

    public enum Type
    {
        AMMO,
        GRENADES,
        HEALTH
    }
}
