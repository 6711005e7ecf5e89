using UnityEngine;


namespace Items
{
    public class Banjo : UItem
    {
        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }

    public class Caniester : UItem
    {
        // Start is called before the first frame update
        void Start()
        {
        }

        /// <summary>
        /// Removes the scene object when the entity is torn down.
        /// </summary>
        public override void EntityDestroy()
        {
            Destroy(gameObject);
        }
    }

    public class Charges : UItem
    {
        public override void EntityDestroy()
        {
            Destroy(gameObject);
        }
    }

    public class Food : UItem
    {
        // Start is called before the first frame update
        void Start()
        {
            // Replicas do not run this component's logic.
            if (IsReplica)
            {
                enabled = false;
                return;
            }
        }
    }

    public class MeleeAxe : UItem
    {
        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        public override void EntityDestroy()
        {
            Destroy(gameObject);
        }
    }

    public class WeaponOneShot : MonoBehaviour, IWeaponShotSystem
    {
        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
    public class PlayerBag : UItem
    {
        /// <summary>
        /// Full once the charge amount reaches the charge maximum.
        /// </summary>
        public bool IsFull => ds.ChargeAmount >= ds.ChargeMax;

        private UItemContainer _pickItem = null;

        public override void EntityDestroy()
        {
            // Base teardown runs before the object is destroyed.
            base.EntityDestroy();
            Destroy(gameObject);
        }
    }
}
