/*
 * Boot scene component. Awake prepares local files, and if the web host answers it resolves the
 * meta server for this app version. It then refreshes configs when the server's version is newer,
 * or flags an app update when the version is not mapped. Start loads Lobby after 0.1 s for
 * returning players. Otherwise it marks the tutorial done, saves, and loads Stage after 1 s.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Preloader : GModel {
    private void UpdateRoutine() {
        GSV.META_HOST = PreloadTKit.GetMetaServerAddress(Application.version);
        if (GSV.META_HOST != string.Empty) {
            Debug.Log($"Got GSV.META_HOST: {GSV.META_HOST}");
            PreloadTKit.ConfigUpdateRoutine(GSV.CCONFIG_VER, GSV.META_HOST);
        } else {
            G.needAppUpdate = true;
        }
    }

    private void Awake() {
        PreloadTKit.OnceRun();

        try {
            if (PreloadTKit.WebServerPresent(GSV.WEB_HOST)) {
                UpdateRoutine();
            }
        } catch (System.Exception ex) {
            Debug.LogError($"Preloader> Meta routine failure: " + ex);
        }
    }

    private void Start() {
        if (SaveBox.inst.tutor_complete) {
            this.Run(0.1f, () => {
                SceneManager.LoadScene("Lobby");
            });
        } else {
            this.Run(1, () => {
                SaveBox.inst.tutor_complete = true;
                SaveBox.inst.SaveIt();

                SceneManager.LoadScene("Stage");
            });
        }
    }
}
