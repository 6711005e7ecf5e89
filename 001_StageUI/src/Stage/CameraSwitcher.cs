/*
 * Starts on a fixed overview camera 100 units above the origin. Each time Player.InstRx yields a
 * non-null player, it switches 0.05 s later to the Cinemachine camera that follows that player's
 * headCamFollow.
 */
using System;
using Unity.Cinemachine;
using UnityEngine;
using UniRx;

namespace Stage
{
    /// <summary>
    /// Переключатель камер в мире
    /// </summary>
    public class CameraSwitcher : GModel
    {
        #region u_properties

        [SerializeField] private Transform startCamera;
        [SerializeField] private CinemachineCamera followSPS;

        #endregion

        void Awake()
        {
            startCamera.position = new Vector3(0f, 100f, 0f);
            startCamera.gameObject.SetActive(true);
            followSPS.gameObject.SetActive(false);
            // AddTo(this) ends the subscription when this object is destroyed. A later non-null
            // player reruns the switch and retargets Follow.
            Player.InstRx.Where(x => x != null).Delay(TimeSpan.FromSeconds(0.05f)).Subscribe(player =>
            {
                startCamera.gameObject.SetActive(false);
                followSPS.gameObject.SetActive(true);
                followSPS.Follow = player.headCamFollow;
            }).AddTo(this);
        }		

        private void cinemaRecordSwitch()
        {
        }

        #region i_params

        float _currMix = 1f;

        #endregion
    }
}
