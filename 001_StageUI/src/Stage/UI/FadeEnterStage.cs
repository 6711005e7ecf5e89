/*
 * Keeps the screen fader paused until Player.InstRx emits. Each emission, null included since
 * nothing filters it, unpauses the fader and hides the loader one second later.
 */
using UIAnimatorCore;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Stage.UI
{
    /// <summary>
    /// Приходим сюда afte registerActor 
    /// </summary>
    public class FadeEnterStage : GModel
    {
        [SerializeField] private UIAnimator fader;
        [SerializeField] private MaskableGraphic loader;
        void Awake()
        {
            fader.Paused = true;
            Player.InstRx.Subscribe(x => { MTask.Run(this, 1f, () => { fader.Paused = false; loader.gameObject.SetActive(false); }); }).AddTo(this);                
                
        }
    }
}
