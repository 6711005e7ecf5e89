/*
 * Drives the in-game pause menu. The menu button, Resume and Escape all toggle the panel, the
 * sound toggle persists its setting, and leaving for the lobby takes two clicks on the exit
 * button.
 */
using Stage;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Stage.UI
{
    public class IngameMenu : GModel
    {
        [SerializeField] private Button btnMenu;
        [SerializeField] private Transform panelInGameMune;
        [SerializeField] private CButton btnResume;
        [SerializeField] private CButton btnExit2Lobby;
        [SerializeField] private Toggle tgl_Sound;

        private bool isVisible;
        private int exitCounter = 0;

        // Use this for initialization
        void Start()
        {
            panelInGameMune.gameObject.SetActive(false);
            btnMenu.onClick.AddListener(ActivatePanel);
            btnResume.onClick += ActivatePanel;
            btnExit2Lobby.onClick += OnExit2Lobby;

            // Each change saves the option at once, then fires the options-changed and
            // button-click events.
            tgl_Sound.onValueChanged.AddListener(x =>
            {
                SaveBox.inst.opt_sound = x;
                SaveBox.inst.SaveIt();
                Eve.ChangeGameOptions.FireEvent();
                Eve.UI.ButtonClick.FireEvent();
            });
            exitCounter = 0;
        }

        void OnExit2Lobby()
        {
            // The first click only turns the button red. The second hides the menu, fires
            // Exit2Lobby and loads the Lobby scene after 3 s.
            exitCounter++;
            if (exitCounter == 1)
            {
                btnExit2Lobby.MakeRed();
                return;
            }

            if (exitCounter == 2)
            {
                panelInGameMune.gameObject.SetActive(false);
                gameObject.SetActive(false);
                if (Random.value < 0.5f)
                {
                    MTask.Run(Object.FindObjectOfType<SingleAllRunTime>(), 1f, () => { });
                }

                Eve.Exit2Lobby.FireEvent();
                MTask.Run(this, 3f, () => { SceneManager.LoadScene("Lobby"); });
                return;
            }
        }
        void ActivatePanel()
        {
            isVisible = !isVisible;
            panelInGameMune.gameObject.SetActive(isVisible);

            // Every toggle resets the exit confirmation, so a pending first click is forgotten
            // once the panel is closed or reopened.
            exitCounter = 0;
            btnExit2Lobby.MakeIdle();

        }

        void Update()
        {
            // Escape behaves like the menu button, opening the panel as well as closing it.
            if (Input.GetKeyDown(KeyCode.Escape))
                ActivatePanel();
        }
    }
}
