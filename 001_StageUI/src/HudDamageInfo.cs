/*
 * Floating damage or heal number placed in screen space above a world position. Init jitters the
 * point, destroys the popup at once when Rc.PointOppositeCam reports it, then sets text, colour,
 * scale, lifetime and upward speed by stat type. A hurt that takes HP to zero or below also
 * releases a skill icon that rises, grows and fades. Init calls Update once so the popup has
 * already moved on its first frame.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HudDamageInfo : MonoBehaviour
{
    [SerializeField] TMPro.TMP_Text _text;
    [SerializeField] Transform _skillImage;

    Vector3 _move;

    void Awake()
    {
        _skillImage.gameObject.SetActive(false);
    }

    public void Init(Vector3 spos, int prevHP, int damage, bool isSelfPlayer, eStatChange stat) // WorldPos Data
    {
        // A random point on a sphere of radius 0.35, centred one unit above spos.
        Vector3 randOffset = Random.onUnitSphere;
        randOffset *= 0.35f;
        Vector3 pos = spos + Vector3.up + randOffset;


        if (Rc.PointOppositeCam(pos))
        {
            Destroy(gameObject);
            return;
        }

        transform.position = Camera.main.WorldToScreenPoint(pos);

        if (stat == eStatChange.HURT)
        {
            if (isSelfPlayer)
            {
                transform.localScale = 1.25f * Vector3.one;
            }

            _text.text = damage.ToString();
            _text.color = isSelfPlayer ? G.gameConst.damageInfoSelfColor : G.gameConst.damageInfoEnemyColor;

            // Hurt numbers start faster than heals (3 against 2) but live one second against two.
            _move = Vector3.up * 3;
            Destroy(gameObject, 1f);

            // HIT TO DEAD:
            if (prevHP - damage <= 0)
            {
                Destroy(_skillImage.gameObject, 2f);
                _skillImage.gameObject.SetActive(true);
                // Moving it to the popup's parent lets it outlive the popup's one-second
                // destruction and keep its own two seconds.
                _skillImage.transform.SetParent(transform.parent);
                _skillImage.transform.position = Camera.main.WorldToScreenPoint(spos + Vector3.up * 0.5f);

                _skillImage.DOMoveY(_skillImage.transform.position.y + 100f, 1.25f).SetEase(Ease.Linear);
                _skillImage.DOScale(1.75f, 1.25f);
                _skillImage.GetComponent<Image>().DOFade(0f, 1f).SetDelay(0.25f);
            }

        }
        else if (stat == eStatChange.HEAL)
        {
            Destroy(gameObject, 2f);
            _text.text = "+" + damage.ToString();
            _text.color = G.gameConst.healInfoColor;
            transform.localScale = (isSelfPlayer ? 2 : 1) * Vector3.one;
            _move = 2 * Vector3.up;
        }

        Update();
    }

    void Update()
    {
        _move.y += Time.deltaTime;
        // _move.y grows by one per second, e.g. a hurt number starts at 30 × screenYMul units per
        // second.
        transform.position += 10 * _move * Time.deltaTime * G.screenYMul;
    }
}
