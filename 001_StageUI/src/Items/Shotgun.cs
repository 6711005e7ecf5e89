/*
 * Defines an item snapshot type, a base networked item, and a shotgun item. Remote attack opcodes
 * set a flag, and while that flag is set Update fires once per UseCD seconds. Each shot raycasts
 * from containerPos along containerDir with a small random spread. A hit on a Tank-tagged unit
 * sends a UNIT_DAMAGE packet. A hit on anything else only marks a wall impact. An unawaited task
 * then plays the muzzle effect, the sound, a pooled tracer flying to the hit point, and an impact
 * effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using FMODUnity;
using UnityEngine;


namespace Items
{
    /// <summary>
    /// Snapshot of an item's guid, prototype and stack count; the second constructor reads them
    /// from a live item, taking the count from item.ds.
    /// </summary>
    public class ItemProtoInfo
    {
        public ObjectGuid Guid;
        public ItemProto ItemEntry;
        public int StackAmount;

        public ItemProtoInfo(ObjectGuid guid, ItemProto itemEntry, int stackAmount)
        {
            Guid = guid;
            ItemEntry = itemEntry;
            StackAmount = stackAmount;
        }

        public ItemProtoInfo(UItem item)
        {
            Guid = item.Guid;
            ItemEntry = item.ItemEntry;
            StackAmount = item.ds.StackAmount;
        }
    }

    public class UItem : CEntity
    {
        public ItemProto ItemEntry { get; protected set; }

        [HideInInspector] public Vector3 containerPos;
        [HideInInspector] public Vector3 containerDir;

        public ItemData ds = new ItemData();

        public eItemClass itemClass;
        public eItemSubclass itemSubclass;

        [SerializeField] protected IItemController _predictController;

        public override EntityData dto => ds;

        public override string EntityDisplayedName()
        {
            return ItemEntry.Title;
        }

        /// <summary>
        /// ItemEntry is looked up from dbc by EntryId only here, so EntityDisplayedName and any
        /// other reader of ItemEntry need EntityAwake to have run first.
        /// </summary>
        public override void EntityAwake()
        {
            base.EntityAwake();
            ItemEntry = dbc.GetItem(EntryId);
        }

        /// <summary>
        /// Adds a DummyController the first time this is read, unless one was assigned in the
        /// inspector; later reads return that same component.
        /// </summary>
        public virtual IItemController Predictor
        {
            get
            {
                if (_predictController == null)
                {
                    _predictController = gameObject.AddComponent<DummyController>();
                }

                return _predictController;
            }
        }
    }

    public class Shotgun : UItem
    {
        [SerializeField] private Transform fxTrasser;
        /// <summary>
        /// Inactive tracer copies filled in Start; each shot borrows one and puts it back when its
        /// flight ends.
        /// </summary>
        Queue<Transform> fxTrasserPool = new Queue<Transform>();

        [SerializeField] private Transform fxWallHit;
        [SerializeField] private Transform fxTankHit;
        [SerializeField] private Animator anima;

        [SerializeField] private ParticleSystem fxShotPrefab;
        [SerializeField] private Transform firePoint;

        protected bool _virtFireButton = false;
        protected float _nextShotTime;

        /// <summary>
        /// Replicas disable the component, so their Update never runs and their pool stays empty;
        /// only a non-replica stops the muzzle effect and builds the 10 tracers.
        /// </summary>
        void Start()
        {
            if (IsReplica)
            {
                enabled = false;
                return;
            }

            fxShotPrefab.Stop();
            for (int i = 0; i < 10; i++)
            {
                Transform t = Instantiate(fxTrasser);
                t.gameObject.SetActive(false);
                fxTrasserPool.Enqueue(t);
            }
        }

        void OnDestroy()
        {
            foreach (var t in fxTrasserPool)
            {
                if (t) Destroy(t.gameObject);
            }
        }

        /// <summary>
        /// Same lazy creation as the base, but the added component is a GunController.
        /// </summary>
        public override IItemController Predictor
        {
            get
            {
                if (_predictController == null)
                {
                    _predictController = gameObject.AddComponent<GunController>();
                }

                return _predictController;
            }
        }

        /// <summary>
        /// ATTACK_BEGIN and ATTACK_END only set the flag that Update polls; the five listed opcodes
        /// are swallowed here and never reach the base handler, while every other opcode goes to
        /// it.
        /// </summary>
        public override void RpcHandler(NetPacket data)
        {
            switch (data.cmd)
            {
            case eOpcode.ITEM_ATTACK_BEGIN:
                _virtFireButton = true;
                break;
            case eOpcode.ITEM_ATTACK_END:
                _virtFireButton = false;
                break;

            case eOpcode.ITEM_MELEE_ATTACK:
            case eOpcode.UNIT_DAMAGE:
            case eOpcode.ITEM_CHARGE_BEGIN:
            case eOpcode.ITEM_CHARGE_END:
            case eOpcode.ITEM_ALTER_START:
                break;

            default:
                base.RpcHandler(data);
                break;
            }
        }

        void Update()
        {
            // With UseCD 0.5, a shot at time 10 allows the next one only once Time.time passes
            // 10.5.
            if (_virtFireButton && _nextShotTime < Time.time)
            {
                // The cooldown is booked before shooting, so a shot that _DoShoot rejects still
                // uses up the interval.
                _nextShotTime = Time.time + ItemEntry.UseCD;
                _DoShoot(containerPos, containerDir);
            }
        }

        /// <summary>
        /// Returns false, with no packet and no visual, on a self hit or on a Tank-tagged root
        /// without UUnit; otherwise returns true.
        /// </summary>
        private bool _DoShoot(Vector3 fireStartPoint, Vector3 fireDir)
        {
            float fireRange = ds.Range;

            float spread = 0.1f;

            // Euler angles are in degrees: Random.value * 2 - 1 maps 0..1 to -1..1, so pitch and
            // yaw each shift by up to 0.1 degrees.
            Vector3 fireVectorDir = Quaternion.Euler(
                                        spread * (UnityEngine.Random.value * 2 - 1),
                                        spread * (UnityEngine.Random.value * 2 - 1),
                                        0
                                    )
                                  * fireDir;


            Vector3 destPoint = fireStartPoint + fireVectorDir * fireRange;
            // Mask -277 excludes layers 2, 4 and 8 from the ray.
            bool isHit = Physics.Raycast(new Ray(fireStartPoint, fireVectorDir), out RaycastHit hit, fireRange, -277);
            if (isHit)
            {
                destPoint = hit.point;
            }

            // Stays Empty on a miss and becomes the unit's guid on a tank hit; any other surface
            // gets 65535, which _GenerateVisualShot reads as the wall-impact case.
            ObjectGuid tgtSignatured = ObjectGuid.Empty;
            if (isHit)
            {
                // Both the tag and the self check use the collider's root object, so a hit on any
                // child collider counts for the whole tank.
                if (hit.collider.transform.root.gameObject.CompareTag("Tank"))
                {
                    if (hit.collider.transform.root.gameObject == transform.root.gameObject)
                    {
                        Debug.LogError("Shotgun.SolveShootResult> SELF HIT REGISTRED " + hit.collider.name);
                        return false;
                    }

                    UUnit u = hit.collider.transform.root.gameObject.GetComponent<UUnit>();
                    if (u)
                    {
                        tgtSignatured = u.Guid;
                        // Sends a Hurt state for the hit unit's guid, flagged reliable.
                        NetPacket pkt = new NetPacket(eOpcode.UNIT_DAMAGE, 256);
                        pkt.addGUID(u.Guid);
                        pkt.addByte((int) eUnitState.Hurt);
                        WorldClient.Inst.Send(pkt, true);
                    }
                    else
                    {
                        Debug.LogError("Shotgun.SolveShootResult> Tag was Tank, but has no UUnit component" +
                                       hit.collider.name);
                        return false;
                    }
                }
                else
                {
                    tgtSignatured = new ObjectGuid(65535);
                }
            }

            _GenerateVisualShot(tgtSignatured, destPoint).Forget();
            return true;
        }

        Vector3 _lastShotTarget;

        /// <summary>
        /// Runs unawaited in this order: it aims firePoint, restarts the muzzle particles, plays
        /// the sound, flies a tracer to the target, returns the tracer to the pool, then spawns the
        /// impact effect.
        /// </summary>
        private async UniTaskVoid _GenerateVisualShot(ObjectGuid targetGUID, Vector3 target)
        {
            _lastShotTarget = target;

            Vector3 shotForwardDir = (target - firePoint.position).normalized;
            firePoint.forward = shotForwardDir;

            fxShotPrefab.Stop();
            fxShotPrefab.Play();
            
            RuntimeManager.PlayOneShot("event:/ak46_shot", transform.position);

            // The pool starts with 10 tracers, and each stays out for its whole flight;
            // Queue.Dequeue throws when the queue is empty.
            var trasser = fxTrasserPool.Dequeue();
            trasser.GetComponent<ParticleSystem>().Stop();
            trasser.GetComponent<ParticleSystem>().Play();
            trasser.transform.forward = shotForwardDir;
            trasser.transform.position = firePoint.position;
            trasser.gameObject.SetActive(true);

            Vector3 spos = firePoint.position;
            Vector3 dpos = target;
            float rng = (dpos - spos).magnitude;

            // Flight time is the distance divided by 35, so a 70-unit shot flies for 2 seconds.
            await MTask.RunAsync(this, rng / 35, t =>
                {
                    trasser.transform.position = Vector3.Lerp(spos, dpos, t);
                }
            );

            // The weapon may be destroyed during the await; its OnDestroy missed this tracer.
            if (!this) { Destroy(trasser.gameObject); return; }

            trasser.gameObject.SetActive(false);
            fxTrasserPool.Enqueue(trasser);

            // A miss spawns nothing; 65535 picks the wall effect and any other guid the tank
            // effect, both turned to face back along the shot.
            if (targetGUID)
            {
                if (targetGUID.Value == 65535)
                {
                    var hitFx = Instantiate(fxWallHit, dpos, Quaternion.identity);
                    hitFx.forward = -shotForwardDir;
                }
                else
                {
                    Transform t = Instantiate(fxTankHit);
                    t.position = dpos;
                    t.forward = -shotForwardDir;
                }
            }
        }

        public override void EntityDestroy()
        {
            base.EntityDestroy();
        }

        void OnDrawGizmos()
        {
        }
    }
}
