/*
 * Auto-scrolls a credits scrollbar from the top downward after a 2 s pause; Drag halts scrolling
 * until NoDrag is started again.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreditScroller : MonoBehaviour
{
    [SerializeField] Scrollbar MyScroll;
    bool Wait = true;
    private void OnEnable()
    {
        MyScroll.value = 1;
        StartCoroutine(NoDrag());
    }

    void Update()
    {
        if (!Wait)
        {
            // Scrolls 0.04 of the range per second, so a full pass takes 25 s.
            MyScroll.value -= 0.04f * Time.deltaTime;
        }
    }

    public void Drag()
    {
        Wait = true;
        StopAllCoroutines();
    }

    public IEnumerator NoDrag()
    {
        Wait = true;
        yield return new WaitForSeconds(2);
        Wait = false;
    }
}
