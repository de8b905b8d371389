// Stand-in for UnityEngine.EventSystems.UIBehaviour: the base of every UI component (a MonoBehaviour).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
