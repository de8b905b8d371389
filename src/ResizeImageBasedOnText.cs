/*
 * Sizes a background image to fit its text plus padding.
 */
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;
using TMPro;

public class ResizeImageBasedOnText : MonoBehaviour
{
    [SerializeField] private float paddingX = 30f, paddingY = 12f;
    [SerializeField] private RTLTextMeshPro textComponent;
    [SerializeField] private Image imageComponent;
    private Vector2 textSize;

    void Start()
    {
        UpdateSize();
    }

    /// <summary>
    /// If the text would be wider than its rect, it keeps the rect width and takes the wrapped
    /// preferred height. Otherwise it uses the text's sizeDelta. With a 200-wide rect, preferred
    /// width 350 and preferred height 80, the image becomes 230 by 92.
    /// </summary>
    public void UpdateSize()
    {
        textSize = textComponent.preferredWidth > textComponent.rectTransform.rect.width ? new Vector2(textComponent.rectTransform.rect.width, textComponent.preferredHeight) : textComponent.rectTransform.sizeDelta;
        imageComponent.rectTransform.sizeDelta = textSize + new Vector2(paddingX, paddingY);
    }
}
