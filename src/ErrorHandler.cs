/*
 * Shows a server-error dialog: the maintenance code switches to a separate dialog, any other code
 * fills a localized message with the code, and every call logs the code and raw error text to
 * analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ErrorHandler : MonoBehaviour
{
    public Text message;
    public GameObject errorDialog;
    public GameObject maintenaceDialog;

    public void Show(int code, string error)
    {
        gameObject.SetActive(true);

        // Maintenance gets its own dialog instead of the generic error text.
        if(code == (int) Api.ServerError.SERVER_MAINTENANCE)
        {
            errorDialog.SetActive(false);
            maintenaceDialog.SetActive(true);
        }
        else
        {
            // Only the numeric code is shown here; the raw error string goes only to analytics.
            message.text = SimpleLocalization.I18n.Get("dialog.error.message", code);

            errorDialog.SetActive(true);
            maintenaceDialog.SetActive(false);
        }

        AnalyticsManager.Track("Menu Server-Error", new Dictionary<string, object>
        {
            { "Error-Code", code },
            { "Error-Message", error }
        });
    }
}
