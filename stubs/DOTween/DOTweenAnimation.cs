// Stand-in for DOTween Pro's DOTweenAnimation component: builds one tween from its fields and plays it forwards/backwards.
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    public enum DOTweenAnimationType { None, Move, LocalMove, Fade }
}

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public DOTweenAnimationType animationType;
        public float duration = 1, delay;
        public Ease easeType = Ease.OutQuad;
        public bool isRelative, autoPlay = true, autoKill = true;
        public Vector3 endValueV3;
        public float endValueFloat;

        bool created;

        void Start() => CreateTween();

        void CreateTween()
        {
            if (created) return;
            created = true;
            Tweener t;
            switch (animationType)
            {
                case DOTweenAnimationType.Move:
                case DOTweenAnimationType.LocalMove:
                    bool local = animationType == DOTweenAnimationType.LocalMove;
                    var tr = transform;
                    t = new Tweener(gameObject, duration, () =>
                    {
                        Vector3 from = local ? tr.localPosition : tr.position;
                        Vector3 to = isRelative ? from + endValueV3 : endValueV3;
                        return f => { if (local) tr.localPosition = Tweener.Lerp(from, to, f); else tr.position = Tweener.Lerp(from, to, f); };
                    });
                    break;
                case DOTweenAnimationType.Fade:
                    // Fade here works only with an Image on the same object and otherwise makes no
                    // tween at all, while DOTween Pro's fade also works on other targets such as a
                    // CanvasGroup, SpriteRenderer or Text.
                    var img = GetComponent<Image>();
                    if (img == null) return;
                    t = new Tweener(gameObject, duration, () =>
                    {
                        float from = img.color.a, to = isRelative ? from + endValueFloat : endValueFloat;
                        return f => { var c = img.color; c.a = Tweener.Lerp(from, to, f); img.color = c; };
                    });
                    break;
                default: return;
            }
            t.SetDelay(delay).SetEase(easeType).SetAutoKill(autoKill);
            t.playing = autoPlay;
        }

        // Like DOTween.PlayForward/PlayBackwards(gameObject): every tween of this object.
        public void DOPlayForward() { CreateTween(); TweenManager.ForTarget(gameObject, t => t.PlayForward()); }
        public void DOPlayBackwards() { CreateTween(); TweenManager.ForTarget(gameObject, t => t.PlayBackwards()); }
    }
}
