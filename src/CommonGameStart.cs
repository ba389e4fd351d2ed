/*
 * Plays a round-start intro in which the Rounds slide in from the right with staggered delays and
 * grow from zero scale. Their shared parent then pulses, and ExitToLeft slides them out to the
 * left and destroys the object. Start also fades in the background, sweeps the two light bars
 * across in opposite directions, and shows a sprite for the model's step on the last round.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CommonGameStart:ModelMessageCarer
{
    public RectTransform TopLight;
    public RectTransform BottomLight;
    public RectTransform[] Rounds;
    public Sprite[] RoundIndexSprites;

    Vector3[] roundLocalPositions;

    Image backgroundImage;

    void Start()
    {
        var parentRect = (transform as RectTransform).rect;

        roundLocalPositions = new Vector3[Rounds.Length];

        // This is the shift that puts Rounds[0] just past the right edge. For example, width 1920,
        // x -300 and round width 200 give 960 + 300 + 100 = 1360.
        var distance = parentRect.width / 2 - Rounds[0].localPosition.x + Rounds[0].rect.width / 2;

        for (int i = 0; i < roundLocalPositions.Length; i++)
        {
            roundLocalPositions[i] = Rounds[i].localPosition;

            var position = roundLocalPositions[i];
            position.x += distance;
            Rounds[i].localPosition = position;

            Rounds[i].DOLocalMove(roundLocalPositions[i], 0.5f).SetDelay(i * 0.1f);
            Rounds[i].localScale = Vector3.zero;
            Rounds[i].DOScale(1f, 0.5f).SetDelay(i * 0.1f);
        }

        var seq = DOTween.Sequence();
        // The pulse waits until the last slide ends. With 3 rounds the last slide starts at 0.2 s
        // and ends at 0.7 s, and the pulse starts at 0.8 s.
        seq.Append(Rounds[0].parent.DOScale(1.35f, 0.35f).SetDelay(0.5f + roundLocalPositions.Length * 0.1f));
        seq.Append(Rounds[0].parent.DOScale(1f, 0.35f));
        seq.AppendInterval(0.35f);
        seq.AppendCallback(ExitToLeft);

        backgroundImage = GetComponent<Image>();
        backgroundImage.GetComponent<CanvasRenderer>().SetAlpha(0);
        backgroundImage.CrossFadeAlpha(1f, 0.5f, true);

        var p = TopLight.localPosition;

        p.x = -parentRect.width / 2 - TopLight.rect.width / 2;
        TopLight.localPosition = p;
        TopLight.DOLocalMoveX(-p.x, 2.5f).SetEase(Ease.InOutCubic);

        p = BottomLight.localPosition;

        p.x = parentRect.width / 2 + BottomLight.rect.width / 2;
        BottomLight.localPosition = p;

        BottomLight.DOLocalMoveX(-p.x, 2.5f).SetEase(Ease.InOutCubic);

        var step = CommonModel.Instance.step;
        // A step of 1 picks RoundIndexSprites[0], so step must not exceed that array's length.
        if(step>0)
        {
            var roundIndexC = Rounds[Rounds.Length - 1].GetComponent<Image>();
            roundIndexC.sprite = RoundIndexSprites[step - 1];
            roundIndexC.SetNativeSize();
        }
    }

    void ExitToLeft()
    {
        var parentRect = (transform as RectTransform).rect;

        // The rounds are back at their stored positions here, so this matches the entry distance.
        var distance = parentRect.width / 2 - Rounds[0].localPosition.x + Rounds[0].rect.width / 2;

        for (int i = 0; i < roundLocalPositions.Length; i++)
        {
            var p = roundLocalPositions[i];
            p.x += distance;

            // Each round goes to the mirror of its start point: a round stored at -300 entered
            // from 1060 and leaves to -1060.
            Rounds[i].DOLocalMoveX(-p.x, 0.5f).SetDelay(i * 0.1f);
        }

        doAlpha(0f, 1f);

        DOTween.Sequence()
            .AppendInterval(1.5f)
            .AppendCallback(() =>
            {
                Destroy(gameObject);
            });
    }
}
