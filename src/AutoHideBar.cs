/*
 * Slides a bar strip open whenever the bar's fill amount changes, then collapses it after ten
 * seconds with no further change. The Image's dirty-vertices callback drives OnDirty, which shows
 * the strip and restarts the hide timer. The slide and hide handles keep at most one coroutine of
 * each kind running.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image), typeof(RectTransform))]
public class AutoHideBar : MonoBehaviour
{
    [SerializeField] private Image bar;

    private RectTransform rect;
    private float lastFill;
    private readonly float hideAfter = 10f; // seconds
    private readonly float height = 20f; // height
    private readonly float slideTime = 0.25f;  // Lerp duration
    private Coroutine slide, hide;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        // Seeding with the current fill means a later callback only counts if the fill actually
        // moved.
        lastFill = bar.fillAmount;
    }

    void OnEnable()
    {
        bar.RegisterDirtyVerticesCallback(OnDirty);
        Show();
        RestartHideTimer();
    }

    void OnDisable()
    {
        bar.UnregisterDirtyVerticesCallback(OnDirty);
        if (hide != null) StopCoroutine(hide);
        if (slide != null) StopCoroutine(slide);
    }

    void OnDirty()
    {
        // Vertex rebuilds that leave the fill unchanged return here without touching the timer.
        if (Mathf.Approximately(bar.fillAmount, lastFill)) return;
        lastFill = bar.fillAmount;
        Show();
        RestartHideTimer();
    }

    void RestartHideTimer()
    {
        // Cancelling first keeps a single pending Hide. Each change pushes hiding back by 10
        // seconds of unscaled time, so the bar also hides during a pause.
        if (hide != null) StopCoroutine(hide);
        hide = StartCoroutine(HideAfter());
    }

    System.Collections.IEnumerator HideAfter()
    {
        float t = 0f;
        while (t < hideAfter)
        {
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        Hide();
    }

    void Show() => SlideTo(height);
    void Hide() => SlideTo(0f);

    void SlideTo(float target)
    {
        if (slide != null) StopCoroutine(slide);
        slide = StartCoroutine(Slide(target));
    }

    System.Collections.IEnumerator Slide(float target)
    {
        // Starting from the current height keeps motion continuous when a slide is interrupted.
        // For example, a Hide arriving at height 12 lerps from 12 to 0 over 0.25 seconds.
        float start = rect.rect.height;
        float t = 0f;
        while (t < slideTime)
        {
            t += Time.unscaledDeltaTime;          // UI survives pauses
            float h = Mathf.Lerp(start, target, t / slideTime);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
            yield return null;
        }
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, target); // snap at the end
    }
}
