/*
 * Asks for a password and passes it to the callback given to Show: Finished sends the field text
 * and hides the dialog, while Back sends null and leaves visibility unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PasswordRequest : MonoBehaviour
{
    public InputField password;

    Action<string> response;

    public void Show(Action<string> response)
    {
        gameObject.SetActive(true);
        this.response = response;
    }

    public void Finished()
    {
        if (response != null)
        {
            response(password.text);
        }
        gameObject.SetActive(false);
    }

    public void Back()
    {
        if (response != null)
        {
            response(null);
        }
    }
}
