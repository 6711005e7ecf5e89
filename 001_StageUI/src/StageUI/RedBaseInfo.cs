/*
 * Records a maximum and a current HP value; setting HP also makes the health bar object visible.
 */
using UnityEngine;

namespace StageUI
{
    public class RedBaseInfo : MonoBehaviour
    {
        [SerializeField] private HealthBar m_HPInfo;
        private int maxHp;
        private int currHp;

        public void SetMaxHP(int maxVal)
        {
            maxHp = maxVal;
        }

        public void SetHP(int val)
        {
            currHp = val;
            m_HPInfo.gameObject.SetActive(true);
        }
    }
}
