/*
 * Destroys its own GameObject as soon as it wakes, so its four serialized buttons never get
 * handlers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Stage.UI
{
    public class RestartGame : GModel
    {
        [SerializeField] private Button _btbStart;
        [SerializeField] private Button _btbConnect;
        [SerializeField] private Button _btbStop;
        [SerializeField] private Button _btbToggleVisCursor;


        void Awake()
        {
            Destroy(gameObject);
        }

        void Start()
        {
        }
    }
}
