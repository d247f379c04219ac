/*
 * Forwards ShowMainMenu and HideMainMenu to ChestOpening; HideMainMenu starts BeginOpening.
 */
using UnityEngine;

public class ChestCamera : MonoBehaviour
{
    public ChestOpening chestOpening;

    public void ShowMainMenu()
    {
        chestOpening.ShowMainMenu();
    }

    public void HideMainMenu()
    {
        chestOpening.BeginOpening();
    }
}
