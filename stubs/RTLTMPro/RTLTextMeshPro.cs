// Stand-in for RTLTMPro.RTLTextMeshPro: a TextMeshProUGUI; right-to-left shaping is not done, the text is kept as given.
using TMPro;

namespace RTLTMPro
{
    public class RTLTextMeshPro : TextMeshProUGUI { }
}
