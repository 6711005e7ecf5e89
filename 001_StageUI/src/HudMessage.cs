/*
 * Timed HUD message. Start hides the object after 0.1 s and listens for HUD message events; each
 * event restarts the object, sets localized text and a deadline that Update uses to hide it.
 * GetFormattedString resolves locale keys, with "@" separating the key from format arguments.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HudMessage : GModel
{
    [SerializeField] Text txtHudMessage;
    float disableTime;

    void Update()
    {
        if (gameObject.activeSelf && Time.time > disableTime) gameObject.SetActive(false);
    }

    public static string GetFormattedString(string rawString)
    {
        string str = rawString;

        // FORMAT ENABLED:
        if (rawString.Contains('@'))
        {
            // e.g. "key@5@Bob" looks up key and fills {0} with "5" and {1} with "Bob"; an empty
            // lookup leaves the raw string.
            string[] sp = rawString.Split('@');
            if (sp.Length > 1)
            {
                string lz = dbc.GetLocale(sp[0]);
                if (lz != string.Empty)
                {
                    string format = lz;
                    object[] pars = sp.Skip(1).ToArray();
                    str = string.Format(format, pars);
                }
                else
                {
                    Debug.LogWarning("lz == empty, not found: " + sp[0]);
                }
            }
            else
            {
                Debug.LogWarning("after split sp.Length <= 1");
            }
        }
        else
        {
            // Without "@" the whole string is the key, and an unknown key falls back to the raw
            // text.
            str = dbc.GetLocale(rawString);
            if (str == string.Empty) str = rawString;
        }

        return str;
    }

    void Start()
    {
        MTask.Run(this, 0.1f, () => gameObject.SetActive(false));

        Eve.HUD.Message
            .AddListener(this, x =>
            {
                // Off then on, so a message arriving while one is shown restarts the object rather
                // than only changing its text.
                gameObject.SetActive(false);
                gameObject.SetActive(true);

                txtHudMessage.text = GetFormattedString(x.msgText);
                // Each message replaces the previous deadline.
                disableTime = Time.time + x.visibleTime;
            });

    }


}
