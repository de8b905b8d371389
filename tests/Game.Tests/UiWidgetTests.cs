/*
 * Tests small self-contained UI components. Each one is attached with `Add` and advanced through
 * simulated time with `Engine.Run` or called directly. The tests read private fields through
 * `Serialized` to watch scroll positions, bar heights and image sizes.
 */
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class UiWidgetTests : GameTest
    {
        [Fact]
        public void CreditsWaitTwoSecondsThenScrollDownUntilDragged()
        {
            var credits = Add<CreditScroller>();
            var scroll = (Scrollbar)Serialized.Get(credits, "MyScroll");
            Engine.Run(1.9f);
            // For the first 2 seconds the credits stay at the top.
            Assert.Equal(1f, scroll.value);
            Engine.Run(5.1f);
            // By 7 seconds, after 5 seconds of scrolling, the credits have moved 0.2 down from the
            // top. The check allows 2 decimal places.
            Assert.Equal(0.8f, scroll.value, 2);
            credits.Drag();
            Engine.Run(5f);
            // After a drag, automatic scrolling stops for good.
            Assert.Equal(0.8f, scroll.value, 2);
        }

        [Fact]
        public void BarSlidesInHidesAfterTenSecondsAndComesBackOnlyWhenItsFillChanges()
        {
            var hideBar = Add<AutoHideBar>();
            var rect = (RectTransform)hideBar.transform;
            var bar = (Image)Serialized.Get(hideBar, "bar");
            Engine.Run(0.3f);
            // The bar slides in to a height of 20 within 0.3 seconds.
            Assert.Equal(20f, rect.rect.height);
            Engine.Run(10f);
            Assert.Equal(0f, rect.rect.height);

            bar.color = Color.red;
            // A colour change alone does not bring the bar back.
            Engine.Run(0.3f);
            Assert.Equal(0f, rect.rect.height);
            bar.fillAmount = 0.5f;
            Engine.Run(0.3f);
            // A change of `fillAmount` shows the bar again.
            Assert.Equal(20f, rect.rect.height);
        }

        [Fact]
        public void BarHidesAfterTenSecondsAlsoWhileTheGameIsPaused()
        {
            var rect = (RectTransform)Add<AutoHideBar>().transform;
            // The bar still hides with time stopped, so its timer must not use scaled time. The
            // time scale is restored before the assert so a failure cannot leave later tests
            // paused.
            Time.timeScale = 0;
            Engine.Run(10.5f);
            Time.timeScale = 1;
            Assert.Equal(0f, rect.rect.height);
        }

        [Fact]
        public void ImageTakesItsTextsSizePlusPaddingAndWrapsALongText()
        {
            var resizer = Add<ResizeImageBasedOnText>();
            var text = (RTLTextMeshPro)Serialized.Get(resizer, "textComponent");
            var image = (Image)Serialized.Get(resizer, "imageComponent");
            text.rectTransform.sizeDelta = new Vector2(200, 40);
            text.text = "Hi";
            resizer.UpdateSize();
            // A 200×40 text box with "Hi" gives an image of 230×52, adding 30 in width and 12 in
            // height.
            Assert.Equal(new Vector2(230, 52), image.rectTransform.sizeDelta);

            text.text = "a much longer notice text";
            resizer.UpdateSize();
            Assert.Equal(230f, image.rectTransform.sizeDelta.x);
            // The long text wraps inside the 200-wide box, so the width stays 230 while the height
            // follows the text's preferred height plus 12.
            Assert.Equal(text.preferredHeight + 12f, image.rectTransform.sizeDelta.y);
            Assert.True(text.preferredHeight > 40f);
        }

        [Fact]
        public void PasteFillsTheInputFieldOnItsObjectFromTheClipboard()
        {
            // The object is named so the press command can find `Paste` on it.
            var field = Add<TMP_InputField>("PasteIntoMe");
            Host("set GUIUtility.systemCopyBuffer AB12CD", "press PasteIntoMe.Paste");
            Assert.Equal("AB12CD", field.text);
        }
    }
}
