/*
 * Eases the local position toward a chosen preset each frame; the two public methods pick the
 * preset and start the motion.
 */
using UnityEngine;

public class CamZoom : MonoBehaviour
{
    [Header("The first value must be equal to current pos")]
    [SerializeField] private Vector3[] positions;

    private byte index = 0;
    private bool move = false;


    private void Update()
    {
        if (move)
        {
            transform.localPosition = Vector3.Slerp(transform.localPosition, positions[index], Time.deltaTime * 2);

            if (transform.localPosition == positions[index])
                move = false;
        }
    }

    public void GoToNextZoomPos()
    {
        // Steps cyclically: with three positions the index goes 0, 1, 2, then back to 0.
        if (index < positions.Length - 1)
            index++;
        else
            index = 0;

        move = true;
    }

    public void GoToZoomIndex(int what)
    {
        index = (byte)what;
        move = true;
    }
}
