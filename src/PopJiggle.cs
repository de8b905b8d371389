/*
 * Makes an object pulse in scale and optionally spin around its up axis. With growFirst on, scale
 * starts from zero and grows in. With it off, scale starts at the original size and shrinks first.
 * Both limits are tested against the magnitude of the whole scale vector. For a starting scale of
 * 1, growth stops at magnitude 2 (about 1.155 per axis), and shrinking stops at magnitude 1.8
 * (about 1.04 per axis). The object then bounces between those sizes. With flipZ on, z runs
 * negative, which leaves the magnitude and the limits unchanged.
 */
using UnityEngine;

public class PopJiggle : MonoBehaviour
{
    [SerializeField] private float speed;
    [SerializeField] private bool growFirst = true, rotate, flipZ;
    private Vector3 tempScale;
    /// <summary>
    /// Only the x axis of the initial scale is read, so a non-uniform starting scale is treated as
    /// uniform.
    /// </summary>
    private float startingScale;
    private bool grow = true, shrink;

    private void Start()
    {
        startingScale = transform.localScale.x;

        if(!growFirst)
        {
            if (!flipZ)
            {
                tempScale = new Vector3(startingScale, startingScale, startingScale);
            }
            else
            {
                tempScale = new Vector3(startingScale, startingScale, -startingScale);
            }

            shrink = true;
            grow = false;
        }
    }

    void Update()
    {
        if (rotate)
        {
            transform.Rotate(100f * Vector3.up * Time.deltaTime);
        }

        // Magnitude is read from the scale applied last frame, so each limit is detected one frame
        // late.
        if (transform.localScale.magnitude < (startingScale * 2f) && grow)
        {
            tempScale.x += Time.deltaTime * speed;
            tempScale.y += Time.deltaTime * speed;
            if(!flipZ)
            {
                tempScale.z += Time.deltaTime * speed;
            }
            else
            {
                tempScale.z += Time.deltaTime * -speed;
            }
            
        }
        else
        {
            // Switching here lets the shrink check below run in the same frame.
            grow = false;
            shrink = true;
        }

        if (transform.localScale.magnitude > (startingScale * 2f - 0.2f) && shrink)
        {
            tempScale.x -= Time.deltaTime * speed;
            tempScale.y -= Time.deltaTime * speed;
            if (!flipZ)
            {
                tempScale.z -= Time.deltaTime * speed;
            }
            else
            {
                tempScale.z -= Time.deltaTime * -speed;
            }
        }
        else
        {
            shrink = false;
            grow = true;
        }

        // tempScale is applied on every frame, so the inspector scale is overwritten from the
        // first Update.
        transform.localScale = tempScale;
    }
}
